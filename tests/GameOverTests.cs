using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Settings;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class GameOverTests : EngineTest
    {
        const string Rating = "Canvas/GameMenu/MapRatingPanel/Content/";

        static string Screen() => Play("screen");

        /// <summary>Builds the hand's first House on cell (5, 5), as a player does: the points label then checks for game over.</summary>
        static void BuildHouse() => Play("click Canvas/GameMenu/BuildingsPanel/Content/Cards/House", "point 5 5", "key Build", "wait 5");

        static bool Shown(string path) => Object.FindObjectsOfType<Transform>().Any(t => Program.PathOf(t) == path);

        [Fact]
        public void AMapPlayedToItsGoalEndsWithTheRatingPanelRetryAndMainMenuAndTheNextStartShowsTheHighscore()
        {
            StartNewGame();
            // 50 points reach the first tier: the rating panel opens with it, and its medal and the highscore are saved.
            Play("console points set 50", "console exit");
            Assert.Contains(Rating + "Banner: One star", Screen());
            HighscoreEntryData entry = GameManager.highscores.GetHighscoreDataForMap(MapSize.Medium, MapShape.HEXAGONAL);
            Assert.Equal((50, MapRanking.ranking1Star, 1), (entry.highscore, entry.ranking, entry.overallMedals));
            Assert.True(File.Exists(Path.Combine(dataPath, "highscores.save")));

            // Past the goal, the next building ends the map as won: the panel shows the result, its buttons and statistics.
            Play("console points set 130", "console exit");
            BuildHouse();
            Assert.Equal(GameOverState.SPWon, Game.currentGame.localPlayer.GetGameOverState());
            Assert.Equal(3, GameManager.highscores.GetHighscoreDataForMap(MapSize.Medium, MapShape.HEXAGONAL).overallMedals);
            string over = Play("click " + Rating + "StatisticsButton", "screen");
            Assert.Contains(Rating + "Banner: Three stars", over);
            Assert.Contains(Rating + "CurrentPoints: 131", over);
            Assert.Contains(Rating + "Description: Three stars! You won this map.", over);
            Assert.Contains(Rating + "RetryButton/Label: Retry", over);
            Assert.Contains(Rating + "MainMenuButton/Label: Main menu", over);
            Assert.Contains("StatisticEntry(Clone)/Name#2: Buildings built", over);
            Assert.Contains("StatisticEntry(Clone)/Value#2: 1", over);

            // Retry starts the same map anew.
            string seed = GameData.loadedData.mapData.seed;
            Play("click " + Rating + "RetryButton", "wait 5");
            Assert.Equal(seed, GameData.loadedData.mapData.seed);
            Assert.Equal(0, Game.currentGame.localPlayer.GetCurrentPoints());
            Assert.Equal(GameOverState.running, Game.currentGame.localPlayer.GetGameOverState());
            Assert.Equal(131, GameManager.highscores.GetHighscoreDataForMap(MapSize.Medium, MapShape.HEXAGONAL).highscore);

            // Won again, the main menu button returns to the menu.
            Play("console points set 125", "console exit");
            BuildHouse();
            Play("click " + Rating + "MainMenuButton", "wait 5");
            Assert.Equal(SceneLoader.GetSceneName(SceneLoader.Scene.MainMenuScene), SceneManager.GetActiveScene().name);

            // After a restart of the program the preset shows the best score and its three stars.
            // (A new process: nothing of the last run in memory, the files stay.)
            GameManager.onInitializationComplete = null;
            DontDestroy.disclaimerRead = false;
            GameData.loadedData = null;
            Program.Start();
            string presets = Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/NewGameButton", "screen");
            Assert.Contains("MapPreset(Clone)/Highscore: Highscore: 131", presets);
            Assert.Contains("Canvas/NewGamePanel/Content/MapDetails/Highscore: Highscore: 131", presets);
            Assert.True(Shown("Canvas/NewGamePanel/Content/MapDetails/Star3"));
        }

        [Fact]
        public void AFreeMapIsWonAtItsGoalOnceAndEndsWhenFullOrOutOfCardsWonOrLostByItsRanking()
        {
            StartNewGame();
            Game game = Game.currentGame;
            var player = game.localPlayer;
            Assert.Equal(GameOverState.running, game.GetGameOverState());

            // No card left and no deck to pick, on a map with no free water cell: the map counts as full, lost below the
            // first ranking, won from it on.
            List<DeckBuilding> hand = player.GetCurrentSelectableBuildings();
            player.SetCurrentSelectableBuildings(new List<DeckBuilding>());
            Assert.False(player.HasSelectableDecks());
            Assert.Equal(GameOverState.SPMapFullLost, game.GetGameOverState());
            game.SetPoints(40);
            Assert.Equal(GameOverState.SPMapFullWon, game.GetGameOverState());
            player.SetCurrentSelectableBuildings(hand);
            Assert.Equal(GameOverState.running, game.GetGameOverState());

            // A map built full ends the game even with cards in hand, and before its goal counts.
            List<BuiltBuilding> built = player.GetBuiltBuildings();
            int before = built.Count;
            while (built.Count < game.BuildableCells)
                built.Add(new BuiltBuilding("0", null, BuildingType.House, 0, Rotation.R0, new HexCoordinates(0, 0), 1));
            game.SetPoints(10);
            Assert.Equal(GameOverState.SPMapFullLost, game.GetGameOverState());
            game.SetPoints(130);
            Assert.Equal(GameOverState.SPMapFullWon, game.GetGameOverState());
            built.RemoveRange(before, built.Count - before);

            // The goal wins once: the game goes on (not over), and Continue clears the state; it is not won again.
            game.SetPoints(130);
            // (The map's points requirement, an objective, completes over the next frames.)
            Play("frames 10");
            GameOver.HandleGameOverState(game.GetGameOverState());
            Assert.Equal(GameOverState.SPWon, player.GetGameOverState());
            Assert.False(CurrentSettings.isOver);
            Assert.Contains(Rating + "ContinueButton/Label: Continue", Screen());
            Play("click " + Rating + "ContinueButton", "wait 1");
            Assert.Equal(GameOverState.running, player.GetGameOverState());
            Assert.False(Shown(Rating + "ContinueButton"));
            Assert.Equal(GameOverState.running, game.GetGameOverState());

            // A loss ends the game: only retry and the main menu are offered.
            GameOver.HandleGameOverState(GameOverState.SPCannotBuildLost);
            Assert.True(CurrentSettings.isOver);
            string lost = Screen();
            Assert.Contains(Rating + "RetryButton", lost);
            Assert.DoesNotContain(Rating + "ContinueButton", lost);
        }

        [Fact]
        public void AChallengeIsLostOutOfCardsWithoutARankingAndWonAtOneStarEndingWhenNoCardIsLeft()
        {
            Program.Start();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/ChallengesButton",
                "click Canvas/ChallengePathPanel/Content/startButton", "wait 5");
            Game game = Game.currentGame;
            var player = game.localPlayer;
            Assert.Equal("challenge_first", GameData.loadedData.challengeData.challengeId);

            // A destroy card left in hand still lets the player act. Out of cards without a
            // ranking it is lost; past the first ranking (10) it is won.
            List<DeckBuilding> hand = player.GetCurrentSelectableBuildings();
            player.SetCurrentSelectableBuildings(new List<DeckBuilding>());
            Assert.Equal(GameOverState.running, game.GetGameOverState());
            player.SetCurrentSelectableExtraCards(new List<CardStack>());
            Assert.Equal(GameOverState.ChallengeLost, game.GetGameOverState());
            game.SetPoints(15);
            // The first star reached opens the rating panel.
            Assert.Contains("[open] Canvas/GameMenu/MapRatingPanel", Play("wait 1", "screen"));
            Assert.Equal(GameOverState.ChallengeCannotBuildWon, game.GetGameOverState());
            player.SetCurrentSelectableBuildings(hand);

            // One star wins a challenge while cards are left; running out of them then still ends it.
            Assert.Equal(GameOverState.ChallengeWon, game.GetGameOverState());
            BuildHouse();
            Assert.Equal(GameOverState.ChallengeWon, player.GetGameOverState());
            Assert.False(CurrentSettings.isOver);
            player.SetCurrentSelectableBuildings(new List<DeckBuilding>());
            Assert.Equal(GameOverState.ChallengeCannotBuildWon, game.GetGameOverState());
        }

        [Fact]
        public void HighscoresKeepTheBestScorePerMapAndChallengeAndAreReadBackFromTheirFile()
        {
            var highscores = new HighscoreData();
            highscores.AddHighscoreData(new HighscoreEntryData(MapSize.Medium, MapShape.HEXAGONAL, 100, MapRanking.ranking2Star, 0, 0));
            highscores.AddHighscoreData(new HighscoreEntryData(MapSize.Medium, MapShape.HEXAGONAL, 80, MapRanking.ranking1Star, 0, 0));
            highscores.AddHighscoreData(new HighscoreEntryData(MapSize.Medium, MapShape.HEXAGONAL, 100, MapRanking.ranking3Star, 0, 0));
            highscores.AddHighscoreData(new HighscoreEntryData(MapSize.Medium, MapShape.Island, 20, MapRanking.None, 0, 0));
            HighscoreEntryData hexagon = highscores.GetHighscoreDataForMap(MapSize.Medium, MapShape.HEXAGONAL);
            Assert.Equal((100, MapRanking.ranking2Star), (hexagon.highscore, hexagon.ranking));
            highscores.AddHighscoreData(new HighscoreEntryData(MapSize.Medium, MapShape.HEXAGONAL, 150, MapRanking.ranking3Star, 0, 0));
            Assert.Equal((150, MapRanking.ranking3Star), (hexagon.highscore, hexagon.ranking));
            Assert.Equal(2, highscores.highscoreDatas.Count);

            highscores.AddChallengeData(new ChallengeEntryData("challenge_first", 25, MapRanking.ranking2Star));
            highscores.AddChallengeData(new ChallengeEntryData("challenge_first", 12, MapRanking.ranking1Star));
            highscores.AddChallengeData(new ChallengeEntryData("challenge_second", 5, MapRanking.None));
            Assert.Equal(25, highscores.GetHighscoreDataChallenge("challenge_first").highscore);

            // What is saved is what the next start loads.
            HighscoreData loaded = new HighscoreData().Load();
            Assert.Equal((150, MapRanking.ranking3Star), (loaded.GetHighscoreDataForMap(MapSize.Medium, MapShape.HEXAGONAL).highscore,
                loaded.GetHighscoreDataForMap(MapSize.Medium, MapShape.HEXAGONAL).ranking));
            Assert.Equal(20, loaded.GetHighscoreDataForMap(MapSize.Medium, MapShape.Island).highscore);
            Assert.Equal((25, MapRanking.ranking2Star), (loaded.GetHighscoreDataChallenge("challenge_first").highscore, loaded.GetHighscoreDataChallenge("challenge_first").ranking));
            Assert.Null(loaded.GetHighscoreDataForMap(MapSize.Large, MapShape.HEXAGONAL));
        }
    }
}
