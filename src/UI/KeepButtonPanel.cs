/*
 * Keep upgrade button that adds a focus-on-keep action and a progress bar to the base ButtonPanel.
 * The bar value decides whether the button is interactable and which progress event fires.
 * Selecting the button upgrades the keep through the current game.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI {
	public class KeepButtonPanel : ButtonPanel {

		[SerializeField] private KeepProgressBar progressBar;

		[SerializeField] private RectTransform counterContainer;
		[SerializeField] private RectTransform focusContainer;

		[SerializeField] private UnityEngine.Events.UnityEvent onButtonBecomeNonInteractible;

		/// <summary>
		/// Sets the count through the base implementation, so this class's SetCount override is
		/// bypassed and the focus container is not updated here.
		/// </summary>
		public override void InitializeValues(int count, int progress, int preview, int current, int target) {
			base.SetCount(count);
			SetProgressBarValue(progress);
		}

		public override void SelectButton() {
			base.SelectButton();
			Game.currentGame.UpgradeKeep();
		}

		/// <summary>
		/// The extra event fires on every call that disables the button, even when it was already
		/// disabled.
		/// </summary>
		public void SetKeepButtonInteractable(bool interactible) {
			SetInteractable(interactible);
			
			if(!interactible) {
				onButtonBecomeNonInteractible?.Invoke();
			}
		}

		public bool HasUpgrade() {
			// An upgrade counts as available while the button's GameObject is active, whatever its
			// interactable state.
			return button.gameObject.activeSelf;
		}

		public void SelectFocus() {
			Game.currentGame.FocusKeep();
		}

		public override void SetCount(int count) {
			base.SetCount(count);
			// The focus action is shown only while the current game has a keep.
			focusContainer.gameObject.SetActive(Game.currentGame.HasKeep());
		}

		public void SetFocusButton(bool enabled) {
			focusContainer.gameObject.SetActive(enabled);
		}

		#region Statistics
		public void SetProgressBarValue(float value) {
			float oldValue = progressBar.GetFillValue();
			progressBar.SetValue(value);
			// The button is interactable only at a value of 1 or more. When the value drops below
			// 1 from an old value of 1 or more, the emptied event fires. For example, old 1.0 and
			// new 0.3 disables the button and invokes onProgressbarEmptiedEvent.
			SetInteractable(value >= 1);
			if(value >= 1) {
				onProgressbarFilledCompletelyEvent?.Invoke();
			} else if(value == 1f || (value < 1f && oldValue >= 1f)) {
				onProgressbarEmptiedEvent?.Invoke();
			}
		}

		public void SetProgresBar(int level) {
			// Converts the given level into a fill value through the progress bar, then applies it
			// with the same interactable and event rules.
			float progress = progressBar.GetTargetProgressFromPoints(level);
			SetProgressBarValue(progress);
		}

		public void UpdateProgressBar(float progress, int countingPoints, int targetPoints, System.Action<int> onProgressbarFilledCompletely = null, System.Action<int> onProgressbarEmptied = null, System.Action<int> onProgressBarUpdateFinished = null, System.Action<int, int, int> onScoreChanged = null) {
			progressBar.UpdateProgressBar(progress, countingPoints, targetPoints, onProgressbarFilledCompletely, onProgressbarEmptied, onProgressBarUpdateFinished, onScoreChanged);
		}
		#endregion
	}
}
