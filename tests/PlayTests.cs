using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map;
using TerraScape.Networking;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Playing a map: placing cards from the hand on cells, their points, merging, extras, decks and the keep.</summary>
    public class PlayTests : EngineTest
    {
        static Game Game => Game.currentGame;
        static NetworkPlayer Player => Game.currentGame.localPlayer;
        static Building BuildingOf(BuildingType type) => Configurations._configs.buildings.GetBuildingByType(type);

        static int Hand(BuildingType type) => Player.GetCurrentSelectableBuildings().Where(b => b.buildingType == type).Sum(b => b.count);
        static int Extras(ExtraCardType type) => Player.GetCurrentSelectableExtraCards().Where(c => c.cardType == type).Sum(c => c.count);
        static List<BuiltBuilding> Built(HexCell cell) => Player.GetBuiltBuildings().Where(b => b.coordinates.Equals(cell.Coordinates)).ToList();
        static bool Free(HexCell cell) => Game.CheckBuildable(BuildingOf(BuildingType.House), cell) && cell.CurrentFeatureType == HexCellFeature.None;
        static IEnumerable<HexCell> Ring(HexCell cell) => cell.neighbors.Where(n => n != null);

        /// <summary>The playable cells, the ones nearest the middle of the map first.</summary>
        static IEnumerable<HexCell> Cells()
        {
            HexCell[] cells = Game.hexGrid.cells.Where(c => !c.IsGhostCell).ToArray();
            Vector3 middle = cells.Aggregate(Vector3.zero, (sum, c) => sum + c.Position) / cells.Length;
            return cells.OrderBy(c => (c.Position - middle).sqrMagnitude);
        }

        /// <summary>A cell whose keep footprint is free land without features.</summary>
        static HexCell KeepCell() => Cells().First(c => Game.CheckBuildable(BuildingOf(BuildingType.Keep), c) && Ring(c).Append(c).All(n => n.CurrentFeatureType == HexCellFeature.None));

        /// <summary>Drops any selection, selects the card, points at the cell and reads the points the preview label there shows.</summary>
        static int Preview(string card, HexCell cell)
        {
            string screen = Play("key Deselect", "click Canvas/GameMenu/BuildingsPanel/Content/Cards/" + card, $"point {cell.Coordinates.X} {cell.Coordinates.Z}", "screen");
            Match shown = Regex.Match(screen, @"InWorldUi/PointsLabels/[^/\n]+/pointsTotal/pointsTotalText: (-?\d+)");
            return shown.Success ? int.Parse(shown.Groups[1].Value) : int.MinValue;
        }

        /// <summary>Places the card on the cell as a player does; the preview's points and the points gained.</summary>
        static (int preview, int gained) Build(string card, HexCell cell) => Build(card, cell, out _);

        /// <summary>As Build, with the screen while the placed building's points count up over it.</summary>
        static (int preview, int gained) Build(string card, HexCell cell, out string counting)
        {
            int preview = Preview(card, cell);
            int before = Player.GetCurrentPoints();
            counting = Play("key Build", "wait 0.5", "screen");
            Play("wait 1.5");
            return (preview, Player.GetCurrentPoints() - before);
        }

        /// <summary>Opens the deck selection with the deck button and picks the named deck by its number key.</summary>
        static void PickDeck(string deck)
        {
            string screen = Play("click Canvas/GameMenu/PointsPanel/DeckButtonPanel/DeckButton", "screen");
            List<string> offered = Regex.Matches(screen, @"DecksPanel/Content/Decks/DeckButton\(Clone\)/Name(?:#\d+)?: (\w+)").Select(m => m.Groups[1].Value).ToList();
            Assert.Contains(deck, offered);
            // Resting the pointer on the deck shows its card info.
            Assert.Contains("Canvas/GameMenu/CardInfoPanel/Content/cardName: " + deck,
                Play($"hover Canvas/GameMenu/DecksPanel/Content/Decks/DeckButton(Clone)#{offered.IndexOf(deck) + 1}", "wait 1", "screen"));
            Play($"key UseOption{offered.IndexOf(deck) + 1}", "wait 1");
        }

        [Fact]
        public void PreviewPointsAddBaseBiomeFeaturesAndNeighboursWithTheKeepCountedOnce()
        {
            StartNewGame();
            Building keepCard = BuildingOf(BuildingType.Keep), house = BuildingOf(BuildingType.House), field = BuildingOf(BuildingType.Field), woodcutter = BuildingOf(BuildingType.Woodcutter);
            int settlement = Player.GetCurrentDeckLevel(DeckType.Settlement);
            HexCell keep = KeepCell();
            Build("Keep", keep);
            // The keep's value raises the level of its deck.
            Assert.Equal(settlement + Configurations._configs.buildings.GetPointsByBuildingValue(keepCard.buildingValue), Player.GetCurrentDeckLevel(DeckType.Settlement));

            bool Plain(HexCell n) => n.BuildingType == BuildingType.Keep || (!n.HasBuilding && n.CurrentFeatureType == HexCellFeature.None && n.BlockerType == HexCellFeature.None);
            int Biome(Building b, HexCell c) => b.HasInfluencePointsForMapBiome(c.CurrentBiome) ? b.GetInfluencePointsForMapBiome(c.CurrentBiome) : 0;

            // A house touching two cells of the keep gets the keep's influence once.
            HexCell houseCell = Cells().First(c => Free(c) && Ring(c).Count(n => n.BuildingType == BuildingType.Keep) == 2 && Ring(c).All(Plain));
            var (housePoints, houseGained) = Build("House", houseCell, out string counting);
            // The points count up over the placed house to what its preview showed.
            Assert.Matches($@"AnimatedPointsLabels/[^/\n]+/pointsTotal/pointsTotalText: {housePoints}\n", counting);
            Assert.Equal(house.basePoints + Biome(house, houseCell) + house.GetInfluencePointsForBuilding(BuildingType.Keep), housePoints);
            Assert.Equal(housePoints, Built(houseCell).Single().points);
            Assert.True(houseGained >= housePoints);
            Assert.Equal(1, Player.GetCurrentDeckLevel(DeckType.Timber));

            // A field beside the house: its biome and the keep count, the house is nothing to a field.
            HexCell fieldCell = Cells().First(c => Free(c) && Ring(c).Contains(houseCell) && Ring(c).All(n => n == houseCell || Plain(n)));
            Assert.False(field.HasInfluencePointsForBuilding(BuildingType.House));
            int keepInfluence = Ring(fieldCell).Any(n => n.BuildingType == BuildingType.Keep) ? field.GetInfluencePointsForBuilding(BuildingType.Keep) : 0;
            Assert.Equal(field.basePoints + Biome(field, fieldCell) + keepInfluence, Build("Field", fieldCell).preview);

            // A woodcutter beside features and no buildings: each feature's influence, shown and lit on its cell.
            int Feature(HexCell n) => woodcutter.HasInfluencePointsForMapFeature(n.CurrentFeatureType) ? woodcutter.GetInfluencePointsForMapFeature(n.CurrentFeatureType) : 0;
            HexCell woodCell = Cells().First(c => Free(c) && Ring(c).All(n => !n.HasBuilding && n.BlockerType == HexCellFeature.None) && Ring(c).Any(n => Feature(n) > 0));
            HexCell tree = Ring(woodCell).First(n => Feature(n) > 0);
            Color Lit(HexCell c) => ((UnityEngine.UI.Image)Host.Build.Get(c.highlight, "highlightImage")).color;
            Assert.Equal(woodcutter.basePoints + Biome(woodcutter, woodCell) + Ring(woodCell).Sum(Feature), Preview("Woodcutter", woodCell));
            Assert.Matches(@"InWorldUi/PointsLabels/[^/\n]+/pointsRange/featureRect/pointsRangeFeatureText: \+" + Feature(tree), Play("screen"));
            Assert.True(Lit(tree).a > 0);

            // PreviewRotate turns the preview one step; Deselect drops it and its labels.
            Transform preview = Object.FindObjectsOfType<TerraScape.Buildings.BuildingPreview>().Single(p => p.name.EndsWith("_Preview")).transform;
            float before = preview.eulerAngles.y;
            Play("key PreviewRotate");
            Assert.Equal(60f, Mathf.Repeat(preview.eulerAngles.y - before, 360f), 2);
            Assert.DoesNotContain("InWorldUi/PointsLabels/", Play("key Deselect", "screen"));
            Assert.False(Game.HasBuildingPreview);
            Assert.Equal(0f, Lit(tree).a);
            Assert.Equal(1, Hand(BuildingType.Woodcutter));

            Assert.Contains($"Canvas/GameMenu/PointsPanel/CurrentPoints: {Player.GetCurrentPoints()}", Play("wait 2", "screen"));
            Assert.Empty(StandIn.Errors);
        }

        [Fact]
        public void ABuildingIsRefusedOnBlockedGroundOnOccupiedCellsAndOffTheMap()
        {
            StartNewGame();
            void Refused(string card, HexCell cell)
            {
                int hand = Player.GetCurrentSelectableBuildings().Sum(b => b.count), built = Player.GetBuiltBuildings().Count, points = Player.GetCurrentPoints();
                Assert.Equal(int.MinValue, Preview(card, cell));
                Play("key Build", "wait 1");
                Assert.Equal(hand, Player.GetCurrentSelectableBuildings().Sum(b => b.count));
                Assert.Equal(built, Player.GetBuiltBuildings().Count);
                Assert.Equal(points, Player.GetCurrentPoints());
            }

            // The keep needs all six neighbours buildable: beside a blocker (river, lake, mountain) it is refused.
            Refused("Keep", Cells().First(c => Free(c) && Ring(c).Count() == 6 && Ring(c).Any(n => n.BlockerType != HexCellFeature.None)));
            // No building stands on a blocker.
            Refused("House", Cells().First(c => c.BlockerType != HexCellFeature.None));
            // Nor on a cell outside the playable map.
            Refused("House", Game.hexGrid.cells.First(c => c.IsGhostCell));

            // The keep takes its cell and its six neighbours: none of them takes another building.
            HexCell keep = KeepCell();
            Build("Keep", keep);
            Assert.Single(Player.GetBuiltBuildings());
            Refused("House", keep);
            foreach (HexCell neighbour in Ring(keep).Take(2)) Refused("House", neighbour);
            Assert.Empty(StandIn.Errors);
        }

        [Fact]
        public void APlayedMapPlacesBuildingsMergesThemUsesAnExtraPicksDecksAndUpgradesTheKeep()
        {
            StartNewGame();
            Assert.Equal(1, Player.GetCurrentLevel());

            // The keep: its preview's points are what it earns; the keep level becomes 1.
            HexCell keep = KeepCell();
            var (keepPreview, keepGained) = Build("Keep", keep);
            Assert.Equal(BuildingOf(BuildingType.Keep).basePoints + 7 * BuildingOf(BuildingType.Keep).GetInfluencePointsForMapBiome(keep.CurrentBiome), keepPreview);
            Assert.Equal(keepPreview, Built(keep).Single().points);
            Assert.True(keepGained >= keepPreview);
            Assert.Equal(0, Hand(BuildingType.Keep));
            Assert.Equal(1, Player.GetCurrentKeepLevel());

            // A lumber yard is a sawmill between two woodcutters on opposite sides, on one level.
            HexCell centre = null, sideA = null, sideB = null;
            foreach (HexCell c in Cells().Where(c => Free(c) && !Ring(c).Any(n => n.HasBuilding)))
                foreach (HexDirection d in new[] { HexDirection.NE, HexDirection.E, HexDirection.SE })
                {
                    HexCell a = c.GetNeighbor(d), b = c.GetNeighbor(d.Opposite());
                    if (centre == null && a != null && b != null && Free(a) && Free(b) && a.Elevation == c.Elevation && b.Elevation == c.Elevation
                        && !Ring(a).Concat(Ring(b)).Any(n => n.HasBuilding)) { centre = c; sideA = a; sideB = b; }
                }
            Assert.NotNull(centre);
            var reserved = new[] { centre, sideA, sideB };
            Build("Woodcutter", sideA);

            // The other cards of the hand go around the keep until a deck can be picked.
            HexCell NextCell() => Cells().Where(c => Free(c) && !reserved.Contains(c) && !reserved.Any(r => Ring(r).Contains(c)))
                .OrderByDescending(c => Ring(c).Count(n => n.BuildingType == BuildingType.Keep)).First();
            void PlaceUntilADeckCanBePicked()
            {
                while (Player.GetNumberOfLeftDeckSelections() == 0)
                {
                    DeckBuilding card = Player.GetCurrentSelectableBuildings().First(b => b.count > (b.buildingType == BuildingType.Woodcutter ? 1 : 0) && b.buildingType != BuildingType.Sawmill);
                    HexCell cell = NextCell();
                    var (preview, gained) = Build(BuildingOf(card.buildingType).buildingName, cell);
                    Assert.Equal(preview, Built(cell).Single().points);
                    Assert.True(gained >= preview);
                }
            }
            PlaceUntilADeckCanBePicked();

            // The deck selection: the picked deck's cards enter the hand and the level rises.
            int handBefore = Player.GetCurrentSelectableBuildings().Sum(b => b.count);
            PickDeck("Timber");
            Assert.Equal(2, Player.GetCurrentLevel());
            Assert.Equal(handBefore + Configurations._configs.decks.GetDeckByType(DeckType.Timber).buildingsPerDraw, Player.GetCurrentSelectableBuildings().Sum(b => b.count));
            Assert.False(Game.gameMenu.IsDeckSelectionActive());

            // Timber cards raise the Timber deck to level 2, which unlocks the sawmill for the next pick.
            PlaceUntilADeckCanBePicked();
            Assert.True(Player.GetCurrentDeckLevel(DeckType.Timber) >= 2);
            // Past their last unlock (Settlement from the start, Timber now) the decks' progress bars still hold a fill.
            Assert.All(new[] { DeckType.Settlement, DeckType.Timber }, d => Assert.InRange(Game.gameMenu.GetDeckProgressByType(d).progress, 0f, 1f));
            PickDeck("Timber");
            Assert.Equal(3, Player.GetCurrentLevel());
            Assert.True(Hand(BuildingType.Sawmill) >= 1);
            Assert.True(Hand(BuildingType.Woodcutter) >= 1);

            // The formation merges: the three buildings become the lumber yard with its rewards.
            Build("Woodcutter", sideB);
            int houses = Hand(BuildingType.House), destroyCards = Extras(ExtraCardType.DestroyBuilding);
            var (sawmillPreview, mergeGained) = Build("Sawmill", centre);
            MergedBuilding lumberYard = Configurations._configs.mergedBuildings.GetMergedBuildingByType(MergedBuildingType.LumberYard);
            Assert.Single(Player.GetBuiltMergedBuildings());
            Assert.All(reserved, c => Assert.Equal(MergedBuildingType.LumberYard, c.MergedBuildingType));
            Assert.All(reserved, c => Assert.Empty(Built(c)));
            Assert.True(mergeGained >= sawmillPreview + lumberYard.pointsReward);
            Assert.Equal(houses + 1, Hand(BuildingType.House));
            Assert.Equal(destroyCards + 1, Extras(ExtraCardType.DestroyBuilding));
            // The glossary shows the lumber yard's reward points.
            Assert.Contains($"MergedBuildingsPanel/Content/rewardPointsLoca: Reward points: {lumberYard.pointsReward}\n",
                Play("click Canvas/GameMenu/GlossaryButton", "screen", "click Canvas/GameMenu/GlossaryButton"));
            // The points panel shows what the game computed: the points, and the deck progress since the last threshold reached.
            string panel = Play("wait 2", "screen");
            int points = Player.GetCurrentPoints(), reached = 0;
            while (GameHelper.GetDeckThreshholdForLevel(reached + 1) <= points) reached++;
            Assert.Contains($"Canvas/GameMenu/PointsPanel/CurrentPoints: {points}", panel);
            Assert.Contains($"DeckButtonPanel/CurrentDeckPoints: {points - GameHelper.GetDeckThreshholdForLevel(reached)}", panel);
            Assert.Contains($"DeckButtonPanel/TargetDeckPoints: {GameHelper.GetDeckThreshholdForLevel(reached + 1) - GameHelper.GetDeckThreshholdForLevel(reached)}", panel);

            // The demolition card: refused on the keep, it removes a house.
            HexCell house = Cells().First(c => c.BuildingType == BuildingType.House);
            Assert.Equal(int.MinValue, Preview("Destroy", keep));
            Play("key Build", "wait 1");
            Assert.Single(Built(keep));
            Assert.Equal(destroyCards + 1, Extras(ExtraCardType.DestroyBuilding));
            Build("Destroy", house);
            Assert.Empty(Built(house));
            Assert.Equal(BuildingType.None, house.BuildingType);
            Assert.Equal(ExtraCardType.DestroyBuilding, house.ExtraType);
            Assert.Equal(destroyCards, Extras(ExtraCardType.DestroyBuilding));

            // Level 3 reaches the next keep step: the keep button and the button over the keep offer the upgrade.
            string screen = Play("key Deselect", "screen");
            Assert.Contains("Canvas/GameMenu/PointsPanel/KeepButtonPanel/KeepButton/Label: Upgrade keep", screen);
            Assert.Matches(@"BuildingButtons/[^/\n]+/TextContainer/Text: Upgrade keep", screen);
            screen = Play("key UpgradeKeep", "wait 1", "screen");
            KeepUpgradeStep step = Game.currentMapInfo.GetKeepUpgradeStepByLevel(2);
            Assert.Equal(2, Player.GetCurrentKeepLevel());
            Assert.Equal(BuildingOf(BuildingType.Keep).prefabs.FindIndex(p => p.buildingVariant == step.keepVariant), Built(keep).Single().prefabIndex);
            Assert.Contains("Canvas/GameMenu/PointsPanel/KeepButtonPanel/counterText: 2", screen);
            string log = Play("key Log", "screen");
            Assert.Matches(@"Keep</color> upgraded to level <color=#\w+>2</color>", log);
            Assert.Contains("Buildings merged: <color=#FFFFFFFF>Lumber yard</color>", log);
            Assert.DoesNotContain("KeepButton/Label", screen);
            Assert.DoesNotMatch(@"BuildingButtons/[^/\n]+/TextContainer/Text", screen);
            Assert.Empty(StandIn.Errors);
        }
    }
}
