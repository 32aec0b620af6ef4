/*
 * Deck-selection button. It shows how many selections are available, the current and target deck
 * points, and drives a DeckPointsProgressBar. It raises events when selections first become
 * available or increase, and opens deck selection on click while the panel is interactable.
 */
using TerraScape.Gameplay;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.Events;
using TerraScape.Settings;
using TMPro;
using TerraScape.Configs;

namespace TerraScape.UI
{
    public class DeckButtonPanel : ButtonPanel
    {
        [SerializeField] private DeckPointsProgressBar progressBar;

        [SerializeField] private TextMeshProUGUI currentDeckPoints;
        [SerializeField] private TextMeshProUGUI targetDeckPoints;
        [SerializeField] public UnityEvent onSelectionBecomesAvailable;
        [SerializeField] public UnityEvent onSelectionsIncrease;

        public bool IsProgressBarUpdating => progressBar.isProgressBarUpdating;

        public override void InitializeValues(int count, int progress, int preview, int current, int target)
        {
            // Calls base.SetCount directly, so the initial fill raises no availability events and
            // leaves interactability unchanged.
            base.SetCount(count);

            SetProgressBarValue(progress);
            SetProgressBarPreviewValue(preview);

            SetCurrentDeckPoints(current);
            SetTargetDeckPoints(target);
        }

        public void SetDeckButtonInteractable(bool interactible)
        {
            SetInteractable(interactible);
        }

        public override void SelectButton()
        {
            if (IsPanelInteractable())
            {
                base.SelectButton();
                Game.currentGame.ToggleDeckSelection();
            }
        }

        public override void SetCount(int count)
        {
            // Compares against the stored count before base.SetCount replaces it. Example: 0 to 2
            // raises onSelectionBecomesAvailable, 2 to 3 raises onSelectionsIncrease, and 3 to 1
            // raises neither.
            if (this.count == 0 && count > 0)
            {
                onSelectionBecomesAvailable?.Invoke();
            }
            else if (this.count > 0 && count > this.count)
            {
                onSelectionsIncrease?.Invoke();
            }
            base.SetCount(count);
            // The button can only be pressed while at least one selection is available.
            SetInteractable(count > 0);
        }

        public void SetCurrentDeckPoints(int points)
        {
            currentDeckPoints.text = "" + points;
        }

        public void SetTargetDeckPoints(int points)
        {
            targetDeckPoints.text = "" + points;
        }

        public void SetProgressBar(int points)
        {
            float progress = progressBar.GetTargetProgressFromPoints(points);
            SetProgressBarValue(progress);
        }

        public void SetProgressBarValue(float value)
        {
            // Read before SetValue, so a drop from a full bar can be detected.
            var oldProgress = progressBar.GetFillValue();
            progressBar.SetValue(value);
            // A full bar makes the button interactable and raises the filled event. Going from 1.0
            // to 0.3 raises the emptied event; going from 0.3 to 0.6 raises nothing.
            if (value >= 1)
            {
                SetInteractable(true);
                onProgressbarFilledCompletelyEvent?.Invoke();
            }
            else if  (value == 1 || ((value < 1) && (oldProgress >= 1)))
            {
                onProgressbarEmptiedEvent?.Invoke();
            }
        }

        public void SetProgressBarPreviewValue(float value)
        {
            progressBar.SetPreviewValue(value);
        }

        /// <summary>
        /// Passes the animated update and its callbacks straight to the progress bar.
        /// </summary>
        public void UpdateProgressBar(float progress, int countingPoints, int targetPoints, System.Action<int> onProgressbarFilledCompletely = null, System.Action<int> onProgressbarEmptied = null, System.Action<int> onProgressBarUpdateFinished = null, System.Action<int, int, int> onScoreChanged = null)
        {
            progressBar.UpdateProgressBar(progress, countingPoints, targetPoints, onProgressbarFilledCompletely, onProgressbarEmptied, onProgressBarUpdateFinished, onScoreChanged);
        }
    }
}
