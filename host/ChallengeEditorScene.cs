using TerraScape.Challenges;
using TerraScape.Challenges.Editor;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Map;
using TerraScape.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The challenge editor, part of the map editor's scene (it edits the challenge of the map on the "Hex Grid"):
        /// the challenge's name, a number input a building, extra card and ranking, and the generate, load and save panels of
        /// challenges, with buttons that open them.</summary>
        static void ChallengeEditor(Transform canvas, DialogPanel dialogPanel, HexGrid hexGrid)
        {
            GenerateChallengePanel generate = Panel<GenerateChallengePanel>("GenerateChallengePanel", canvas);
            Button("GenerateButton", Content(generate), "ui_generate", generate, nameof(GenerateChallengePanel.SelectGenerate));

            LoadChallengePanel load = LoadPanel<LoadChallengePanel>("LoadChallengePanel", canvas);
            SaveChallengePanel save = SavePanel<SaveChallengePanel>("SaveChallengePanel", canvas);

            GameObject numInput = Prefab("NumInputButton", true);
            Add<NumInputButton>(numInput, ("loca", Label("Name", numInput.transform, "")), ("icon", Add<Image>(Ui("Icon", numInput.transform))),
                ("input", InputField("Input", numInput.transform)));

            GameObject editor = Ui("ChallengeEditor", canvas);
            ChallengeMapEditorUi ui = Add<ChallengeMapEditorUi>(editor, ("challengeMapEditor", Add<ChallengeMapEditor>(editor)), ("hexMapEditor", hexGrid.hexMapEditor),
                ("challengeName", Label("ChallengeName", editor.transform, "")), ("numInputButtonPrefab", numInput.GetComponent<NumInputButton>()),
                ("buildingsContainer", Ui("Buildings", editor.transform).GetComponent<RectTransform>()),
                ("extrasContainer", Ui("Extras", editor.transform).GetComponent<RectTransform>()),
                ("objectivesContainer", Ui("Rankings", editor.transform).GetComponent<RectTransform>()),
                ("generateChallengePanel", generate), ("loadChallengePanel", load), ("saveChallengePanel", save), ("dialogPanel", dialogPanel));
            Button("GenerateButton", editor.transform, "ui_new", generate, nameof(GenerateChallengePanel.ActivateContent), true);
            Button("LoadButton", editor.transform, "ui_load", load, nameof(LoadChallengePanel.ActivateContent), true);
            Button("SaveButton", editor.transform, "ui_save", save, nameof(SaveChallengePanel.ActivateContent), true);

            // The editor starts once the game manager has initialized, as the scene's start does.
            GameManager.onInitializationComplete += _ => ui.Initialize();
        }
    }
}
