using System.Linq;
using System.Reflection;
using Host;
using Steamworks;
using TerraScape.Configs;
using TerraScape.GameEvents;
using TerraScape.Gameplay;
using TerraScape.Objectives;
using TerraScape.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ObjectivesTests : EngineTest
    {
        /// <summary>The meta progress is held in a static, loaded once per program run: a new run starts without it.</summary>
        static void NewProgramRun()
        {
            typeof(MetaProgression).GetField("data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Program.Start();
        }

        static bool Achieved(string id) => SteamUserStats.GetAchievement(id, out bool achieved) && achieved;

        static BaseObjective Objective(string id, ObjectiveType type) => GlobalObjectiveManager.GetObjective(id, type);

        /// <summary>The texts of the objective's row in the objective panel, as shown.</summary>
        static string Row(BaseObjective objective) => string.Join(" ", ((DisplayedObjective)objective).GetUiObjective
            .GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.isActiveAndEnabled).Select(t => t.text));

        static void PlaceKeepAndWoodcutter() => Play(
            "click Canvas/GameMenu/BuildingsPanel/Content/Cards/Keep", "point 3 5", "key Build", "wait 3",
            "click Canvas/GameMenu/BuildingsPanel/Content/Cards/Woodcutter", "point 5 3", "key Build", "wait 3");

        [Fact]
        public void AMapGoalAndMetaObjectivesCompleteWithTheirRewardsAndTheMetaProgressOutlivesARestart()
        {
            NewProgramRun();
            // A meta objective of the menu: opening the multiplayer screen unlocks its Steam achievement.
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/MultiplayerButton", "wait 2");
            Assert.True(Achieved("ACH_OPEN_MULTIPLAYER"));
            Assert.Equal(GameEventState.Completed, MetaProgression.GetObjectiveData("achievement_open_multiplayer").state);

            Play("click Canvas/MainMenu/NewGameButton", TypeSeed, "click Canvas/NewGamePanel/Content/StartButton", "wait 5");
            BaseObjective mapGoal = Objective("mapgoal_place_buildings", ObjectiveType.MapGoal);
            Assert.Equal("Place buildings 0/2 10 Score", Row(mapGoal));

            // Two buildings complete the map goal: its 10 points are added, its row turns to the completed colour, and the
            // meta objective counting completed map goals unlocks its achievement and hands a demolish card.
            PlaceKeepAndWoodcutter();
            // The unlock map goal counts the Farming deck the keep unlocked and adds its 5 points.
            Assert.True(Objective("unlockmapgoal_decks", ObjectiveType.Unlock).IsCompleted);
            var player = Game.currentGame.localPlayer;
            Assert.Equal(player.GetBuiltBuildings().Sum(b => b.points) + 10 + 5, player.GetCurrentPoints());
            Assert.True(mapGoal.IsCompleted);
            Assert.Equal("Place buildings 2/2 10 Score", Row(mapGoal));
            TextMeshProUGUI text = (TextMeshProUGUI)Build.Get(((DisplayedObjective)mapGoal).GetUiObjective, "textField");
            Assert.Equal(Color.green, text.color);
            Assert.True(Achieved("ACH_FIRST_MAP_GOAL"));
            Assert.Contains(Game.currentGame.localPlayer.GetCurrentSelectableExtraCards(), c => c.cardType == ExtraCardType.DestroyBuilding && c.count == 1);

            // The winning requirement (40 points) completes and opens the map rating.
            Assert.Contains("[open] Canvas/GameMenu/MapRatingPanel", Play("console points add 40", "wait 2", "screen"));
            Assert.True(Objective("maprequirement_points", ObjectiveType.MapRequirement).IsCompleted);
            Play("quit");

            // The next run reads MetaData.save: the completed achievements stay completed and are not created again.
            NewProgramRun();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton");
            Assert.True(MetaProgression.IsObjectiveCompleted("achievement_open_multiplayer"));
            Assert.True(MetaProgression.IsObjectiveCompleted("achievement_first_map_goal"));
            Assert.DoesNotContain(GlobalObjectiveManager.GetAllObjectives(), o => o.GetID == "achievement_open_multiplayer");
        }

        [Fact]
        public void UnlockNotificationsHideByTimeOrHoverAndLandInTheFilteredHistory()
        {
            const string unlock = "Canvas/GameMenu/Notifications/UnlockDeckAndBuildingNotification";
            StartNewGame();
            // The Timber deck of the first level was shown for its lifetime, then hidden; the closed history shows no entry.
            string screen = Play("screen");
            Assert.DoesNotContain("[open] " + unlock, screen);
            Assert.DoesNotContain("NotificationEntry", screen);

            // The keep unlocks the Farming deck: its notification stays while the pointer rests on it (on its field's
            // preview, whose tooltip shows), and goes once the pointer leaves.
            Play("click Canvas/GameMenu/BuildingsPanel/Content/Cards/Keep", "point 3 5", "key Build", "wait 1");
            screen = Play($"hover {unlock}/Content/BuildingPreviews/Preview0/PreviewIcon(Clone)/tooltipTrigger", "wait 1", "screen");
            Assert.Contains("Canvas/GameMenu/TooltipPanel/Content/Text: Likes grassland, other fields and windmills.", screen);
            Assert.Contains("[open] " + unlock, Play("wait 5", "screen"));
            screen = Play("point 3 5", "wait 8", "screen");
            Assert.DoesNotContain("[open] " + unlock, screen);
            // Both entries landed in the history, which shows them once opened. Timber came with the first level: the keep,
            // placed at that level, does not announce it again.
            screen = Play("key Log", "screen");
            Assert.Contains("NotificationHistoryPanel/Entries/NotificationEntry(Clone)/Text: New deck: <color=#FFE355FF>Farming</color>", screen);
            Assert.Single(screen.Split('\n'), l => l.EndsWith(": New deck: <color=#FFB974FF>Timber</color>"));

            // The filter hides the deck entries and keeps its state in the PlayerPrefs for the next game.
            Play("click Canvas/GameMenu/Notifications/NotificationHistoryPanel/Content/Filters/UnlockDeck");
            Assert.DoesNotContain("New deck:", Play("screen"));
            Assert.Contains(NotificationType.UnlockDeck.ToValueStringCached() + "0", TerraScape.Settings.CurrentSettings.ReadCurrentNotificationFilter().Split(' '));
            Play("quit");
            StartNewGame();
            var entries = Object.FindObjectsOfType<NotificationEntry>(true);
            Assert.Contains(entries, e => e.NotificationEntryData.notificationType == NotificationType.UnlockDeck);
            Assert.DoesNotContain("New deck:", Play("screen"));
        }

        [Fact]
        public void HoveringACardShowsItsInfluencesRestingOnACellItsWorldTooltipAndTheGlossaryItsTabs()
        {
            StartNewGame();
            string screen = Play("hover Canvas/GameMenu/BuildingsPanel/Content/Cards/House", "wait 1", "screen");
            Assert.Contains("Canvas/GameMenu/CardInfoPanel/Content/cardName: House", screen);
            // The influences, most points first: the keep +2 (its start deck unlocked) … a mountain -1.
            Building house = Configurations._configs.buildings.GetBuildingByType(BuildingType.House);
            string[] influences = screen.Split('\n').Where(l => l.Contains("InfluenceIcon(Clone)/influenceLoca")).ToArray();
            Assert.Equal(house.GetBiomeInfluences().Count + house.GetFeatureInfluences().Count + house.GetBuildingInfluences(true).Count
                + house.GetMergedBuildingInfluences(true).Count, influences.Length);
            Assert.EndsWith("Keep (<color=#00FF00FF>2</color>)", influences.First());
            Assert.EndsWith("Mountain (<color=#FF0000FF>-1</color>)", influences.Last());

            // The pointer on the map: the card info closes, and after resting on a cell its biome shows; a building's
            // tooltip replaces the biome once one stands there.
            screen = Play("point 3 5", "wait 3", "screen");
            Assert.DoesNotContain("[open] Canvas/GameMenu/CardInfoPanel", screen);
            TerraScape.Map.HexCell cell = Object.FindObjectOfType<TerraScape.Map.HexGrid>().GetCell(new HexCoordinates(3, 5));
            string biome = TerraScape.Loca.LocaDB.Get(TerraScape.Utilities.Helper.ToTooltipLocaId(cell.CurrentBiome), TerraScape.Settings.CurrentSettings.currentLanguage);
            Assert.Contains("Canvas/GameMenu/WorldTooltipPanel/Content/Biome/Text: " + biome, screen);
            screen = Play("click Canvas/GameMenu/BuildingsPanel/Content/Cards/Keep", "point 3 5", "key Build", "point 3 4", "point 3 5", "wait 3", "screen");
            Assert.Contains("Canvas/GameMenu/WorldTooltipPanel/Content/Building/Text: Your main building. It covers its six neighbours and can be upgraded.", screen);
            Assert.DoesNotContain("WorldTooltipPanel/Content/Biome/Text", screen);

            // The glossary opens on the merged buildings (the lumber yard not yet discovered), its hints tab lists the
            // hints and shows the one chosen; its button closes it again.
            const string glossary = "Canvas/GameMenu/GlossaryPanel/Content/";
            screen = Play("click Canvas/GameMenu/GlossaryButton", "screen");
            Assert.Contains(glossary + "Heading: Merged buildings", screen);
            Assert.Contains(glossary + "MergedBuildingsPanel/Content/Name: Not discovered yet", screen);
            screen = Play($"click {glossary}HintsButton", $"click {glossary}GlossaryHintsPanel/Content/List/HintButton_ui_glossary_hint_keep", "screen");
            Assert.Contains(glossary + "Heading: Hints", screen);
            Assert.Contains(glossary + "GlossaryHintsPanel/Content/Title: Keep", screen);
            Assert.DoesNotContain("MergedBuildingsPanel/Content/Name", screen);
            Assert.DoesNotContain("[open] Canvas/GameMenu/GlossaryPanel", Play("click Canvas/GameMenu/GlossaryButton", "screen"));

            // A language applied in the pause menu while a card's info stays open translates the card's name too.
            const string settings = "Canvas/GameMenu/SettingsPanel/Content/";
            Play("hover Canvas/GameMenu/BuildingsPanel/Content/Cards/House", "wait 1");
            foreach ((int language, string name) in new[] { (1, "Haus"), (0, "House") })
                Assert.Contains("Canvas/GameMenu/CardInfoPanel/Content/cardName: " + name, Play("key Cancel", "click Canvas/GameMenu/EscMenuPanel/Content/SettingsButton",
                    $"select {settings}languagesDropdown {language}", $"click {settings}ApplyButton", "key Cancel", "screen"));
        }

        [Fact]
        public void APenaltyFailsItsMapGoalAndFinishedMapGoalsStayFinishedInTheGameSave()
        {
            NewProgramRun();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/NewGameButton", TypeSeed, "click Canvas/NewGamePanel/Content/StartButton", "wait 5");
            PlaceKeepAndWoodcutter();
            int before = Game.currentGame.localPlayer.GetCurrentPoints();
            BaseObjective demolish = Objective("mapgoal_demolish", ObjectiveType.MapGoal);
            Assert.Equal(GameEventState.Active, demolish.GameEventState);

            // Demolishing the woodcutter (with the card the first map goal's achievement gave) completes the counter, and
            // the penalty turns the goal to failed: its points are taken and its row turns red.
            Play("click Canvas/GameMenu/BuildingsPanel/Content/Cards/Destroy", "point 5 3", "key Build", "wait 2");
            Assert.True(demolish.IsFailed);
            Assert.Equal(Color.red, ((TextMeshProUGUI)Build.Get(((DisplayedObjective)demolish).GetUiObjective, "textField")).color);
            Assert.Equal(before - 5, Game.currentGame.localPlayer.GetCurrentPoints());

            // The game save keeps the map goals' states: a finished goal is not created again when the game continues.
            Play("console save", "wait 1", "quit");
            Program.Start();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/ContinueButton", "wait 5");
            var saved = Game.currentGame.localPlayer.GetObjectives();
            Assert.Equal(GameEventState.Completed, saved.Single(o => o.uniqueID == "mapgoal_place_buildings").state);
            Assert.Equal(GameEventState.Failed, saved.Single(o => o.uniqueID == "mapgoal_demolish").state);
            Assert.Null(Objective("mapgoal_place_buildings", ObjectiveType.MapGoal));
            Assert.Null(Objective("mapgoal_demolish", ObjectiveType.MapGoal));
            Assert.NotNull(Objective("maprequirement_points", ObjectiveType.MapRequirement));
        }

        /// <summary>A counter on its own object, its serialized values set as in a prefab.</summary>
        static T Counter<T>(params (string field, object value)[] values) where T : ObjectiveCounter
        {
            T counter = new GameObject(typeof(T).Name).AddComponent<T>();
            foreach (var (field, value) in values) Set(counter, field, value);
            Placeholders.FillAll(counter.gameObject);
            counter.Initialize();
            return counter;
        }

        [Fact]
        public void CountersCountOnlyWhatHappensAfterTheyStartAndMetaProgressNeverFalls()
        {
            Program.Start();
            // Opening the multiplayer screen counts once, however many ticks it stays open.
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton");
            var opened = Counter<OpenMultiplayerScreenCounter>(("requiredAmount", 5));
            Play("click Canvas/MainMenu/MultiplayerButton");
            for (int i = 0; i < 3; i++) opened.ReachedCounter();
            Assert.Equal(1, opened.Progress);

            Play("click Canvas/MainMenu/NewGameButton", TypeSeed, "click Canvas/NewGamePanel/Content/StartButton", "wait 5",
                "click Canvas/GameMenu/BuildingsPanel/Content/Cards/Keep", "point 3 5", "key Build", "wait 2");
            var anyBuilding = new BuildingCounterParameter();
            var placed = Counter<PlaceBuildingCounter>(("requiredAmount", 1), ("buildingCounterParameter", anyBuilding));
            var keepLevel = Counter<KeepLevelCounter>(("requiredAmount", 1), ("exactKeepLevel", true));
            var keepLevelSteps = Counter<KeepLevelCounter>(("requiredAmount", 1));
            // The keep built before they started does not count; the exact keep level counts the level reached.
            Assert.False(placed.ReachedCounter());
            Assert.Equal(0, placed.Progress);
            Assert.True(keepLevel.ReachedCounter());
            Assert.False(keepLevelSteps.ReachedCounter());

            Play("click Canvas/GameMenu/BuildingsPanel/Content/Cards/Woodcutter", "point 5 3", "key Build", "wait 2");
            Assert.True(placed.ReachedCounter());
            Assert.Equal(1, placed.Progress);

            // Points that fall lower a plain counter; a meta counter (only additive) keeps its progress.
            var score = Counter<ScoreTerraCounter>(("requiredAmount", 100));
            var metaScore = Counter<ScoreTerraCounter>(("requiredAmount", 100));
            metaScore.OnlyAdditive = true;
            Play("console points add 10");
            score.ReachedCounter();
            metaScore.ReachedCounter();
            Play("console points add -6");
            score.ReachedCounter();
            metaScore.ReachedCounter();
            Assert.Equal(4, score.Progress);
            Assert.Equal(10, metaScore.Progress);
        }
    }
}
