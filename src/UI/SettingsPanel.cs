/*
 * Runs the settings tab. It fills the language, resolution, quality and window-mode dropdowns and
 * the gameplay, frame-rate and volume controls from CurrentSettings, then lets the player apply or
 * discard edits. Each control has a prev* snapshot, taken when the panel opens (SaveValues) or
 * when Apply runs. Cancel pushes those snapshots back into the controls, and closing the panel
 * always runs Cancel through ActivateContent(false). OnVolumeChanged sends a slider's volume to
 * CurrentSettings at once, so Cancel also re-sends the snapshot volumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using TMPro;
using UnityEngine.UI;
using TerraScape.Settings;
using TerraScape.Utilities;
using TerraScape.Loca;
using TerraScape.HintSystem;

namespace TerraScape.UI
{
    public class SettingsPanel : TabPanel
    {
        [Header("Gameplay")]
        [SerializeField] private LocalizedDropdown languagesDropdown;
        [SerializeField] private Toggle edgeScrollingToggle;
        [SerializeField] private Slider edgeScrollingSlider;
        [SerializeField] private Slider mapGrabSlider;
        /// <summary>
        /// Snapshots of the controls, restored by Cancel. The float ones use -1 to mean "no
        /// snapshot": Cancel skips any still at -1 and sets them all back to -1 when it ends.
        /// </summary>
        private bool prevEdgeScrollingToggled = true;
        private float prevEdgeScrollingValue = -1;
        private float prevMapGrabValue = -1;
        [SerializeField] private Toggle lockCursorToggle;
        [SerializeField] private Toggle enableAutosaveToggle;
        [SerializeField] private Toggle showTutorialsToggle;
        private bool prevCursorLocked = true;
        private bool prevAutosaveEnabled = true;
        [Header("Graphics")]
        [SerializeField] public Volume globalVolume;
        [SerializeField] private GraphicQualities graphicQualitySettings;
        [SerializeField] private TMP_Dropdown resolutionsDropdown;
        [SerializeField] private LocalizedDropdown qualityDropdown;
        [SerializeField] private LocalizedDropdown windowDropdown;
        [SerializeField] private Toggle targetFpsToggle;
        [SerializeField] private TMP_InputField targetFpsInput;
        [SerializeField] private Toggle backgroundFpsToggle;
        [SerializeField] private TMP_InputField backgroundFpsInput;
        [SerializeField] private Toggle vSyncToggle;
        /// <summary>
        /// Frame-rate snapshots, kept as ints and written back into the input fields as text by
        /// Cancel.
        /// </summary>
        private int prevTargetFps = -1;
        private int prevBackgroundFps = -1;

        [Header("Audio")]
        [SerializeField] public AudioMixer audioMixer;
        [SerializeField] private Slider masterVolumeSlider;
        [SerializeField] private Slider musicVolumeSlider;
        [SerializeField] private Slider sfxVolumeSlider;
        [SerializeField] private Slider uiVolumeSlider;
        private float prevMasterVolume = -1;
        private float prevMusicVolume = -1;
        private float prevSfxVolume = -1;
        private float prevUiVolume = -1;

        /// <summary>
        /// Enum values in declaration order; in Apply, the language dropdown's option index doubles
        /// as the index into this array.
        /// </summary>
        private Array languages;
        /// <summary>
        /// Holds the resolutions in the same order as the resolution dropdown options, so the
        /// dropdown value indexes straight into it.
        /// </summary>
        private Resolution[] resolutions;
        /// <summary>
        /// Window modes in dropdown order, indexed the same way by Apply.
        /// </summary>
        private List<FullScreenMode> windowModes;
        private bool prevTargetFpsToggled;
        private bool prevBackgroundFpsToggled;
        private bool prevVSyncToggled;
        /// <summary>
        /// Tutorial hint state at the last snapshot; ApplyHints compares the toggle against it.
        /// </summary>
        private bool prevShowTutorials;
        /// <summary>
        /// Set by ResetTutorial so that ApplyHints resets hints even if tutorials were already on;
        /// cleared by SaveValues and Cancel.
        /// </summary>
        private bool hasResetTutorial = false;

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// The base call runs first; then opening snapshots the current controls and closing
        /// reverts anything not applied. As a result, every path that hides the panel (Hide,
        /// ApplyAndClose, CancelAndClose) ends in Cancel.
        /// </summary>
        public override void ActivateContent(bool activate = true, Action callback = null, bool tryUseHook = true)
        {
            base.ActivateContent(activate, callback, tryUseHook);

            if (activate)
            {
                SaveValues();
            }
            else
            {
                Cancel();
            }
        }

        /// <summary>
        /// Restores the stored graphic quality first, so that InitDropdowns, which marks the
        /// quality matching QualitySettings.GetQualityLevel(), selects the stored one. The quality
        /// is applied once more after all controls are filled.
        /// </summary>
        public void Intitialize()
        {
            RestoreQualitySettings();
            
            InitDropdowns();
            InitPlayerPrefValues();

            RestoreQualitySettings();
        }

        private void InitDropdowns()
        {
            // Languages
            languages = Enum.GetValues(typeof(LocaLanguage));
            // Lists every LocaLanguage by its loca id and records the position of the current
            // language; if none matches, -1 is passed to Init.
            List<string> languagesNames = new List<string>();

            int selectedLanguageIndex = -1;

            int i = 0;
            foreach (LocaLanguage language in languages)
            {
                if (language == CurrentSettings.currentLanguage)
                {
                    selectedLanguageIndex = i;
                }
                languagesNames.Add(language.ToLocaId());
                i++;
            }
            languagesDropdown.Init(languagesNames, selectedLanguageIndex);

            // Resolutions
            Resolution[] tempResolutions = Screen.resolutions;

            var tempResolutionList = new List<Resolution>();

            for (int r = 0; r < tempResolutions.Length; r++)
            {
                // Only show sensible resolutions
                if (tempResolutions[r].width < GraphicSettings.minResolutionWith || tempResolutions[r].height < GraphicSettings.minResolutionHeight)
                {
                    continue;
                }

                // Each kept entry copies only width and height and takes the current screen
                // refresh rate. Modes that differ only in refresh rate therefore become equal, and
                // the Contains check keeps one. Example: 1920x1080 at 60 Hz and 1920x1080 at 144
                // Hz both become 1920x1080 at the current rate and appear once.
                Resolution resolution = new Resolution();
                resolution.width = tempResolutions[r].width;
                resolution.height = tempResolutions[r].height;
                resolution.refreshRate = Screen.currentResolution.refreshRate;

                if (!tempResolutionList.Contains(resolution))
                {
                    tempResolutionList.Add(resolution);
                }
            }

            resolutions = tempResolutionList.ToArray();

            // Fall back to all resolutions if none are large enough
            if (resolutions == null || resolutions.Length == 0)
            {
                // The fallback uses Screen.resolutions unchanged, so entries keep their own
                // refresh rates and the same width x height label can appear more than once.
                resolutions = tempResolutions;
            }

            resolutionsDropdown.ClearOptions();

            int selectedResolutionIndex = -1;

            // Selects the entry equal to the current screen mode in refresh rate, width and
            // height; if several match, the last one wins. With no match, the dropdown value is
            // left as it was.
            for (int r = 0; r < resolutions.Length; r++)
            {
                if (resolutions[r].refreshRate == Screen.currentResolution.refreshRate &&
                    resolutions[r].width == Screen.currentResolution.width &&
                    resolutions[r].height == Screen.currentResolution.height)
                {
                    selectedResolutionIndex = r;
                }
                resolutionsDropdown.options.Add(new TMP_Dropdown.OptionData(string.Format("{0} x {1}", resolutions[r].width, resolutions[r].height)));
            }

            if (selectedResolutionIndex > -1 && selectedResolutionIndex < resolutions.Length)
            {
                resolutionsDropdown.value = selectedResolutionIndex;
            }
            // Updates the caption to match the rebuilt option list and value.
            resolutionsDropdown.RefreshShownValue();

            // Qualities
            var qualityNames = new List<string>();
            int selectedQualityIndex = -1;

            // Quality options follow the order of graphicQualitySettings.qualities, and the one
            // whose qualityLevel equals the engine's active level is marked; Apply indexes that
            // same list by the dropdown value.
            for (int q = 0; q < graphicQualitySettings.qualities.Count; q++)
            {
                var quality = graphicQualitySettings.qualities[q];
                if (quality.qualityLevel == QualitySettings.GetQualityLevel())
                {
                    selectedQualityIndex = q;
                }
                qualityNames.Add(quality.qualityLoca);
            }

            qualityDropdown.Init(qualityNames, selectedQualityIndex);

            // WindowModes
            var windowModeNames = new List<string>();

            // Three fixed modes are offered. A current mode outside them, for example
            // MaximizedWindow, is appended so the current mode always has an entry and gets
            // selected, here at index 3.
            windowModes = new List<FullScreenMode>();
            windowModes.Add(FullScreenMode.FullScreenWindow);
            windowModes.Add(FullScreenMode.ExclusiveFullScreen);
            windowModes.Add(FullScreenMode.Windowed);
            if (!windowModes.Contains(Screen.fullScreenMode))
            {
                windowModes.Add(Screen.fullScreenMode);
            }

            int selectedFullscreenMode = -1;

            for (int w = 0; w < windowModes.Count; w++)
            {
                if(windowModes[w] == Screen.fullScreenMode)
                {
                    selectedFullscreenMode = w;
                } 

                windowModeNames.Add(windowModes[w].ToLocaId());
            }

            windowDropdown.Init(windowModeNames, selectedFullscreenMode);
        }

        /// <summary>
        /// Loads stored values into both the controls and the snapshots through chained assignment,
        /// so a Cancel right after loading restores the same values. The tutorial toggle is not
        /// loaded here but in SaveValues.
        /// </summary>
        private void InitPlayerPrefValues()
        {

            // Gameplay

            prevEdgeScrollingToggled = edgeScrollingToggle.isOn = CurrentSettings.ReadCurrentEdgeScrollingToggledAsBoolean();
            prevEdgeScrollingValue = edgeScrollingSlider.value = CurrentSettings.ReadCurrentEdgeScrollingValue();
            prevCursorLocked = lockCursorToggle.isOn = CurrentSettings.ReadCurrentCursorLockedAsBoolean();
            prevMapGrabValue = mapGrabSlider.value = CurrentSettings.ReadCurrentMapGrabValue();

            prevAutosaveEnabled = enableAutosaveToggle.isOn = CurrentSettings.ReadCurrentAutosaveEnabledAsBoolean();

            prevTargetFpsToggled = targetFpsToggle.isOn = CurrentSettings.ReadCurrentTargetFpsToggledAsBoolean();
            // Frame-rate limits are stored as ints and shown as text in the input fields;
            // SaveValues and Apply parse them back.
            prevTargetFps = CurrentSettings.ReadCurrentTargetFpsValue();
            targetFpsInput.text = prevTargetFps.ToString();

            prevBackgroundFpsToggled = backgroundFpsToggle.isOn = CurrentSettings.ReadCurrentBackgroundFpsToggledAsBoolean();
            prevBackgroundFps = CurrentSettings.ReadCurrentBackgroundFpsValue();
            backgroundFpsInput.text = prevBackgroundFps.ToString();

            prevVSyncToggled = vSyncToggle.isOn = CurrentSettings.ReadVSyncToggledAsBoolean();

            // Volumes

            prevMasterVolume = CurrentSettings.ReadCurrentVolume(CurrentSettings.playerPrefString_masterVolume);
            // Volumes are read per key string. The same keys pick the slider in OnVolumeChanged
            // and are passed on to CurrentSettings.SetVolume.
            masterVolumeSlider.value = prevMasterVolume;

            prevMusicVolume = CurrentSettings.ReadCurrentVolume(CurrentSettings.playerPrefString_musicVolume);
            musicVolumeSlider.value = prevMusicVolume;

            prevSfxVolume = CurrentSettings.ReadCurrentVolume(CurrentSettings.playerPrefString_sfxVolume);
            sfxVolumeSlider.value = prevSfxVolume;

            prevUiVolume = CurrentSettings.ReadCurrentVolume(CurrentSettings.playerPrefString_uiVolume);
            uiVolumeSlider.value = prevUiVolume;
        }

        private void ChangeLanguage(LocaLanguage language)
        {
            // Skips SetLanguage when the chosen language is already active.
            if (!CurrentSettings.currentLanguage.Equals(language))
            {
                CurrentSettings.SetLanguage(language);
            }
        }

        private void ChangeResolution(Resolution resolution)
        {
            // Skips the change when the chosen entry equals the current screen resolution, which
            // Resolution.Equals decides by comparing the struct's fields.
            if (!Screen.currentResolution.Equals(resolution))
            {
                GraphicSettings.ChangeResolutionStatic(resolution);
            }
        }

        /// <summary>
        /// Applies the quality stored in CurrentSettings.
        /// </summary>
        public void RestoreQualitySettings()
        {
            GraphicSettings.SetCurrentQualityStatic(CurrentSettings.ReadCurrentGraphicQuality());
        }

        public void SetQuality(GraphicQuality quality)
        {
            GraphicSettings.SetCurrentQualityStatic(quality);
        }

        public void SetWindowMode(FullScreenMode fullScreenMode)
        {
            GraphicSettings.SetCurrentWindowModeStatic(fullScreenMode);
        }

        /// <summary>
        /// Reads the slider that belongs to the given key and sends its value on straight away; an
        /// unrecognised key sends 1. Apply does not write volumes, so this call is what changes
        /// them.
        /// </summary>
        public void OnVolumeChanged(string name)
        {
            float value = 1;

            if (name == CurrentSettings.playerPrefString_masterVolume)
            {
                value = masterVolumeSlider.value;
            }
            else if (name == CurrentSettings.playerPrefString_musicVolume)
            {
                value = musicVolumeSlider.value;
            }
            else if (name == CurrentSettings.playerPrefString_sfxVolume)
            {
                value = sfxVolumeSlider.value;
            }
            else if (name == CurrentSettings.playerPrefString_uiVolume)
            {
                value = uiVolumeSlider.value;
            }

            SetVolume(name, value);
        }

        private void SetVolume(string name, float value)
        {
            CurrentSettings.SetVolume(audioMixer, name, value);
        }

        /// <summary>
        /// Takes the snapshot that Cancel restores to. The tutorial toggle is loaded here from
        /// GlobalHintManager rather than from CurrentSettings, and any pending tutorial reset is
        /// dropped.
        /// </summary>
        public void SaveValues()
        {
            // Gameplay

            prevEdgeScrollingValue = edgeScrollingSlider.value;
            prevMapGrabValue = mapGrabSlider.value;
            prevEdgeScrollingToggled = edgeScrollingToggle.isOn;
            prevCursorLocked = lockCursorToggle.isOn;
            prevAutosaveEnabled = enableAutosaveToggle.isOn;

            prevShowTutorials = GlobalHintManager.GetHintTypeState(HintType.Tutorial);
            showTutorialsToggle.isOn = prevShowTutorials;
            hasResetTutorial = false;

            prevTargetFpsToggled = targetFpsToggle.isOn;
            // int.Parse throws FormatException if the field text is not a whole number, for
            // example when it is empty.
            prevTargetFps = int.Parse(targetFpsInput.text);

            prevBackgroundFpsToggled = backgroundFpsToggle.isOn;
            prevBackgroundFps = int.Parse(backgroundFpsInput.text);

            prevVSyncToggled = vSyncToggle.isOn;

            // Sound

            prevMasterVolume = masterVolumeSlider.value;

            prevMusicVolume = musicVolumeSlider.value;

            prevSfxVolume = sfxVolumeSlider.value;

            prevUiVolume = uiVolumeSlider.value;
        }

        public void ApplyAndClose()
        {
            // Apply moves the snapshots to the current values first, so the Cancel that Hide
            // triggers restores what was just applied.
            Apply();
            Hide();
        }

        public void Apply()
        {
            // Each dropdown is applied only when its list exists, is non-empty and the selected
            // index lies within it; otherwise that setting is skipped.
            if (languages != null && languages.Length > 0 && languagesDropdown.value < languages.Length)
            {
                ChangeLanguage((LocaLanguage)languages.GetValue(languagesDropdown.value));
            }

            if (resolutions != null && resolutions.Length != 0 && resolutionsDropdown.value < resolutions.Length)
            {
                ChangeResolution(resolutions[resolutionsDropdown.value]);
            }

            if (graphicQualitySettings != null && graphicQualitySettings.qualities.Count > 0 && qualityDropdown.value < graphicQualitySettings.qualities.Count)
            {
                SetQuality(graphicQualitySettings.qualities[qualityDropdown.value]);
            }

            if (windowModes != null && windowModes.Count > 0 && windowDropdown.value < windowModes.Count)
            {
                SetWindowMode(windowModes[windowDropdown.value]);
            }

            // Gameplay

            prevEdgeScrollingToggled = edgeScrollingToggle.isOn;
            CurrentSettings.SetEdgeScrollingToggled(prevEdgeScrollingToggled);

            prevEdgeScrollingValue = edgeScrollingSlider.value;
            CurrentSettings.SetEdgeScrollingValue(prevEdgeScrollingValue);

            prevMapGrabValue = mapGrabSlider.value;
            CurrentSettings.SetMapGrabValue(prevMapGrabValue);

            prevCursorLocked = lockCursorToggle.isOn;
            CurrentSettings.SetCursorLocked(prevCursorLocked);

            prevAutosaveEnabled = enableAutosaveToggle.isOn;
            CurrentSettings.SetAutosaveEnabled(prevAutosaveEnabled);

            ApplyHints();

            prevTargetFpsToggled = targetFpsToggle.isOn;
            CurrentSettings.SetTargetFpsToggled(prevTargetFpsToggled);

            // If the text doesn't parse, the last snapshot value is stored instead. Example: text
            // "abc" with a snapshot of 60 stores 60, and Cancel later writes "60" back into the
            // field.
            if (int.TryParse(targetFpsInput.text, out int parsedTargetFps))
            {
                prevTargetFps = parsedTargetFps;
            }
            CurrentSettings.SetTargetFpsValue(prevTargetFps);

            prevBackgroundFpsToggled = backgroundFpsToggle.isOn;
            CurrentSettings.SetBackgroundFpsToggled(prevBackgroundFpsToggled);

            if (int.TryParse(backgroundFpsInput.text, out int parsedBackgroundFps))
            {
                prevBackgroundFps = parsedBackgroundFps;
            }
            CurrentSettings.SetBackgroundFpsValue(prevBackgroundFps);

            prevVSyncToggled = vSyncToggle.isOn;
            CurrentSettings.SetVSyncToggled(prevVSyncToggled);

            // Volumes

            prevMasterVolume = masterVolumeSlider.value;

            // These volume snapshots only record the slider values, which OnVolumeChanged already
            // sent on, so that Cancel keeps them.
            prevMusicVolume = musicVolumeSlider.value;

            prevSfxVolume = sfxVolumeSlider.value;

            prevUiVolume = uiVolumeSlider.value;
        }

        /// <summary>
        /// Flipping the toggle either way clears current hints and stores the new tutorial state.
        /// Hints are reset when tutorials go from off to on, or when ResetTutorial was used.
        /// Example: prev false with the toggle on gives Clear, SetHintTypeState(true), then
        /// ResetHints.
        /// </summary>
        private void ApplyHints()
        {
            if(prevShowTutorials != showTutorialsToggle.isOn)
            {
                GlobalHintManager.Clear();
                GlobalHintManager.SetHintTypeState(HintType.Tutorial, showTutorialsToggle.isOn);
            }

            if ((!prevShowTutorials && showTutorialsToggle.isOn) || hasResetTutorial)
            {
                GlobalHintManager.ResetHints();
            }

            // Moves the baseline, so a later Apply or Cancel compares against the applied state.
            prevShowTutorials = showTutorialsToggle.isOn;
        }

        /// <summary>
        /// Puts every control back to its snapshot. Edge scrolling, map grab and the four volumes
        /// are also written back through CurrentSettings, not just to the sliders.
        /// </summary>
        public void Cancel()
        {
            // Gameplay

            edgeScrollingToggle.isOn = prevEdgeScrollingToggled;
            lockCursorToggle.isOn = prevCursorLocked;
            enableAutosaveToggle.isOn = prevAutosaveEnabled;

            hasResetTutorial = false;

            targetFpsToggle.isOn = prevTargetFpsToggled;
            targetFpsInput.text = prevTargetFps.ToString();

            backgroundFpsToggle.isOn = prevBackgroundFpsToggled;
            backgroundFpsInput.text = prevBackgroundFps.ToString();

            showTutorialsToggle.isOn = prevShowTutorials;

            vSyncToggle.isOn = prevVSyncToggled;

            // -1 means there is no snapshot (already cancelled, or never taken), so the setting is
            // left alone.
            if (prevEdgeScrollingValue != -1)
            {
                CurrentSettings.SetEdgeScrollingValue(prevEdgeScrollingValue);
                edgeScrollingSlider.value = prevEdgeScrollingValue;
            }

            if (prevMapGrabValue != -1)
            {
                CurrentSettings.SetMapGrabValue(prevMapGrabValue);
                mapGrabSlider.value = prevMapGrabValue;
            }

            // Volumes
            if (prevMasterVolume != -1)
            {
                SetVolume(CurrentSettings.playerPrefString_masterVolume, prevMasterVolume);
                masterVolumeSlider.value = prevMasterVolume;
            }

            if (prevMusicVolume != -1)
            {
                SetVolume(CurrentSettings.playerPrefString_musicVolume, prevMusicVolume);
                musicVolumeSlider.value = prevMusicVolume;
            }

            if (prevSfxVolume != -1)
            {
                SetVolume(CurrentSettings.playerPrefString_sfxVolume, prevSfxVolume);
                sfxVolumeSlider.value = prevSfxVolume;
            }

            if (prevUiVolume != -1)
            {
                SetVolume(CurrentSettings.playerPrefString_uiVolume, prevUiVolume);
                uiVolumeSlider.value = prevUiVolume;
            }

            // Clearing the float snapshots makes a second Cancel skip them. CancelAndClose runs
            // Cancel and then Hide runs it again, so only the toggles and inputs are reset twice.
            prevEdgeScrollingValue = prevMapGrabValue = prevMasterVolume = prevMusicVolume = prevSfxVolume = prevUiVolume = -1;
        }

        public void CancelAndClose()
        {
            Cancel();
            Hide();
        }

        public void Hide()
        {
            ActivateContent(false);
        }

        /// <summary>
        /// Forces the tutorial toggle on and flags a reset that takes effect on the next Apply;
        /// Cancel discards both.
        /// </summary>
        public void ResetTutorial()
        {
            showTutorialsToggle.isOn = true;
            hasResetTutorial = true;
        }
    }
}
