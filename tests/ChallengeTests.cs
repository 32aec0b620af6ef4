using System;
using System.IO;
using System.Linq;
using Host;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ChallengeTests : EngineTest
    {
        const string Path = "Canvas/ChallengePathPanel/Content/";
        const string Challenge = Path + "ChallengesMap/Content/Challenge(Clone)";
        const string Editor = "Canvas/ChallengeEditor/";

        /// <summary>The program started afresh (as a new process: no scene waits from before), the disclaimer accepted and the
        /// challenge path opened.</summary>
        static string OpenPath()
        {
            GameManager.onInitializationComplete = null;
            Program.Start();
            return Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/ChallengesButton", "screen");
        }

        [Fact]
        public void TheFirstChallengePlayedToARankingUnlocksTheSecondWhichNextChallengeStarts()
        {
            // At first only the first challenge is open; it is selected, the second shows its lock.
            string path = OpenPath();
            Assert.Contains(Path + "challengeInfoPanel/challengeNameLocaText: First steps", path);
            Assert.Contains(Challenge + "/Locked: Locked", path);

            // Its game: the challenge's map, its cards as the hand, its top ranking as the target, no deck or keep choice.
            Play("click " + Path + "startButton", "wait 5");
            Assert.Equal("map_first", GameData.loadedData.mapData.mapId);
            string game = Play("screen");
            Assert.Contains("Cards/House/Count: 4", game);
            Assert.Contains("Cards/Field/Count: 3", game);
            Assert.Contains("Cards/Destroy/Count: 1", game);
            Assert.Contains("Canvas/GameMenu/PointsPanel/TargetPoints: 30", game);
            Assert.DoesNotContain("DeckButtonPanel/DeckButton/", game);
            Assert.DoesNotMatch("KeepButtonPanel/(KeepButton|Focus)/", game);

            // Houses and fields built by hand reach the first ranking (10 points): it is saved for the challenge.
            string built = Play("click Canvas/GameMenu/BuildingsPanel/Content/Cards/House", "point 5 5", "key Build", "point 6 5", "key Build",
                "point 5 6", "key Build", "click Canvas/GameMenu/BuildingsPanel/Content/Cards/Field", "point 4 6", "key Build", "point 4 5", "key Build",
                "wait 3", "screen");
            Assert.Contains("Canvas/GameMenu/MapRatingPanel/Content/Banner: One star", built);
            Assert.Equal((11, MapRanking.ranking1Star), (GameManager.highscores.GetHighscoreDataChallenge("challenge_first").highscore,
                GameManager.highscores.GetHighscoreDataChallenge("challenge_first").ranking));

            // Next challenge starts the second with its own map, hand and target.
            string next = Play("click Canvas/GameMenu/MapRatingPanel/Content/NextChallengeButton", "wait 5", "screen");
            Assert.Equal("challenge_second", GameData.loadedData.challengeData.challengeId);
            Assert.Equal("map_second", GameData.loadedData.mapData.mapId);
            Assert.Contains("Cards/Sawmill/Count: 2", next);
            Assert.Contains("Canvas/GameMenu/PointsPanel/TargetPoints: 45", next);
            Assert.Contains("Canvas/GameMenu/ChallengeInfoPanel/Content/challengeNameLocaText: Timber trade", next);

            // At the next start the path shows the first one's medal and the second open and selected.
            path = OpenPath();
            Assert.Contains(Challenge + "/Medal1: One star", path);
            Assert.DoesNotContain("Locked", path);
            Assert.Contains(Path + "challengeInfoPanel/challengeNameLocaText: Timber trade", path);
        }

        [Fact]
        public void AChallengeLeftWithoutARankingKeepsTheNextLockedAndARankingUnlocksIt()
        {
            // Left through the menu with no points: recorded without a ranking, so nothing unlocks.
            OpenPath();
            Play("click " + Path + "startButton", "wait 5", "key Cancel", "click Canvas/GameMenu/EscMenuPanel/Content/MainMenuButton",
                "click Canvas/DialogPanel/Content/positiveButton", "wait 5");
            Assert.Equal(MapRanking.None, GameManager.highscores.GetHighscoreDataChallenge("challenge_first").ranking);
            Assert.False(GameManager.HasNextUnlockedChallenge("challenge_first"));
            string path = Play("click Canvas/MainMenu/ChallengesButton", "screen");
            Assert.Contains(Challenge + "/Medal0: No stars", path);
            Assert.Contains(Challenge + "/Locked: Locked", path);
            Assert.Contains(Path + "challengeInfoPanel/challengeNameLocaText: First steps", Play("click " + Challenge + "#2", "screen"));

            // A ranking of the first opens the second, which can then be picked and started; the last has no next one.
            GameManager.highscores.AddChallengeData(new ChallengeEntryData("challenge_first", 25, MapRanking.ranking2Star));
            Assert.True(GameManager.HasNextUnlockedChallenge("challenge_first"));
            Assert.False(GameManager.HasNextChallenge("challenge_second"));
            path = OpenPath();
            Assert.Contains(Challenge + "/Medal2: Two stars", path);
            Assert.DoesNotContain("Locked", path);
            Play("click " + Challenge + "#1", "click " + Challenge + "#2", "click " + Path + "startButton", "wait 5");
            Assert.Equal("challenge_second", GameData.loadedData.challengeData.challengeId);
        }

        [Fact]
        public void AChallengeMadeInTheEditorIsSavedAndLoadedWithTheNumbersTyped()
        {
            string name = "test-" + Guid.NewGuid().ToString("N");
            string file = System.IO.Path.Combine(ChallengeData.projectDirectoryPath, name + ChallengeData.saveAppendix);
            GameData.loadedData = new GameData();
            Program.Start(Scenes.MapEditorScene);
            try
            {
                // A new challenge: a number a building, extra card and ranking, saved under a name.
                Play("click " + Editor + "GenerateButton", "click Canvas/GenerateChallengePanel/Content/GenerateButton",
                    "type " + Editor + "Buildings/NumInputButton(Clone)/Input#2 5", "type " + Editor + "Extras/NumInputButton(Clone)/Input 2",
                    "type " + Editor + "Rankings/NumInputButton(Clone)/Input 12", "type " + Editor + "Rankings/NumInputButton(Clone)/Input#3 36",
                    "click " + Editor + "SaveButton", "type Canvas/SaveChallengePanel/Content/FileNameInput " + name,
                    "click Canvas/SaveChallengePanel/Content/SaveButton");
                ChallengeData saved = JsonUtility.FromJson<ChallengeData>(File.ReadAllText(file));
                Assert.Equal(5, saved.buildings.Single(b => b.buildingType == BuildingType.House).count);
                Assert.Equal(2, saved.extras.Single(e => e.cardType == ExtraCardType.DestroyBuilding).count);
                Assert.Equal((12, 0, 36), (saved.GetChallengeRankingValue(MapRanking.ranking1Star), saved.GetChallengeRankingValue(MapRanking.ranking2Star),
                    saved.GetChallengeRankingValue(MapRanking.ranking3Star)));

                // Saved, a new one is made without asking; unsaved, new and load ask first, and yes opens the save panel.
                Assert.DoesNotContain("Save first?", Play("click " + Editor + "GenerateButton", "screen"));
                Play("click Canvas/GenerateChallengePanel/Content/GenerateButton", "type " + Editor + "Buildings/NumInputButton(Clone)/Input 7");
                string asked = Play("click " + Editor + "GenerateButton", "click Canvas/DialogPanel/Content/positiveButton", "screen");
                Assert.Contains("[open] Canvas/SaveChallengePanel", asked);
                Assert.Contains("Save first?", Play("click " + Editor + "LoadButton", "screen"));

                // Loading it shows the numbers typed.
                string loaded = Play("click Canvas/DialogPanel/Content/negativeButton", "click Canvas/LoadChallengePanel/Content/Files/" + name, "screen");
                Assert.Contains(Editor + "ChallengeName: " + name, loaded);
                Assert.Contains(Editor + "Buildings/NumInputButton(Clone)/Input/Text: 0", loaded);
                Assert.Contains(Editor + "Buildings/NumInputButton(Clone)/Input/Text#2: 5", loaded);
                Assert.Contains(Editor + "Extras/NumInputButton(Clone)/Input/Text: 2", loaded);
                Assert.Contains(Editor + "Rankings/NumInputButton(Clone)/Input/Text: 12", loaded);
                Assert.Contains(Editor + "Rankings/NumInputButton(Clone)/Input/Text#3: 36", loaded);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
