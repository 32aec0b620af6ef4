using System.IO;
using System.Linq;
using Host;
using TerraScape.Configs;
using TerraScape.Map;
using TerraScape.Map.Editor;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MapTests : EngineTest
    {
        static HexGrid Grid => Object.FindObjectOfType<HexGrid>();

        /// <summary>The program started afresh in the scene: the map data of the game data is new, as in a new process.</summary>
        static void StartIn(string scene)
        {
            TerraScape.Gameplay.GameData.loadedData = new TerraScape.Gameplay.GameData();
            Program.Start(scene);
        }

        /// <summary>What the map generation decided for every cell.</summary>
        static string Cells() => string.Join(";", Grid.cells.Select(c =>
            $"{c.Coordinates.X},{c.Coordinates.Z}:{c.Elevation}/{c.OriginalBiome}/{c.FeatureType}/{c.BlockerType}/{c.IsGhostCell}/{c.HasRiver}"));

        static HexCell Cell(int x, int z) => Grid.GetCell(new HexCoordinates(x, z));

        /// <summary>A land cell without river whose east neighbour is land without river, no higher and not the excluded cell.</summary>
        static HexCell RiverStart(HexCell excluded) => Grid.cells.First(c => !c.IsGhostCell && !c.HasRiver && !c.IsUnderwater && c != excluded
            && c.GetNeighbor(HexDirection.E) is HexCell e && !e.IsGhostCell && !e.HasRiver && !e.IsUnderwater && e != excluded && e.Elevation <= c.Elevation);

        /// <summary>A new game on the N-th preset with the typed seed, then the console's map info and biomes.</summary>
        static string NewGame(int preset, string seed) => Play("click Canvas/MainMenu/NewGameButton",
            $"click Canvas/NewGamePanel/Content/Presets/Content/Row(Clone)/MapPreset(Clone)#{preset}",
            "type Canvas/NewGamePanel/Content/SeedInput " + seed, "click Canvas/NewGamePanel/Content/StartButton", "wait 5",
            "console map info", "console map biomes", "screen");

        /// <summary>Back to the main menu through the pause menu, the console closed first.</summary>
        static void LeaveGame() => Play("console exit", "key Cancel", "click Canvas/GameMenu/EscMenuPanel/Content/MainMenuButton",
            "click Canvas/DialogPanel/Content/positiveButton", "wait 5");

        /// <summary>Generates through the editor's generate panel: seed, size and shape by their dropdown options.</summary>
        static string Generate(string seed, MapSize size, MapShape shape) => Play("click Canvas/MapEditor/GenerateButton",
            "click Canvas/DialogPanel/Content/negativeButton", "type Canvas/GenerateMapPanel/Content/SeedInput " + seed,
            $"select Canvas/GenerateMapPanel/Content/mapSizeDropdown {(int)size}", $"select Canvas/GenerateMapPanel/Content/mapShapeDropdown {(int)shape}",
            "click Canvas/GenerateMapPanel/Content/GenerateButton", "wait 2");

        [Fact]
        public void NewGamesFromATypedSeedGiveTheSameCellsForTheSameSeedAndTheConsoleShowsThem()
        {
            StartIn(null);
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton");
            // The third preset is the large hexagon: 4 chunks of 4 cells a side.
            string shown = NewGame(3, "hello");
            Assert.Equal(16 * 16, Grid.cells.Length);
            Assert.Equal(MapSize.Large, TerraScape.Gameplay.GameData.loadedData.mapData.mapSize);
            Assert.Equal("hello", TerraScape.Gameplay.GameData.loadedData.mapData.seed);
            int grass = Grid.cells.Count(c => c.OriginalBiome == HexCellBiome.Grassland);
            Assert.Contains($"Grassland: {grass}", shown);
            Assert.Contains("Total number of cells: ", shown);
            string large = Cells();

            LeaveGame();
            NewGame(3, "hello");
            Assert.Equal(large, Cells());

            // The medium island from the same seed: 12 x 12 cells, masked by its shape, without rivers.
            LeaveGame();
            shown = NewGame(2, "hello");
            Assert.Equal(12 * 12, Grid.cells.Length);
            Assert.Contains(Grid.cells, c => c.IsGhostCell);
            Assert.DoesNotContain(Grid.cells, c => c.HasRiver);
            Assert.Contains($"Grassland: {Grid.cells.Count(c => c.OriginalBiome == HexCellBiome.Grassland)}", shown);
        }

        [Fact]
        public void TheEditorGeneratesTheSameMapForASeedAnotherForAnotherSeedAndAsksBeforeReplacingChanges()
        {
            StartIn(Scenes.MapEditorScene);
            Generate("alpha", MapSize.Large, MapShape.Island);
            Assert.Equal(16 * 16, Grid.cells.Length);
            string alpha = Cells();

            // A generated map counts as unsaved: opening the generate panel again asks first.
            string asked = Play("click Canvas/MapEditor/GenerateButton", "screen");
            Assert.Contains("[open] Canvas/DialogPanel", asked);
            Assert.Contains("[open] Canvas/GenerateMapPanel", asked);
            Play("click Canvas/DialogPanel/Content/negativeButton", "click Canvas/GenerateMapPanel/Content/GenerateButton", "wait 2");

            Generate("beta", MapSize.Large, MapShape.Island);
            Assert.NotEqual(alpha, Cells());
            Generate("alpha", MapSize.Large, MapShape.Island);
            Assert.Equal(alpha, Cells());
        }

        [Fact]
        public void AnEditedMapSavedAndLoadedAgainHasTheEditedCells()
        {
            string before = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dataPath);
            try
            {
                StartIn(Scenes.MapEditorScene);
                Generate("edit", MapSize.Medium, MapShape.HEXAGONAL);
                HexCell raised = Grid.cells.First(c => !c.IsGhostCell && !c.HasRiver && c.Elevation > 0), from = RiverStart(raised), to = from.GetNeighbor(HexDirection.E);
                HexCell snow = Grid.cells.First(c => !c.IsGhostCell && c.OriginalBiome != HexCellBiome.Snow && c != raised && c != from && c != to);
                int height = raised.Elevation + 1;
                (int x, int z)[] at = { (raised.Coordinates.X, raised.Coordinates.Z), (snow.Coordinates.X, snow.Coordinates.Z), (from.Coordinates.X, from.Coordinates.Z), (to.Coordinates.X, to.Coordinates.Z) };
                Play("click Canvas/MapEditor/Modes/Elevation", $"type Canvas/MapEditor/ElevationInput {height}", $"point {at[0].x} {at[0].z}", "key LeftMouseButton",
                    "click Canvas/MapEditor/Modes/BiomePaint", "click Canvas/MapEditor/Biomes/Snow", $"point {at[1].x} {at[1].z}", "key LeftMouseButton",
                    "click Canvas/MapEditor/Modes/RiverPlacement", $"point {at[2].x} {at[2].z}", "hold LeftMouseButton", $"point {at[3].x} {at[3].z}", "release LeftMouseButton",
                    "click Canvas/MapEditor/SaveButton", "type Canvas/SaveMapPanel/Content/FileNameInput edited", "click Canvas/SaveMapPanel/Content/SaveButton");
                Assert.True(File.Exists(Path.Combine(dataPath, "Assets/ScriptableObjects/Maps/edited.mapsave.json")));
                string edited = Cells();

                Generate("other", MapSize.Medium, MapShape.Island);
                Assert.NotEqual(edited, Cells());

                string load = Play("click Canvas/MapEditor/LoadButton", "screen");
                Assert.Contains("Canvas/LoadMapPanel/Content/Files/edited/Name: edited", load);
                Play("click Canvas/DialogPanel/Content/negativeButton", "click Canvas/LoadMapPanel/Content/Files/edited", "wait 2");
                Assert.Equal(edited, Cells());
                Assert.Equal(height, Cell(at[0].x, at[0].z).Elevation);
                Assert.Equal(HexCellBiome.Snow, Cell(at[1].x, at[1].z).OriginalBiome);
                Assert.True(Cell(at[2].x, at[2].z).HasOutgoingRiver && Cell(at[3].x, at[3].z).HasIncomingRiver);
                Assert.False(Grid.hexMapEditor.HasChanges);
            }
            finally
            {
                Directory.SetCurrentDirectory(before);
            }
        }

        [Fact]
        public void EachEditModeChangesOnlyTheCellsItsRulesAllowAndRecordsThem()
        {
            StartIn(Scenes.MapEditorScene);
            Generate("rules", MapSize.Medium, MapShape.HEXAGONAL);
            HexCell land = Grid.cells.First(c => !c.IsGhostCell && !c.HasRiver && c.Elevation > 0 && c.neighbors.All(n => n != null && !n.IsGhostCell && !n.HasRiver));
            HexCell ghost = Grid.cells.First(c => c.IsGhostCell && !c.IsHalfOrThirdCell);
            HexCell edge = Grid.cells.First(c => c.IsMapEdge && c.IsGhostCell);
            string Edit(HexCell cell, string mode, params string[] before)
            {
                Play(before.Append("click Canvas/MapEditor/Modes/" + mode).ToArray());
                return Play($"point {cell.Coordinates.X} {cell.Coordinates.Z}", "key LeftMouseButton");
            }
            System.Collections.Generic.List<HexCellData> recorded = HexMapEditor.GetCurrentMapData().modifiedCellDatas;

            // Elevation: the cell takes the typed height and is recorded; below 1 it turns into shallow water.
            Edit(land, "Elevation", "type Canvas/MapEditor/ElevationInput 4");
            Assert.Equal(4, land.Elevation);
            Assert.Contains(land.CellData, recorded);
            Edit(land, "Elevation", "type Canvas/MapEditor/ElevationInput 0");
            Assert.Equal(HexCellFeature.Terrain_Wall_Low, land.BlockerType);
            Assert.Equal(HexCellBiome.Air, land.OriginalBiome);

            // Biome paint: land again (elevation 1, the water blocker gone); a ghost cell keeps its biome.
            Edit(land, "BiomePaint", "click Canvas/MapEditor/Biomes/Sand");
            Assert.Equal(HexCellBiome.Sand, land.OriginalBiome);
            Assert.Equal(1, land.Elevation);
            Assert.Equal(HexCellFeature.None, land.BlockerType);
            HexCellBiome ghostBiome = ghost.OriginalBiome;
            Edit(ghost, "BiomePaint");
            Assert.Equal(ghostBiome, ghost.OriginalBiome);

            // Features: a tree stands on land, a dock does not; water placement takes only the water blockers.
            Edit(land, "FeaturePlacement", "click Canvas/MapEditor/Features/Tree");
            Assert.Equal(HexCellFeature.Tree, land.FeatureType);
            Edit(land, "WaterPlacement");
            Assert.Equal(1, land.Elevation);
            Edit(land, "WaterPlacement", "click Canvas/MapEditor/Features/Terrain_Wall");
            Assert.Equal(HexCellFeature.Terrain_Wall, land.BlockerType);
            Assert.Equal(0, land.Elevation);

            // Rivers: dragging from one land cell onto its neighbour links them; removal unlinks both.
            HexCell from = RiverStart(land);
            HexCell to = from.GetNeighbor(HexDirection.E);
            Play("click Canvas/MapEditor/Modes/RiverPlacement", $"point {from.Coordinates.X} {from.Coordinates.Z}", "hold LeftMouseButton",
                $"point {to.Coordinates.X} {to.Coordinates.Z}", "release LeftMouseButton");
            Assert.True(from.HasOutgoingRiver && to.HasIncomingRiver);
            // A mountain is not placed on a river cell.
            Edit(to, "FeaturePlacement", "click Canvas/MapEditor/Features/Mountain");
            Assert.NotEqual(HexCellFeature.Mountain, to.BlockerType);
            Edit(from, "RiverRemovement");
            Assert.False(from.HasRiver || to.HasRiver);

            // Ghost: a cell is ghosted and back; a cell at the map's edge stays a ghost.
            Edit(to, "Ghost");
            Assert.True(to.IsGhostCell);
            Edit(to, "UnGhost");
            Assert.False(to.IsGhostCell);
            Edit(edge, "UnGhost");
            Assert.True(edge.IsGhostCell);
            Assert.True(Grid.hexMapEditor.HasChanges);
        }

        [Fact]
        public void TheTileSolverBuildsAMapWithWaterAroundAndOnlyAllowedNeighbours()
        {
            StartIn(Scenes.MapEditorWfcScene);
            // From a typed seed, so that the map is the same at each start.
            Generate("hello", MapSize.Medium, default);
            Assert.Equal(12 * 12, Grid.cells.Length);
            Assert.True(Grid.mapCreationCompleted);
            Assert.DoesNotContain(Grid.cells, c => c.OriginalBiome == HexCellBiome.Undefined);
            // The outer ring may only take water modules.
            Assert.All(Grid.cells.Where(c => c.IsMapEdge), c => Assert.Equal(HexCellBiome.Ocean, c.OriginalBiome));
            // Ocean and shoal border only beach and water, so no ocean cell touches grassland.
            Assert.DoesNotContain(Grid.cells, c => c.OriginalBiome == HexCellBiome.Ocean
                && c.neighbors.Any(n => n != null && n.OriginalBiome == HexCellBiome.Grassland));
            Assert.Contains(Grid.cells, c => c.OriginalBiome == HexCellBiome.Grassland);
        }
    }
}
