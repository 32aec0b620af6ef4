using System.IO;
using System.Linq;
using Host;
using TerraScape.Gameplay;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SaveTests : EngineTest
    {
        const string Esc = "Canvas/GameMenu/EscMenuPanel/Content/", Dialog = "Canvas/DialogPanel/Content/", Cards = "Canvas/GameMenu/BuildingsPanel/Content/Cards/";

        string SaveFile(string name) => Path.Combine(dataPath, name + ".save");

        static bool Interactable(string path) => GameObject.Find(path).GetComponent<UnityEngine.UI.Button>().interactable;

        /// <summary>The points and the hand as the screen shows them.</summary>
        static string[] PointsAndHand() => Play("screen").Split('\n')
            .Where(line => line.StartsWith("Canvas/GameMenu/PointsPanel/") || line.StartsWith(Cards)).ToArray();

        /// <summary>Presses Cancel (which first closes what is open) until the pause menu shows.</summary>
        static void OpenEscMenu()
        {
            for (int i = 0; i < 4 && GameObject.Find(Esc + "ContinueButton") == null; i++) Play("key Cancel");
        }

        /// <summary>A new run of the program (the last one quit): nothing of the last game is in memory, the files stay.</summary>
        static void Restart()
        {
            Play("quit");
            GameData.loadedData = new GameData();
            PlayerCommandData.loadedCommands = new PlayerCommandData();
            TerraScape.Utilities.DontDestroy.disclaimerRead = false;
            TerraScape.Settings.CurrentSettings.isPaused = false;
            Program.Start();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton");
        }

        [Fact]
        public void AGameSavedThroughTheEscMenuContinuesAfterARestartWithItsPointsHandAndBuildings()
        {
            StartNewGame();
            // Two moves, and time for what they bring (rewards of objectives) to arrive.
            Play("click " + Cards + "House", "point 5 5", "key Build", "click " + Cards + "Woodcutter", "point 6 5", "key Build", "wait 3");
            string[] shown = PointsAndHand();
            Assert.DoesNotContain("Canvas/GameMenu/PointsPanel/CurrentPoints: 0", shown);
            Assert.DoesNotContain(shown, line => line.StartsWith(Cards + "House"));
            Assert.Contains("Total number of buildings: 2", Play("console map buildings", "screen"));

            OpenEscMenu();
            Assert.Contains("Do you want to save the game?", Play("click " + Esc + "SaveButton", "screen"));
            Assert.Contains("The game was saved.", Play("click " + Dialog + "positiveButton", "screen"));
            Play("click " + Dialog + "okayButton", "quit");
            Assert.True(File.Exists(SaveFile("playerdata")));

            Restart();
            Assert.True(Interactable("Canvas/MainMenu/ContinueButton"));
            Assert.False(Interactable("Canvas/MainMenu/AutosaveButton"));
            Play("click Canvas/MainMenu/ContinueButton", "wait 5");

            Assert.Equal(shown, PointsAndHand());
            Assert.Equal(new[] { "map buildings" }, PlayerCommandData.loadedCommands.GetCommandHistory());
            Assert.Contains("Total number of buildings: 2", Play("console map buildings", "screen"));
            Assert.Empty(StandIn.Errors);
        }

        [Fact]
        public void AnOlderSaveIsMigratedWithItsPlayersRenumberedAndTheirBuildingsKept()
        {
            // v0001 kept the players' client ids; the migration numbers them by list index and moves their buildings
            // along, a building of a player no longer in the list keeps its id.
            File.WriteAllText(SaveFile("playerdata"), @"{""saveGameVersion"":""v0001"",""gameMode"":0,
                ""players"":[{""playerId"":""76561198000000001"",""currentPoints"":7,""currentDeckThreshhold"":15,""currentLevel"":1,
                    ""currentSelectableBuildings"":[{""buildingType"":3,""count"":2}],""deckLevels"":[{""deckType"":1,""level"":1}]}],
                ""mapData"":{""seed"":""1945678308"",""mapSize"":0,""landscape"":0,""mapShape"":0},
                ""builtBuildings"":[{""playerId"":""76561198000000001"",""buildingId"":""a"",""buildingType"":2,""coordinates"":{""x"":5,""z"":5},""points"":1},
                    {""playerId"":""76561198000000002"",""buildingId"":""b"",""buildingType"":2,""coordinates"":{""x"":6,""z"":6},""points"":1}]}");

            Restart();
            Assert.True(Interactable("Canvas/MainMenu/ContinueButton"));
            Play("click Canvas/MainMenu/ContinueButton", "wait 5");

            var player = Game.currentGame.localPlayer;
            Assert.Equal("0", player.GetPlayerId());
            Assert.Equal(new[] { "a" }, player.GetOwnBuiltBuildings().Select(b => b.buildingId));
            Assert.Equal(new[] { "0", "76561198000000002" }, GameData.loadedData.GetBuiltBuildings().Select(b => b.playerId));
            string[] shown = PointsAndHand();
            Assert.Contains("Canvas/GameMenu/PointsPanel/CurrentPoints: 7", shown);
            Assert.Contains(Cards + "Woodcutter/Count: 2", shown);
            Assert.Contains("Total number of buildings: 2", Play("console map buildings", "screen"));
        }

        [Fact]
        public void AMissingUnreadableOrVersionlessSaveLeavesItsContinueButtonOffAndTheMenuWorking()
        {
            // No game save, an autosave that is no JSON: both buttons off, the failed read reported.
            File.WriteAllText(SaveFile("autosavedata"), "{ not a saved game");
            Restart();
            Assert.False(Interactable("Canvas/MainMenu/ContinueButton"));
            Assert.False(Interactable("Canvas/MainMenu/AutosaveButton"));
            Assert.Contains(StandIn.Errors, error => error.Contains("autosavedata.save failed"));
            Play("click Canvas/MainMenu/ContinueButton", "wait 2");
            Assert.DoesNotContain("Canvas/GameMenu/", Play("screen"));

            // A save without a version clears the loaded game: Continue stays off and a new game still starts.
            File.WriteAllText(SaveFile("playerdata"), "{\"gameMode\":0}");
            Restart();
            Assert.False(Interactable("Canvas/MainMenu/ContinueButton"));
            Assert.Null(GameData.loadedData);
            Play("click Canvas/MainMenu/NewGameButton", "click Canvas/NewGamePanel/Content/StartButton", "wait 5");
            Assert.Contains("Canvas/GameMenu/PointsPanel/CurrentPoints: 0", Play("screen"));
        }

        [Fact]
        public void AutosaveWritesItsFileAfterTheSetTimeOnlyWhileTheSettingIsOnAndAgainOnQuit()
        {
            StartNewGame();
            Set(Object.FindObjectOfType<GameManager>(), "autoSaveTime", 4f);
            Play("click Canvas/GameMenu/BuildingsPanel/Content/Cards/Keep", "point 3 5", "key Build", "wait 5");
            Assert.False(File.Exists(SaveFile("autosavedata")));

            // The player turns autosave on in the pause menu's settings; the timer starts from there.
            OpenEscMenu();
            Play("click " + Esc + "SettingsButton", "click Canvas/GameMenu/SettingsPanel/Content/enableAutosaveToggle",
                "click Canvas/GameMenu/SettingsPanel/Content/ApplyButton", "wait 2");
            Assert.False(File.Exists(SaveFile("autosavedata")));
            Play("wait 2");
            Assert.True(File.Exists(SaveFile("autosavedata")));
            Assert.False(File.Exists(SaveFile("playerdata")));

            File.Delete(SaveFile("autosavedata"));
            Play("quit");
            Assert.True(File.Exists(SaveFile("autosavedata")));

            Restart();
            Assert.False(Interactable("Canvas/MainMenu/ContinueButton"));
            Assert.True(Interactable("Canvas/MainMenu/AutosaveButton"));
            // The save made on quitting holds the player: the keep's points, and the keep no longer in the hand.
            string screen = Play("click Canvas/MainMenu/AutosaveButton", "wait 5", "screen");
            Assert.Contains("Canvas/GameMenu/PointsPanel/CurrentPoints: 16", screen);
            Assert.DoesNotContain("Cards/Keep", screen);
        }
    }
}
