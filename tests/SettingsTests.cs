using System.Linq;
using System.Reflection;
using Host;
using TerraScape.HintSystem;
using TerraScape.Loca;
using TerraScape.Settings;
using TerraScape.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SettingsTests : EngineTest, System.IDisposable
    {
        const string Panel = "Canvas/SettingsPanel/Content/";

        /// <summary>The language cache as a fresh process holds it, for the tests after these.</summary>
        static void ForgetLanguage() => typeof(CurrentSettings).GetProperty(nameof(CurrentSettings.currentLanguage)).SetValue(null, LocaLanguage.english);

        public new void Dispose()
        {
            ForgetLanguage();
            base.Dispose();
        }

        static T Control<T>(string field) => (T)Build.Get(Object.FindObjectOfType<SettingsPanel>(), field);

        static float Mixer(string name)
        {
            Scenes.audioMixer.GetFloat(name, out float value);
            return value;
        }

        /// <summary>The player quits and starts the program again, then opens the settings.</summary>
        static void Restart()
        {
            Play("quit");
            ForgetLanguage();
            StandIn.Start();
            Program.Start();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/SettingsButton");
        }

        [Fact]
        public void SettingsAppliedInTheMenuAreKeptAfterARestartAndCancelRestoresThem()
        {
            Program.Start();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/SettingsButton",
                $"select {Panel}languagesDropdown 1", $"select {Panel}qualityDropdown 2", $"select {Panel}windowDropdown 2", $"slide {Panel}masterVolumeSlider 0.5", $"slide {Panel}musicVolumeSlider 0.25",
                $"click {Panel}enableAutosaveToggle", $"click {Panel}targetFpsToggle", $"type {Panel}targetFpsInput 30", $"click {Panel}ApplyButton");
            // The volumes are previewed on the mixer in decibels; the frame rate is capped at once.
            Assert.Equal(-6.02f, Mixer("masterVolume"), 2);
            Assert.Equal(-12.04f, Mixer("musicVolume"), 2);
            Assert.Equal(30, Application.targetFrameRate);
            Assert.Equal(2, QualitySettings.GetQualityLevel());
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);

            Restart();
            string screen = Play("screen");
            Assert.Contains("Canvas/MainMenu/NewGameButton/Label: Neues Spiel", screen);
            Assert.Contains(Panel + "languagesDropdown/Label: Deutsch", screen);
            Assert.Contains(Panel + "targetFpsInput/Text: 30", screen);
            Assert.Equal(0.5f, Control<Slider>("masterVolumeSlider").value);
            Assert.Equal(0.25f, Control<Slider>("musicVolumeSlider").value);
            Assert.True(Control<Toggle>("enableAutosaveToggle").isOn);
            Assert.Equal(-6.02f, Mixer("masterVolume"), 2);
            Assert.Equal(30, Application.targetFrameRate);
            Assert.Contains(Panel + "qualityDropdown/Label: Mittel", screen);
            Assert.Equal(2, QualitySettings.GetQualityLevel());
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);

            // Cancel puts back what was there when the panel opened, on the controls and on the mixer.
            Play($"slide {Panel}sfxVolumeSlider 0.1", $"click {Panel}enableAutosaveToggle", $"type {Panel}targetFpsInput 45");
            Assert.Equal(-20f, Mixer("sfxVolume"), 2);
            Play($"click {Panel}CancelButton", "click Canvas/MainMenu/SettingsButton");
            Assert.Equal(0f, Mixer("sfxVolume"), 2);
            Assert.Equal(1f, Control<Slider>("sfxVolumeSlider").value);
            Assert.True(Control<Toggle>("enableAutosaveToggle").isOn);
            Assert.Equal("30", Control<TMP_InputField>("targetFpsInput").text);
            Assert.Equal(30, CurrentSettings.ReadCurrentTargetFpsValue());
            Assert.Empty(StandIn.Errors);
        }

        [Fact]
        public void ChoosingAnotherLanguageTranslatesEveryShownTextAgain()
        {
            Program.Start();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/SettingsButton", $"select {Panel}languagesDropdown 1");
            // Nothing changes before the choice is applied.
            Assert.Contains("Canvas/MainMenu/SettingsButton/Label: Settings", Play("screen"));

            string screen = Play($"click {Panel}ApplyButton", "click Canvas/MainMenu/SettingsButton", "screen");
            Assert.Contains("Canvas/MainMenu/SettingsButton/Label: Einstellungen", screen);
            Assert.Contains(Panel + "Heading: Einstellungen", screen);
            Assert.Contains(Panel + "windowDropdown/Label: Vollbildfenster", screen);
            // The dropdowns' option lists are translated too, and keep their choice.
            Assert.Equal(new[] { "Englisch", "Deutsch", "Französisch" }, Control<LocalizedDropdown>("languagesDropdown").options.Take(3).Select(o => o.text));
            Assert.Equal(1, Control<LocalizedDropdown>("languagesDropdown").value);
            Assert.Empty(StandIn.Errors);
        }

        [Fact]
        public void TagsAreReplacedInTheCurrentLanguageAndMissingTextsFallBack()
        {
            Program.Start();
            TMPLocalization label = GameObject.Find("Canvas/MainMenu/NewGameButton/Label").GetComponent<TMPLocalization>();
            var text = label.GetComponent<TextMeshProUGUI>();

            // A key that is not in the table shows itself, and its tags are still replaced (as the card info's influence
            // lines are made); a tag value that is not a key stays as it is.
            label.SetLoca("[building] ([points])", new LocaTag { locaID = "ui_building_house", locaTagType = LocaTagType.Building },
                new LocaTag { locaID = "12", locaTagType = LocaTagType.Points });
            Assert.Equal("House (12)", text.text);

            // A nested key is replaced by its text, styled; every occurrence of a tag is replaced.
            var keep = new LocaTagStyle("ui_building_keep", LocaTagType.Nesting, Color.red, true);
            var level = new LocaTagStyle("3", LocaTagType.Level, Color.red, false) { locaStyles = new System.Collections.Generic.List<LocaStyleType> { LocaStyleType.Bold } };
            label.SetLoca("[ui_building_keep]: [level] / [level]", keep, level);
            Assert.Equal("<color=#FF0000FF>Keep</color>: <b>3</b> / <b>3</b>", text.text);

            // A language change translates the tagged text again; keys joined by spaces are translated one by one.
            CurrentSettings.SetLanguage(LocaLanguage.german);
            Assert.Equal("<color=#FF0000FF>Burg</color>: <b>3</b> / <b>3</b>", text.text);
            label.SetLoca("ui_new_game ui_hyphen_seperator ui_settings");
            Assert.Equal("Neues Spiel - Einstellungen", text.text);

            // A row without a column for the language falls back to English; an unknown key shows the key in any language.
            CurrentSettings.SetLanguage(LocaLanguage.french);
            Assert.Equal("Language", LocaDB.Get("ui_settings_language", CurrentSettings.currentLanguage));
            Assert.Equal("Sprache", LocaDB.Get("ui_settings_language", LocaLanguage.german));
            Assert.Equal("ui_no_such_text", LocaDB.Get("ui_no_such_text", LocaLanguage.german));
        }

        [Fact]
        public void AnFpsEntryThatIsNoNumberIsRefusedOrKeepsTheLastValue()
        {
            Program.Start();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/SettingsButton", $"type {Panel}targetFpsInput 4x5");
            // The field takes digits only.
            Assert.Equal("45", Control<TMP_InputField>("targetFpsInput").text);

            // An empty field cannot be parsed: Apply keeps the last frame rate, applies the rest and closes the panel.
            string screen = Play($"select {Panel}languagesDropdown 1", $"type {Panel}targetFpsInput ", $"click {Panel}ApplyButton", "screen");
            Assert.Empty(StandIn.Errors);
            Assert.DoesNotContain("[open] Canvas/SettingsPanel", screen);
            Assert.Equal(LocaLanguage.german, CurrentSettings.currentLanguage);
            Assert.Equal(GameSettings.defaultTargetFps, CurrentSettings.ReadCurrentTargetFpsValue());
            Play("click Canvas/MainMenu/SettingsButton");
            Assert.Equal(GameSettings.defaultTargetFps.ToString(), Control<TMP_InputField>("targetFpsInput").text);
        }

        [Fact]
        public void TheEscMenusSettingsAreFilledAutosaveShowsOrHidesTheSaveButtonsAndTutorialsSwitchTheHint()
        {
            // Tutorials switched off in the main menu: the game's hint does not show.
            Program.Start();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/SettingsButton", $"click {Panel}showTutorialsToggle", $"click {Panel}ApplyButton",
                "click Canvas/MainMenu/NewGameButton", TypeSeed, "click Canvas/NewGamePanel/Content/StartButton", "wait 5");
            Assert.DoesNotContain("TutorialPanel", Play("screen"));
            const string game = "Canvas/GameMenu/SettingsPanel/Content/";
            string screen = Play("key Cancel", "click Canvas/GameMenu/EscMenuPanel/Content/SettingsButton", "screen");
            Assert.Contains(game + "languagesDropdown/Label: English", screen);
            Assert.Contains(game + "targetFpsInput/Text: 60", screen);
            Assert.Contains("Canvas/GameMenu/EscMenuPanel/Content/SaveButton/Label: Save", screen);
            Assert.Equal(CursorLockMode.Confined, Cursor.lockState);

            // The pause menu hides its save buttons when autosave is on; the player input frees the cursor.
            screen = Play($"click {game}enableAutosaveToggle", $"click {game}lockCursorToggle", $"click {game}showTutorialsToggle", $"click {game}ApplyButton", "screen");
            Assert.DoesNotContain("SaveButton", screen);
            Assert.True(CurrentSettings.ReadCurrentAutosaveEnabledAsBoolean());
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            // Switched on again, the hint shows in the next game, with buildings on the hand; a scene whose hint asks for two
            // buildings counts the hand's house, field and woodcutter together.
            var build = (System.Action)System.Delegate.CreateDelegate(typeof(System.Action), typeof(Scenes).GetMethod("GameScene", BindingFlags.NonPublic | BindingFlags.Static));
            StandIn.RegisterScene("GameScene", () => { build(); Set(Object.FindObjectOfType<AnyBuildingOnHandHintCondition>(), "amount", 2); });
            screen = Play("click Canvas/GameMenu/EscMenuPanel/Content/RetryButton", "click Canvas/DialogPanel/Content/positiveButton", "wait 5", "screen");
            Assert.Contains("Canvas/GameMenu/TutorialPanel/Content/Text: A building scores its base points plus the points its neighbours give.", screen);
            Assert.Empty(StandIn.Errors);
        }
    }
}
