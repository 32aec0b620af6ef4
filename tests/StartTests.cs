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
        [Fact]
        public void FromTheMainMenuANewMapStartsWithItsCellsAndTheStartDecksCards()
        {
            Program.Start();
            string menu = Play("screen");
            Assert.Contains("Canvas/DisclaimerPanel/Content/AcceptButton", menu);
            Assert.Contains("[open] Canvas/DisclaimerPanel", menu);

            menu = Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "screen");
            Assert.DoesNotContain("[open] Canvas/DisclaimerPanel", menu);
            // The menu's loading screen is gone once the menu has started.
            Assert.DoesNotContain("LoadingScreen(Clone)", menu);

            Play("click Canvas/MainMenu/NewGameButton", "click Canvas/NewGamePanel/Content/StartButton", "wait 5");

            // The first preset is the medium map: 3 chunks of 4 cells a side.
            HexGrid grid = Object.FindObjectOfType<HexGrid>();
            Assert.Equal(12 * 12, grid.cells.Length);
            var hand = Game.currentGame.localPlayer.GetCurrentSelectableBuildings();
            Assert.Equal(4, hand.Sum(card => card.count));

            Assert.Contains("Available commands", Play("console help", "screen"));
            string seed = GameData.loadedData.mapData.seed;
            Play("quit");
            Assert.True(StandIn.QuitRequested);

            // Each start seeds the random generator anew: a new game without a typed seed is another map.
            Program.Start();
            Play("click Canvas/MainMenu/NewGameButton", "click Canvas/NewGamePanel/Content/StartButton", "wait 5");
            Assert.NotEqual(seed, GameData.loadedData.mapData.seed);

            // The host's argument names an editor scene only: the game scene is reached from the menu, behind the disclaimer.
            using var program = new HostProcess(dataPath, "Player", "GameScene");
            Assert.Contains("[open] Canvas/DisclaimerPanel", program.Play("screen"));
        }
    }
}
