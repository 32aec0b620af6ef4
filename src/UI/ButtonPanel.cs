/*
 * A panel with one button and a counter label that fires onClicked when pressed and then locks the
 * panel. The count is set by InitializeValues or SetCount, but only SetCount refreshes the label.
 * An optional flag also disables the button on click and re-enables it when the panel's tween
 * completes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace TerraScape.UI {
    public class ButtonPanel : Panel {
        [SerializeField] protected Button button;
        [SerializeField, FormerlySerializedAs("leftSelectionsText")] protected TextMeshProUGUI counterText;

        protected int count { get; private set; }

        [SerializeField, Tooltip("If you can still click the button and trigger a sound, even if the functionality might be blocked by animations playing")]
        private bool buttonAnimationNonInteractable = false;

        [SerializeField]
        public UnityEvent onProgressbarFilledCompletelyEvent;

        [SerializeField]
        public UnityEvent onProgressbarEmptiedEvent;

        public Action<int> onProgressbarFilledCompletely;
        public Action<int> onProgressBarUpdateFinished;

        public Action onClicked;

        /// <summary>
        /// Shows the current count, 0 unless set earlier, and with the flag on subscribes the
        /// re-enable step to the inherited onDoTweenComplete.
        /// </summary>
        private void Awake() {
            counterText.text = count.ToString();

            if (buttonAnimationNonInteractable) {
                onDoTweenComplete += () => button.interactable = true;
            }
        }


        /// <summary>
        /// Base version stores only count; it leaves counterText alone, so a later SetCount with
        /// the same value keeps the old label.
        /// </summary>
        public virtual void InitializeValues(int count, int progress, int preview, int current, int target) {
            this.count = count;
        }

        /// <summary>
        /// Clears only the two progress callbacks; onClicked and the UnityEvents stay wired.
        /// </summary>
        public void RemoveCallbacks() {
            onProgressbarFilledCompletely = null;
            onProgressBarUpdateFinished = null;
        }

        /// <summary>
        /// Hides or shows the whole button object rather than toggling Button.interactable.
        /// </summary>
        protected virtual void SetInteractable(bool interactible) {
            button.gameObject.SetActive(interactible);
        }

        public virtual void SetCount(int count) {
            if (this.count != count) {
                this.count = count;
                counterText.text = this.count.ToString();
            }
        }

        /// <summary>
        /// Ignored when the panel is not interactable; otherwise listeners run before the button
        /// and panel are locked.
        /// </summary>
        public virtual void SelectButton() {
            if (!IsPanelInteractable())
                return;

            onClicked?.Invoke();

            if (buttonAnimationNonInteractable) {
                button.interactable = false;
            }

            SetPanelInteractable(false, true);
        }
    }
}
