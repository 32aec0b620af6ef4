/*
 * Drives the in-game escape menu. It confirms save, retry, main-menu and quit actions through a
 * shared DialogPanel and calls GameManager only after a positive answer. Save-related buttons are
 * enabled or hidden by game mode and by the autosave setting. The panel subscribes to autosave
 * changes in Start and unsubscribes in OnDestroy, so button state follows the setting while the
 * menu exists. ActivateMenuPanel refreshes the buttons and map info on opening and closes any open
 * dialog on hiding.
 */
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Settings;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TerraScape.UI {
	public class EscMenuPanel : Panel {

		[SerializeField] private RectTransform escMenuContent;
		[SerializeField] private SettingsPanel settingsPanel;
		public SettingsPanel SettingsPanel => settingsPanel;
		[SerializeField] private TMPInputLocalization mapInfoText;
		[SerializeField] private DialogPanel dialogPanel;
		public bool isSettingsPanelActive { get { return settingsPanel.isActive; } }
		public bool isDialogActive { get { return dialogPanel.isActive; } }

		[SerializeField] private Button saveAndQuitButton;
		[SerializeField] private Button saveButton;
		[SerializeField] private Button retryButton;

		#region Locas
		[Header("Locas")]
		[SerializeField] private string saveHeadingLoca = "ui_save_game_heading";
		[SerializeField] private string saveTextLoca = "ui_save_game_text";
		[SerializeField] private string saveSuccessLoca = "ui_save_game_success";
		[SerializeField] private string saveFailLoca = "ui_save_game_fail";

		[SerializeField] private string quitHeadingLoca = "ui_quit_game_heading";
		[SerializeField] private string quitTextLoca = "ui_quit_game_text";
		[SerializeField] private string quitTextLongLoca = "ui_quit_game_text_long";
		[SerializeField] private string quitSaveTextLoca = "ui_quit_game_save_text";

		[SerializeField] private string retryHeadingLoca = "ui_retry_game_heading";
		[SerializeField] private string retryTextLoca = "ui_retry_game_text";

		[SerializeField] private string mainMenuHeadingLoca = "ui_back_to_mainmenu_heading";
		[SerializeField] private string mainMenuTextLoca = "ui_back_to_mainmenu_text";
		[SerializeField] private string mainMenuAutosaveTextLoca = "ui_back_to_mainmenu_autosave_text";

		[SerializeField] private string yesLoca = "ui_yes";
		[SerializeField] private string noLoca = "ui_no";
		[SerializeField] private string okLoca = "ui_ok";

		[SerializeField] private string mapInfoSeperatorLoca = "ui_hyphen_seperator";
		#endregion

		public override void Start() {
			// The handler is attached before base.Start runs; OnDestroy detaches it so no handler
			// is left on the static event.
			CurrentSettings.autosaveEnabledhangeEvent += UpdateSaveButton;
			base.Start();
		}

		protected override void OnDestroy() {
			CurrentSettings.autosaveEnabledhangeEvent -= UpdateSaveButton;
			base.OnDestroy();
		}

		public void UpdateSeedText() {
			// Free mode is read from gameMode, but multiplayer is read through GetCurrentGameMode.
			// The text joins map shape, size and seed with the separator loca id between them; any
			// other mode clears the text.
			if (GameData.loadedData.gameMode == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.Multiplayer) {
				mapInfoText.SetLoca($"{GameData.loadedData.mapData.mapShape} {mapInfoSeperatorLoca} {GameData.loadedData.mapData.mapSize} {mapInfoSeperatorLoca} {GameData.loadedData.mapData.seed}");
			} else {
				mapInfoText.SetLoca("");
			}
		}

		public void UpdateSaveButton() {
			bool autosaveEnabled = CurrentSettings.ReadCurrentAutosaveEnabledAsBoolean();

			// Save and save-and-quit are enabled only in Free mode, and retry is enabled in every
			// mode except Multiplayer.
			saveButton.interactable = GameData.loadedData.gameMode == GameMode.Free;
			retryButton.interactable = GameData.loadedData.gameMode != GameMode.Multiplayer;
			saveAndQuitButton.interactable = GameData.loadedData.gameMode == GameMode.Free;

			// With autosave on, both manual save buttons are hidden whatever their interactable
			// state.
			saveButton.gameObject.SetActive(!autosaveEnabled);
			saveAndQuitButton.gameObject.SetActive(!autosaveEnabled);
		}

		public void SelectContinue() {
			GameManager.Continue();
		}

		public void SelectSave() {
			dialogPanel.ShowDialog(DialogType.YesNo, saveHeadingLoca, saveTextLoca, (DialogOption option, string inputValue) => {
				if (option == DialogOption.Positive) {
					// After a confirmed save, a second Ok dialog reports the outcome through the
					// success or fail loca.
					GameManager.Save((bool success) => {
						dialogPanel.ShowDialog(DialogType.Ok, saveHeadingLoca, (success) ? saveSuccessLoca : saveFailLoca);
					});
				}
			});
		}

		public void SelectRetry() {
			dialogPanel.ShowYesNoDialog(retryHeadingLoca, retryTextLoca, noLoca, yesLoca, (DialogOption option, string inputValue) => {
				if (option == DialogOption.Positive) {
					GameManager.Retry();
				}
			});
		}

		public void SelectSettings() {
			ActivateSettingsPanel();
		}

		public void SelectMainMenu() {
			// The confirmation text depends on whether autosave is on. After a yes answer,
			// AutoSave is called before OpenMainMenu either way.
			string mainMenuText = CurrentSettings.ReadCurrentAutosaveEnabledAsBoolean() ? mainMenuAutosaveTextLoca : mainMenuTextLoca;
			dialogPanel.ShowYesNoDialog(mainMenuHeadingLoca, mainMenuText, noLoca, yesLoca, (DialogOption option, string inputValue) => {
				if (option == DialogOption.Positive) {
					GameManager.AutoSave();
					GameManager.OpenMainMenu();
				}
			});
		}

		public void SelectSaveQuit() {
			// Uses the quit heading with the save text. Quitting happens only after a successful
			// save and after the player closes the success dialog with any option; a failed save
			// shows the fail dialog and stays in game.
			dialogPanel.ShowDialog(DialogType.YesNo, quitHeadingLoca, saveTextLoca, (DialogOption option, string inputValue) => {
				if (option == DialogOption.Positive) {
					GameManager.Save((bool success) => {
						if (success) {
							dialogPanel.ShowDialog(DialogType.Ok, saveHeadingLoca, saveSuccessLoca, (DialogOption a, string b) => {
								GameManager.SaveQuit();
							});
						} else {
							dialogPanel.ShowDialog(DialogType.Ok, saveHeadingLoca, saveFailLoca);
						}
					});
				}
			});
		}

		public void SelectQuit() {
			dialogPanel.ShowYesNoDialog(quitHeadingLoca, quitTextLongLoca, noLoca, yesLoca, (DialogOption option, string inputValue) => {
				if (option == DialogOption.Positive) {
					GameManager.Quit();
				}
			});
		}

		public void HideDialog() {
			dialogPanel.ShowDialog(false);
		}

		public void TogglePause() {
			GameManager.TogglePause();
		}

		/// <summary>
		/// Showing the menu refreshes the buttons and map text each time; hiding it also closes any
		/// dialog left open.
		/// </summary>
		public void ActivateMenuPanel(bool activate = true) {
			escMenuContent.gameObject.SetActive(activate);
			if (activate) {
				UpdateSaveButton();
				UpdateSeedText();
			} else {
				HideDialog();
			}
		}

		public void ActivateSettingsPanel(bool activate = true) {
			settingsPanel.ActivateContent(activate);
		}
	}
}
