using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The main menu: the menu's buttons, the disclaimer, the new-game, challenge, multiplayer and settings panels.</summary>
        static void MainMenuScene()
        {
            Transform canvas = Common(out DialogPanel dialogPanel, out OverlayPanel overlayPanel);

            NewGamePanel newGamePanel = Panel<NewGamePanel>("NewGamePanel", canvas);
            Transform newGame = Content(newGamePanel);
            Set(newGamePanel, "presetPanel", PresetPanel(newGame));
            GameObject details = Ui("MapDetails", newGame);
            Set(newGamePanel, "mapDetailsPanel", details.transform);
            Set(newGamePanel, "mapLoca", Label("MapName", details.transform, ""));
            Set(newGamePanel, "mapDescription", Label("MapDescription", details.transform, ""));
            Set(newGamePanel, "highscoreLoca", Label("Highscore", details.transform, ""));
            Set(newGamePanel, "mapRankingTransforms", Stars(details.transform));
            Set(newGamePanel, "customSeedInput", Add<TMP_InputField>(Ui("SeedInput", newGame)));
            Set(newGamePanel, "startButton", Button("StartButton", newGame, "ui_start", newGamePanel, nameof(NewGamePanel.SelectStart)));
            Button("BackButton", newGame, "ui_back", newGamePanel, nameof(NewGamePanel.SelectCancel));

            ChallengePathPanel challengePathPanel = Panel<ChallengePathPanel>("ChallengePathPanel", canvas);
            Set(challengePathPanel, "challengesMap", ChallengesMap(Content(challengePathPanel)));

            TabPanel multiplayerPanel = Panel<TabPanel>("MultiplayerPanel", canvas);
            MultiplayerHostPanel hostPanel = Panel<MultiplayerHostPanel>("MultiplayerHostPanel", canvas);
            Set(hostPanel, "presetPanel", PresetPanel(Content(hostPanel)));
            Set(hostPanel, "dialogPanel", dialogPanel);
            MultiplayerJoinPanel joinPanel = Panel<MultiplayerJoinPanel>("MultiplayerJoinPanel", canvas);
            Set(joinPanel, "dialogPanel", dialogPanel);

            SettingsPanel settingsPanel = Settings(canvas);

            GameObject menu = Ui("MainMenu", canvas);
            Add<UnityEngine.InputSystem.PlayerInput>(menu);
            MainMenu mainMenu = Add<MainMenu>(menu, ("overlayPanel", overlayPanel), ("settingsPanel", settingsPanel), ("newGamePanel", newGamePanel),
                ("challengePathPanel", challengePathPanel), ("multiplayerPanel", multiplayerPanel), ("multiplayerHostPanel", hostPanel),
                ("multiplayerJoinPanel", joinPanel), ("yesNoDialog", dialogPanel));
            Set(mainMenu, "continueButton", Button("ContinueButton", menu.transform, "ui_continue", mainMenu, nameof(MainMenu.SelectContinue)));
            Set(mainMenu, "autosaveContinueButton", Button("AutosaveButton", menu.transform, "ui_continue_autosave", mainMenu, nameof(MainMenu.SelectAutosave)));
            Button("NewGameButton", menu.transform, "ui_new_game", newGamePanel, nameof(TerraScape.UI.Panel.SetContentActive), true);
            Button("ChallengesButton", menu.transform, "ui_challenges", challengePathPanel, nameof(TerraScape.UI.Panel.SetContentActive), true);
            Button("MultiplayerButton", menu.transform, "ui_multiplayer", multiplayerPanel, nameof(TerraScape.UI.Panel.SetContentActive), true);
            Button("HostButton", Content(multiplayerPanel), "ui_multiplayer_host", hostPanel, nameof(TerraScape.UI.Panel.SetContentActive), true);
            Button("JoinButton", Content(multiplayerPanel), "ui_multiplayer_join", joinPanel, nameof(TerraScape.UI.Panel.SetContentActive), true);
            Button("SettingsButton", menu.transform, "ui_settings", settingsPanel, nameof(TerraScape.UI.Panel.SetContentActive), true);
            Button("QuitButton", menu.transform, "ui_quit", mainMenu, nameof(MainMenu.SelectQuit));

            DisclaimerPanel disclaimer = Panel<DisclaimerPanel>("DisclaimerPanel", canvas, true);
            Transform disclaimerContent = Content(disclaimer);
            Label("Text", disclaimerContent, "ui_disclaimer_text");
            Set(disclaimer, "acceptButton", Button("AcceptButton", disclaimerContent, "ui_accept", disclaimer, nameof(DisclaimerPanel.AcceptDisclaimer)));
            Set(disclaimer, "quitButton", Button("QuitButton", disclaimerContent, "ui_quit", disclaimer, nameof(DisclaimerPanel.DeclineDisclaimer)));

            Add<VersionPanel>(Ui("VersionPanel", canvas), ("showVersionNumber", true), ("versionNumber", Label("Version", canvas, "")));

            // The menu starts once the game manager has initialized, as the scene's start does.
            GameManager.onInitializationComplete += _ => mainMenu.Initialize();
            Activate();
        }

        static Transform[] Stars(Transform parent)
        {
            var stars = new Transform[3];
            for (int i = 0; i < 3; i++) stars[i] = Ui("Star" + (i + 1), parent).transform;
            return stars;
        }

        /// <summary>The preset list: one toggle a map preset, in rows made from the row template.</summary>
        static MapPresetPanel PresetPanel(Transform parent)
        {
            MapPresetPanel presetPanel = Panel<MapPresetPanel>("Presets", parent, true);
            Transform content = Content(presetPanel);
            GameObject row = Ui("Row", content);
            row.SetActive(false);
            GameObject preset = Prefab("MapPreset", true);
            Add<Image>(preset);
            Add<Toggle>(preset);
            Add<MapPreset>(preset, ("nameLoca", Label("Name", preset.transform, "")), ("highscoreLoca", Label("Highscore", preset.transform, "")),
                ("mapRankingTransforms", Stars(preset.transform)), ("backgroundImage", preset.GetComponent<Image>()));
            Placeholders.FillAll(preset);
            Set(presetPanel, "presetPrefab", preset.GetComponent<MapPreset>());
            Set(presetPanel, "toggleGroup", Add<ToggleGroup>(content.gameObject));
            Set(presetPanel, "rowDummy", row.transform);
            return presetPanel;
        }

        static ChallengesMap ChallengesMap(Transform parent)
        {
            GameObject mapObject = Go("ChallengesMap", parent);
            GameObject challenge = Prefab("Challenge");
            Add<Toggle>(challenge);
            Add<Challenge3D>(challenge, ("toggle", challenge.GetComponent<Toggle>()));
            Placeholders.FillAll(challenge);
            GameObject line = Prefab("Line");
            return Add<ChallengesMap>(mapObject, ("content", Go("Content", mapObject.transform)), ("challengesToggleGroup", Add<ToggleGroup>(mapObject)),
                ("challengePrefab", challenge.GetComponent<Challenge3D>()), ("linePrefab", Add<LineRenderer>(line)), ("center", Go("Center", mapObject.transform).transform));
        }

        /// <summary>The settings panel with its controls; the dropdowns that show localized option names use LocalizedDropdown.</summary>
        public static SettingsPanel Settings(Transform parent)
        {
            SettingsPanel settings = Panel<SettingsPanel>("SettingsPanel", parent);
            Transform content = Content(settings);
            foreach (string dropdown in new[] { "languagesDropdown", "qualityDropdown", "windowDropdown" })
            {
                Set(settings, dropdown, Add<LocalizedDropdown>(Ui(dropdown, content)));
            }
            Set(settings, "resolutionsDropdown", Add<TMP_Dropdown>(Ui("resolutionsDropdown", content)));
            foreach (string toggle in new[] { "edgeScrollingToggle", "lockCursorToggle", "enableAutosaveToggle", "showTutorialsToggle", "targetFpsToggle", "backgroundFpsToggle", "vSyncToggle" })
                Set(settings, toggle, Add<Toggle>(Ui(toggle, content)));
            foreach (string slider in new[] { "edgeScrollingSlider", "mapGrabSlider", "masterVolumeSlider", "musicVolumeSlider", "sfxVolumeSlider", "uiVolumeSlider" })
                Set(settings, slider, Add<Slider>(Ui(slider, content)));
            foreach (string input in new[] { "targetFpsInput", "backgroundFpsInput" })
                Set(settings, input, Add<TMP_InputField>(Ui(input, content)));
            Set(settings, "graphicQualitySettings", graphicQualities);
            Set(settings, "audioMixer", audioMixer);
            Button("ApplyButton", content, "ui_apply", settings, nameof(SettingsPanel.ApplyAndClose));
            Button("CancelButton", content, "ui_cancel", settings, nameof(SettingsPanel.CancelAndClose));
            return settings;
        }
    }
}
