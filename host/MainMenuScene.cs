/*
 * Builds the main menu scene in code: the shared canvas and dialogs come first, then the new-game,
 * challenge, multiplayer and settings panels, then the MainMenu object that receives all of them,
 * then its buttons, the disclaimer and the version label. The panels are created before the menu
 * because their references go to MainMenu and to the buttons that open them. Fields are wired by
 * name strings through Set and Add, so the compiler does not check those names against the
 * component classes. PresetPanel, Stars and ChallengesMap build templates whose children the
 * panels receive, and Settings builds the whole settings panel.
 */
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
            // The dialog panel from Common is shared: the host panel, the join panel and
            // MainMenu's yesNoDialog all receive this one instance.
            Transform canvas = Common(out DialogPanel dialogPanel, out OverlayPanel overlayPanel);

            NewGamePanel newGamePanel = Panel<NewGamePanel>("NewGamePanel", canvas);
            Transform newGame = Content(newGamePanel);
            // The new-game panel and the host panel each build their own PresetPanel, so the two
            // preset lists are separate objects.
            Set(newGamePanel, "presetPanel", PresetPanel(newGame));
            GameObject details = Ui("MapDetails", newGame);
            Set(newGamePanel, "mapDetailsPanel", details.transform);
            Set(newGamePanel, "mapLoca", Label("MapName", details.transform, ""));
            Set(newGamePanel, "mapDescription", Label("MapDescription", details.transform, ""));
            Set(newGamePanel, "highscoreLoca", Label("Highscore", details.transform, ""));
            // The three star transforms are kept in order, Star1 to Star3, for the selected map's
            // ranking.
            Set(newGamePanel, "mapRankingTransforms", Stars(details.transform));
            Set(newGamePanel, "customSeedInput", Add<TMP_InputField>(Ui("SeedInput", newGame)));
            // Button wires the press to the named method on the target, and nameof keeps that
            // method name checked by the compiler, unlike the field names given to Set.
            Set(newGamePanel, "startButton", Button("StartButton", newGame, "ui_start", newGamePanel, nameof(NewGamePanel.SelectStart)));
            Button("BackButton", newGame, "ui_back", newGamePanel, nameof(NewGamePanel.SelectCancel));

            ChallengePathPanel challengePathPanel = Panel<ChallengePathPanel>("ChallengePathPanel", canvas);
            Set(challengePathPanel, "challengesMap", ChallengesMap(Content(challengePathPanel)));

            // The multiplayer panel is a plain TabPanel that holds only the Host and Join buttons;
            // the host and join panels are its siblings on the canvas, not its children.
            TabPanel multiplayerPanel = Panel<TabPanel>("MultiplayerPanel", canvas);
            MultiplayerHostPanel hostPanel = Panel<MultiplayerHostPanel>("MultiplayerHostPanel", canvas);
            Set(hostPanel, "presetPanel", PresetPanel(Content(hostPanel)));
            Set(hostPanel, "dialogPanel", dialogPanel);
            MultiplayerJoinPanel joinPanel = Panel<MultiplayerJoinPanel>("MultiplayerJoinPanel", canvas);
            Set(joinPanel, "dialogPanel", dialogPanel);
            // This fills the rest of both multiplayer panels, and it runs before MainMenu is
            // added, so the menu receives panels that are already fully built.
            MultiplayerPanels(hostPanel, joinPanel);

            SettingsPanel settingsPanel = Settings(canvas);

            GameObject menu = Ui("MainMenu", canvas);
            // The menu object has its own PlayerInput, next to MainMenu.
            Add<UnityEngine.InputSystem.PlayerInput>(menu);
            // Every panel is passed in as a pair of field name and value, so MainMenu's references
            // are set as it is added; the dialog panel reaches it under the name yesNoDialog.
            MainMenu mainMenu = Add<MainMenu>(menu, ("overlayPanel", overlayPanel), ("settingsPanel", settingsPanel), ("newGamePanel", newGamePanel),
                ("challengePathPanel", challengePathPanel), ("multiplayerPanel", multiplayerPanel), ("multiplayerHostPanel", hostPanel),
                ("multiplayerJoinPanel", joinPanel), ("yesNoDialog", dialogPanel));
            // The continue and autosave buttons are stored in MainMenu fields; the other menu
            // buttons are not.
            Set(mainMenu, "continueButton", Button("ContinueButton", menu.transform, "ui_continue", mainMenu, nameof(MainMenu.SelectContinue)));
            Set(mainMenu, "autosaveContinueButton", Button("AutosaveButton", menu.transform, "ui_continue_autosave", mainMenu, nameof(MainMenu.SelectAutosave)));
            // The trailing true is the argument SetContentActive receives on each press; the
            // multiplayer, host and join buttons use the same pattern.
            Button("NewGameButton", menu.transform, "ui_new_game", newGamePanel, nameof(TerraScape.UI.Panel.SetContentActive), true);
            // The challenges open as a tab of the menu, so the panel shows its map on opening (ChallengePathPanel.ActivateContent).
            TabButton challengesTab = Add<TabButton>(Button("ChallengesButton", menu.transform, "ui_challenges").gameObject, ("tabPanel", challengePathPanel));
            Button("MultiplayerButton", menu.transform, "ui_multiplayer", multiplayerPanel, nameof(TerraScape.UI.Panel.SetContentActive), true);
            Button("HostButton", Content(multiplayerPanel), "ui_multiplayer_host", hostPanel, nameof(TerraScape.UI.Panel.SetContentActive), true);
            Button("JoinButton", Content(multiplayerPanel), "ui_multiplayer_join", joinPanel, nameof(TerraScape.UI.Panel.SetContentActive), true);
            // The settings open as a tab of the menu, so the panel takes its snapshot on opening (SettingsPanel.ActivateContent).
            Placeholders.leftEmpty.Add(typeof(TabButton).GetField("additionalPanel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));
            TabButton settingsTab = Add<TabButton>(Button("SettingsButton", menu.transform, "ui_settings").gameObject, ("tabPanel", settingsPanel));
            // Only the challenges and settings buttons belong to this tab bar; new game and
            // multiplayer open through SetContentActive instead.
            Add<TabBar>(menu, ("tabButtons", new System.Collections.Generic.List<TabButton> { challengesTab, settingsTab }), ("autoActivateFirst", false), ("togglePanels", true));
            Button("QuitButton", menu.transform, "ui_quit", mainMenu, nameof(MainMenu.SelectQuit));

            // The disclaimer checks its expiry date (the code's own).
            DisclaimerPanel disclaimer = Panel<DisclaimerPanel>("DisclaimerPanel", canvas, true);
            Set(disclaimer, "checkExpirationDate", true);
            Transform disclaimerContent = Content(disclaimer);
            Label("Text", disclaimerContent, "ui_disclaimer_text");
            // Accept and Quit both act on the disclaimer itself, through AcceptDisclaimer and
            // DeclineDisclaimer.
            Set(disclaimer, "acceptButton", Button("AcceptButton", disclaimerContent, "ui_accept", disclaimer, nameof(DisclaimerPanel.AcceptDisclaimer)));
            Set(disclaimer, "quitButton", Button("QuitButton", disclaimerContent, "ui_quit", disclaimer, nameof(DisclaimerPanel.DeclineDisclaimer)));

            // The version label sits directly on the canvas, not under the VersionPanel object,
            // and is handed to the panel as versionNumber.
            Add<VersionPanel>(Ui("VersionPanel", canvas), ("showVersionNumber", true), ("versionNumber", Label("Version", canvas, "")));

            // The menu starts once the game manager has initialized and the scene's scripts have started, as the scene's start does.
            GameManager.onInitializationComplete += _ => mainMenu.Invoke(nameof(MainMenu.Initialize), 0f);
            // This runs last, after every object and reference above exists and after the
            // initialization handler is subscribed.
            Activate();
        }

        /// <summary>
        /// Builds three transforms under the parent; the loop index i runs 0 to 2 and i + 1 becomes
        /// the name, so stars[0] is Star1 and stars[2] is Star3. Both the new-game details and
        /// every preset template use it.
        /// </summary>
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
            // The row template stays inactive, so it never shows itself; only its transform is
            // handed over as rowDummy.
            row.SetActive(false);
            GameObject preset = Prefab("MapPreset", true);
            Add<Image>(preset);
            Add<Toggle>(preset);
            // The preset's labels, stars and background image all belong to the template itself,
            // so when the template is instantiated each clone refers to its own copies, not to the
            // template's.
            Add<MapPreset>(preset, ("nameLoca", Label("Name", preset.transform, "")), ("highscoreLoca", Label("Highscore", preset.transform, "")),
                ("mapRankingTransforms", Stars(preset.transform)), ("backgroundImage", preset.GetComponent<Image>()));
            // FillAll runs only after every component is on the template.
            Placeholders.FillAll(preset);
            Set(presetPanel, "presetPrefab", preset.GetComponent<MapPreset>());
            // One ToggleGroup is put on the content and handed to the panel as toggleGroup.
            Set(presetPanel, "toggleGroup", Add<ToggleGroup>(content.gameObject));
            Set(presetPanel, "rowDummy", row.transform);
            return presetPanel;
        }

        static ChallengesMap ChallengesMap(Transform parent)
        {
            GameObject mapObject = Go("ChallengesMap", parent);
            // The pointer that drags the map (ChallengesMap looks it up).
            Add<SimplePlayerInput>(mapObject);
            GameObject challenge = Prefab("Challenge");
            Add<Toggle>(challenge);
            // A medal a ranking, by its number (0: none), and the lock a locked challenge shows.
            GameObject[] medals = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select((MapRanking[])System.Enum.GetValues(typeof(MapRanking)),
                ranking => Label("Medal" + (int)ranking, challenge.transform, TerraScape.Utilities.Helper.ToLocaId(ranking)).gameObject));
            // rankingMedals follows the order of Enum.GetValues, which sorts by underlying value,
            // so medals[i] matches the ranking numbered i only while the values run 0, 1, 2
            // without gaps; with those values the labels are Medal0, Medal1 and Medal2.
            Add<Challenge3D>(challenge, ("toggle", challenge.GetComponent<Toggle>()), ("rankingMedals", medals),
                ("lockedContainer", Label("Locked", challenge.transform, "ui_challenge_locked").gameObject));
            Placeholders.FillAll(challenge);
            GameObject line = Prefab("Line");
            GameObject content = Go("Content", mapObject.transform);
            // The toggle group sits on the content object that is handed over as content. The
            // touch clip has 441 samples of one channel at 44100 Hz, which is 0.01 s, and it is
            // created in memory and not streamed.
            return Add<ChallengesMap>(mapObject, ("content", content), ("challengesToggleGroup", Add<ToggleGroup>(content)),
                ("challengePrefab", challenge.GetComponent<Challenge3D>()), ("linePrefab", Add<LineRenderer>(line)), ("center", Go("Center", mapObject.transform).transform),
                // The sound a press on the map plays (a blank clip).
                ("mapTouchClips", new System.Collections.Generic.List<AudioClip> { AudioClip.Create("MapTouch", 441, 1, 44100, false) }));
        }

        /// <summary>The settings panel with its controls, each with its name label; the dropdowns that show localized option
        /// names use LocalizedDropdown, the dropdowns and fps fields show their value in a text, the volume sliders preview
        /// through OnVolumeChanged.</summary>
        public static SettingsPanel Settings(Transform parent)
        {
            SettingsPanel settings = Panel<SettingsPanel>("SettingsPanel", parent);
            Transform content = Content(settings);
            Label("Heading", content, "ui_settings");
            // Every control is a child of the content with its own Name label, in the order built
            // here: dropdowns, toggles, the reset button, sliders, fps inputs, apply and cancel.
            GameObject Control(string field, string locaId)
            {
                GameObject go = Ui(field, content);
                Label("Name", go.transform, locaId);
                return go;
            }
            foreach (var (dropdown, loca) in new[] { ("languagesDropdown", "ui_settings_language"), ("resolutionsDropdown", "ui_settings_resolution"),
                ("qualityDropdown", "ui_settings_quality"), ("windowDropdown", "ui_settings_window_mode") })
            {
                GameObject go = Control(dropdown, loca);
                // Resolutions use the plain TMP_Dropdown and the other three use
                // LocalizedDropdown; both are assigned to a TMP_Dropdown variable, so
                // LocalizedDropdown derives from it.
                TMP_Dropdown component = dropdown == "resolutionsDropdown" ? Add<TMP_Dropdown>(go) : Add<LocalizedDropdown>(go);
                // m_CaptionText is TMP_Dropdown's serialized caption field, and here it gets a
                // Label child.
                Set(component, "m_CaptionText", Add<TextMeshProUGUI>(Ui("Label", go.transform)));
                // The loop string is also the SettingsPanel field name, so each entry must match a
                // field there exactly.
                Set(settings, dropdown, component);
            }
            foreach (var (toggle, loca) in new[] { ("edgeScrollingToggle", "ui_settings_edge_scrolling"), ("lockCursorToggle", "ui_settings_lock_cursor"),
                ("enableAutosaveToggle", "ui_settings_autosave"), ("showTutorialsToggle", "ui_settings_tutorials"), ("targetFpsToggle", "ui_settings_target_fps"),
                ("backgroundFpsToggle", "ui_settings_background_fps"), ("vSyncToggle", "ui_settings_vsync") })
                Set(settings, toggle, Add<Toggle>(Control(toggle, loca)));
            Button("ResetTutorialButton", content, "ui_settings_reset_tutorials", settings, nameof(SettingsPanel.ResetTutorial));
            foreach (var (slider, loca, min) in new[] { ("edgeScrollingSlider", "ui_settings_edge_scrolling_speed", 0.1f), ("mapGrabSlider", "ui_settings_map_grab", 0.1f),
                ("masterVolumeSlider", "ui_settings_master_volume", 0.0001f), ("musicVolumeSlider", "ui_settings_music_volume", 0.0001f),
                ("sfxVolumeSlider", "ui_settings_sfx_volume", 0.0001f), ("uiVolumeSlider", "ui_settings_ui_volume", 0.0001f) })
            {
                // The minimum is 0.1 for the edge-scrolling and map-grab sliders and 0.0001 for
                // the four volume sliders; all of them have a maximum of 1.
                Slider component = Add<Slider>(Control(slider, loca), ("m_MinValue", min), ("m_MaxValue", 1f));
                // EndsWith picks only the four volume sliders. For masterVolumeSlider, Replace
                // gives masterVolume as the argument OnVolumeChanged receives, and likewise
                // musicVolume, sfxVolume and uiVolume.
                if (slider.EndsWith("VolumeSlider"))
                    StandIn.AddPersistentListener(component.onValueChanged, settings, nameof(SettingsPanel.OnVolumeChanged), slider.Replace("Slider", ""));
                Set(settings, slider, component);
            }
            foreach (string input in new[] { "targetFpsInput", "backgroundFpsInput" })
            {
                GameObject go = Ui(input, content);
                // IntegerNumber lets the user type only digits and a leading minus, but an empty
                // field or a lone minus can still reach the panel.
                Set(settings, input, Add<TMP_InputField>(go, ("m_TextComponent", Add<TextMeshProUGUI>(Ui("Text", go.transform))),
                    ("m_ContentType", TMP_InputField.ContentType.IntegerNumber)));
            }
            Set(settings, "graphicQualitySettings", graphicQualities);
            Set(settings, "audioMixer", audioMixer);
            Button("ApplyButton", content, "ui_apply", settings, nameof(SettingsPanel.ApplyAndClose));
            Button("CancelButton", content, "ui_cancel", settings, nameof(SettingsPanel.CancelAndClose));
            return settings;
        }
    }
}
