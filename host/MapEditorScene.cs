using System;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Map;
using TerraScape.Map.Editor;
using TerraScape.UI;
using TerraScape.WFC.Test.Hexagons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The map editor's scene: no scene of the game loads it; it is played as the engine's editor plays an
        /// open scene (the program's first argument names it).</summary>
        public const string MapEditorScene = "MapEditor";

        /// <summary>The map editor with the tile solver (WFCMapGeneration) as the grid's map generation.</summary>
        public const string MapEditorWfcScene = "MapEditorWFC";

        /// <summary>The map editor: the hex grid, which makes its map on start, its camera, and the editor's UI with the
        /// generate, load and save panels, the mode buttons, the elevation field and the biome and feature buttons.</summary>
        static void MapEditor() => MapEditor(false);

        static void MapEditorWfc() => MapEditor(true);

        static void MapEditor(bool wfc)
        {
            LeaveEmpty(typeof(HexCell), nameof(HexCell.chunk), nameof(HexCell.highlight), nameof(HexCell.pointsLabel), nameof(HexCell.riverDecal),
                nameof(HexCell.placedBuilding), nameof(HexCell.featureObject), nameof(HexCell.builtObject), nameof(HexCell.mountainRidgeObject));
            Transform canvas = Common(out DialogPanel dialogPanel, out _);
            HexGrid hexGrid = HexGridObject();
            Set(hexGrid, "createMapOnStart", true);
            if (wfc)
                Set(hexGrid, "mapGeneration", Add<WFCMapGeneration>(Go("WFCMapGeneration", hexGrid.transform),
                    ("moduleInfos", AssetLoader.Load<ModuleInfos>("ModuleInfos.json")), ("biomeInfos", AssetLoader.Load<BiomeInfos>("BiomeInfos.json"))));
            HexMapCamera(hexGrid);

            GenerateMapPanel generate = Panel<GenerateMapPanel>("GenerateMapPanel", canvas);
            Transform content = Content(generate);
            Set(generate, "customSeedInput", InputField("SeedInput", content, ""));
            foreach (string dropdown in new[] { "mapSizeDropdown", "mapShapeDropdown", "landscapeDropdown" })
            {
                GameObject go = Ui(dropdown, content);
                Set(generate, dropdown, Add<LocalizedDropdown>(go, ("m_CaptionText", Add<TextMeshProUGUI>(Ui("Label", go.transform)))));
            }
            Set(generate, "xOffsetInput", InputField("XOffsetInput", content, "0"));
            Set(generate, "yOffsetInput", InputField("YOffsetInput", content, "0"));
            Set(generate, "elevationOffsetInput", InputField("ElevationOffsetInput", content, "0"));
            Button("GenerateButton", content, "ui_generate", generate, nameof(GenerateMapPanel.SelectGenerate));

            LoadMapPanel load = LoadPanel<LoadMapPanel>("LoadMapPanel", canvas);
            SaveMapPanel save = SavePanel<SaveMapPanel>("SaveMapPanel", canvas);

            GameObject editor = Ui("MapEditor", canvas);
            GameObject featureButton = Prefab("FeatureButton", true);
            Add<Image>(featureButton);
            Add<Button>(featureButton);
            Add<FeatureButton>(featureButton, ("text", Add<TextMeshProUGUI>(Ui("Name", featureButton.transform))));
            HexMapEditorUi ui = Add<HexMapEditorUi>(editor, ("generateMapPanel", generate), ("loadMapPanel", load), ("saveMapPanel", save),
                ("dialogPanel", dialogPanel), ("biomesContainer", Ui("Biomes", editor.transform).GetComponent<RectTransform>()),
                ("featuresContainer", Ui("Features", editor.transform).GetComponent<RectTransform>()),
                ("featureButtonPrefab", featureButton.GetComponent<FeatureButton>()), ("elevationInput", InputField("ElevationInput", editor.transform, "")));
            Transform modes = Ui("Modes", editor.transform).transform;
            foreach (MapEditorMode mode in Enum.GetValues(typeof(MapEditorMode)))
                Button(mode.ToString(), modes, null, ui, nameof(HexMapEditorUi.SelectMode), (int)mode);
            Button("GenerateButton", editor.transform, "ui_new", generate, nameof(GenerateMapPanel.ActivateContent), true);
            Button("LoadButton", editor.transform, "ui_load", load, nameof(LoadMapPanel.ActivateContent), true);
            Button("SaveButton", editor.transform, "ui_save", save, nameof(SaveMapPanel.ActivateContent), true);

            // The editor starts once the game manager has initialized, as the scene's start does.
            GameManager.onInitializationComplete += _ => ui.Initialize();
            ChallengeEditor(canvas, dialogPanel, hexGrid);
            Activate();
        }

        /// <summary>A load panel with its list of saved files, one button each.</summary>
        static T LoadPanel<T>(string name, Transform canvas) where T : LoadMapPanel
        {
            T load = Panel<T>(name, canvas);
            GameObject fileButton = Prefab("FileButton", true);
            Add<Image>(fileButton);
            Add<Button>(fileButton);
            Add<LocaTextButton>(fileButton, ("loca", Label("Name", fileButton.transform, "")));
            Set(load, "filesContainer", Ui("Files", Content(load)).GetComponent<RectTransform>());
            Set(load, "fileButtonPrefab", fileButton.GetComponent<LocaTextButton>());
            return load;
        }

        /// <summary>An input field with its text child, holding text.</summary>
        static TMP_InputField InputField(string name, Transform parent, string text = "")
        {
            GameObject go = Ui(name, parent);
            return Add<TMP_InputField>(go, ("m_TextComponent", Add<TextMeshProUGUI>(Ui("Text", go.transform))), ("m_Text", text));
        }

        /// <summary>A save panel with its file name field and save button.</summary>
        static T SavePanel<T>(string name, Transform canvas) where T : SaveMapPanel
        {
            T save = Panel<T>(name, canvas);
            Set(save, "fileNameInput", InputField("FileNameInput", Content(save), ""));
            Button("SaveButton", Content(save), "ui_save", save, nameof(SaveMapPanel.SelectSave));
            return save;
        }
    }
}
