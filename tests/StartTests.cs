using System.IO;
using System.Linq;
using Host;
using TerraScape.Gameplay;
using TerraScape.Map;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests : EngineTest
    {
        /// <summary>Runs typed actions through the host, as a player types them, and returns what it printed.</summary>
        protected static string Play(params string[] actions)
        {
            var output = new StringWriter();
            TextWriter before = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                foreach (string action in actions) Program.Execute(action);
            }
            finally
            {
                System.Console.SetOut(before);
            }
            return output.ToString();
        }

        [Fact]
        public void FromTheMainMenuANewMapStartsWithItsCellsAndTheStartDecksCards()
        {
            Program.Start();
            string menu = Play("screen");
            Assert.Contains("Canvas/DisclaimerPanel/Content/AcceptButton", menu);
            Assert.Contains("[open] Canvas/DisclaimerPanel", menu);

            Assert.DoesNotContain("[open] Canvas/DisclaimerPanel", Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "screen"));

            Play("click Canvas/MainMenu/NewGameButton", "click Canvas/NewGamePanel/Content/StartButton", "wait 5");

            // The first preset is the medium map: 3 chunks of 4 cells a side.
            HexGrid grid = Object.FindObjectOfType<HexGrid>();
            Assert.Equal(12 * 12, grid.cells.Length);
            var hand = Game.currentGame.localPlayer.GetCurrentSelectableBuildings();
            Assert.Equal(4, hand.Sum(card => card.count));

            Assert.Contains("Available commands", Play("console help", "screen"));
            Play("quit");
            Assert.True(StandIn.QuitRequested);
        }
    }
}
