/*
 * SetCurrentPoints is the main entry: depending on the mode it starts either the deck bar or the
 * map bar animation. Each step of that animation calls OnDeckProgressChanged or
 * OnMapPointsChanged, which move the score fields forward. The end calls OnDeckUpdateFinished or
 * OnMapUpdateFinished, which run the stored completion callback once. The actual score and the
 * counter shown on screen live in separate fields, and each animation starts from the counter.
 * Initialize resets the fields and bars and sets both counters to the start points. The mode is
 * read from GameData on every call, so a mode change takes effect immediately.
 */
using System;
using DG.Tweening;
using TerraScape.Gameplay;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace TerraScape.UI
{
    /// <summary>
    /// Drives the score text, the map and map-preview bars, and the deck and keep button progress
    /// bars. Free and Multiplayer modes count through deck points; other modes count through
    /// the map bar.
    /// </summary>
    public class PointsManager : MonoBehaviour
    {
        #region Private Variables

        [SerializeField] private DeckButtonPanel deckButtonPanel;
        [SerializeField] private KeepButtonPanel keepButtonPanel;
        [SerializeField] private TMPro.TextMeshProUGUI currentPoints;
        [SerializeField, FormerlySerializedAs("mapPoints")] private TMPro.TextMeshProUGUI targetPoints;
        [SerializeField] private MapPointsProgressBar mapProgressBar;
        [SerializeField] private MapPreviewPointsProgressBar mapPreviewProgressBar;

        [SerializeField, FormerlySerializedAs("onCurrentPointsChange")]
        public UnityEvent onMapPointsChange;

        [SerializeField, FormerlySerializedAs("onScoreChangeStep")]
        public UnityEvent onDeckScoreChangeStep;

        [SerializeField, FormerlySerializedAs("onScoreIncreaseStep")]
        public UnityEvent onDeckScoreIncreaseStep;

        [SerializeField, FormerlySerializedAs("onScoreDecreaseStep")]
        public UnityEvent onDeckScoreDecreaseStep;

        /// <summary>
        /// Holds only the callback of the latest SetCurrentPoints call; it is cleared before it
        /// runs, so it fires once.
        /// </summary>
        private System.Action onScoreAnimationFinished;

        /// <summary>
        /// Score that fills the map bar; while it is 0, map progress stays 0, so SetTargetMapPoints
        /// must run first.
        /// </summary>
        private int targetMapPoints;

        // In this game the point counter should not decrement when the player loses points because this would look confusing to the player.
        // Because of that we store the current score in a variable for calculations and display a counter (countingScore) on screen.
        private int currentPlayerMapPoints;
        private int countingMapPoints;
        /// <summary>
        /// Points earned inside the current deck band, counted from the band's lower threshold.
        /// </summary>
        private int currentPlayerDeckPoints;
        /// <summary>
        /// Size of the band before the current one, updated when the band changes.
        /// </summary>
        private int previousDeckThreshhold;
        /// <summary>
        /// Size in points of the current deck band; the band is full when currentPlayerDeckPoints
        /// reaches it.
        /// </summary>
        private int currentDeckThreshhold;
        /// <summary>
        /// Start value of the next deck animation, set to the score each time SetDeckScore runs.
        /// </summary>
        private int countingDeckPoints;
        /// <summary>
        /// Last preview amount; it is re-applied to the new band after a rollover in
        /// OnDeckUpdateFinished.
        /// </summary>
        private int currentPreviewDeckPoints;

        #endregion

        #region Public Methods

        public void Initialize(int startPoints, int level, Action<int> onDeckProgressBarFilledCallback = null,
            Action<int> onKeepProgressBarFilledCallback = null)
        {
            SetDeckScore(0, 0, 0);
            SetMapScore(0);
            mapProgressBar.SetFillValue(0f);
            mapPreviewProgressBar.SetFillValue(0f);

            // SetMapScore(0) has just reset the counter to 0, so the Max inside lets the start
            // points through.
            UpdateMapScoreAndProgress(startPoints);

            // deck progressbar
            deckButtonPanel.InitializeValues(0, 0, 0, 0, 0);
            deckButtonPanel.RemoveCallbacks();
            deckButtonPanel.SetProgressBar(startPoints);

            countingMapPoints = startPoints;
            countingDeckPoints = startPoints;

            deckButtonPanel.onProgressbarFilledCompletely += onDeckProgressBarFilledCallback;

            // Deck bands are set up only in Free and Multiplayer, the same mode check used
            // throughout this class.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                InitilaizeDeckPoints(startPoints);
            }

            // keep progressbar
            keepButtonPanel.RemoveCallbacks();
            keepButtonPanel.onProgressbarFilledCompletely += onKeepProgressBarFilledCallback;
            keepButtonPanel.SetProgresBar(level);
        }

        public void SetDeckButtonInteractable(bool interactable)
        {
            deckButtonPanel.SetDeckButtonInteractable(interactable);
        }

        public void SetDeckButtonCount(int count)
        {
            deckButtonPanel.SetCount(count);
        }

        public void SetKeepButtonInteractable(bool interactable)
        {
            keepButtonPanel.SetKeepButtonInteractable(interactable);
        }

        public bool IsKeepButtonActive()
        {
            return keepButtonPanel.HasUpgrade();
        }

        public void SetKeepButtonCounter(int count)
        {
            keepButtonPanel.SetCount(count);
        }

        public void UpdateKeepProgress(int playerLevel, int prevKeepUpgradeLevel, int nextKeepUpgradeLevel)
        {
            // Fraction of the way between the two upgrade levels. For example, level 7 between 5
            // and 10 gives (7 - 5) / 5 = 0.4.
            var progress = (playerLevel - prevKeepUpgradeLevel) / (float)(nextKeepUpgradeLevel - prevKeepUpgradeLevel);

            // With equal levels no fill, empty or finish callbacks are passed, so this update does
            // not toggle the keep button.
            if (prevKeepUpgradeLevel != nextKeepUpgradeLevel)
            {
                keepButtonPanel.UpdateProgressBar(progress, playerLevel - 1, playerLevel,
                    OnKeepProgressBarFilledCompletely, OnKeepProgressBarEmptied, OnKeepUpdateFinished);
            }
            else
            {
                keepButtonPanel.UpdateProgressBar(progress, playerLevel - 1, playerLevel);
            }
        }

        public void SetKeepProgress(float progress)
        {
            keepButtonPanel.SetProgressBarValue(progress);
        }

        public void SetKeepFocusButton(bool enabled)
        {
            keepButtonPanel.SetFocusButton(enabled);
        }

        public void InitilaizeDeckPoints(int points)
        {
            // The band runs from the threshold of level - 1 up to that of level. Say the
            // thresholds for levels 1, 2 and 3 are 10, 30 and 60, and 45 points give level 3. Then
            // the band is 30 wide, the previous band 20 wide, and 15 points lie inside it.
            var playerLevel = GameHelper.GetLevelFromPoints(points);

            int nextDeckThreshhold = GameHelper.GetDeckThreshholdForLevel(playerLevel);
            int prevDeckThreshhold = GameHelper.GetDeckThreshholdForLevel(playerLevel - 1);
            int secondPrevDeckThreshhold = GameHelper.GetDeckThreshholdForLevel(playerLevel - 2);

            currentDeckThreshhold = nextDeckThreshhold - prevDeckThreshhold;
            previousDeckThreshhold = prevDeckThreshhold - secondPrevDeckThreshhold;

            currentPlayerDeckPoints = points - prevDeckThreshhold;

            // Passing the current map score means SetDeckScore fires no step events here.
            SetDeckScore(currentPlayerMapPoints, currentPlayerDeckPoints, currentDeckThreshhold);
            SetDeckPreviewPoints(0);
        }

        public void SetCurrentPoints(int points, bool animate = true, System.Action callback = null)
        {
            // Deck progress within the level band the points fall in; the animation callbacks
            // overwrite it afterwards.
            var pointsLevel = GameHelper.GetLevelFromPoints(points);
            currentPlayerDeckPoints = points - GameHelper.GetDeckThreshholdForLevel(pointsLevel - 1);
            // Any callback still waiting from an earlier call is dropped, so only this call's
            // callback runs.
            onScoreAnimationFinished = null;
            onScoreAnimationFinished += callback;

            if (animate)
            {
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                    GameData.loadedData.gameMode == GameMode.Multiplayer)
                {
                    try
                    {
                        UpdateDeckProgressBar(points);
                        // Fires at the start of the animation; SetMapScore fires it again when the
                        // shown score actually changes.
                        onMapPointsChange?.Invoke();
                    }
                    catch (Exception e)
                    {
                        // If starting the animation throws, the final score is applied without
                        // animation and the callback runs at once.
                        SetDeckScore(points, currentPlayerDeckPoints, currentDeckThreshhold);
                        onScoreAnimationFinished?.Invoke();
                    }
                }
                else
                {
                    try
                    {
                        UpdateMapProgressBar(points);
                        onMapPointsChange?.Invoke();
                    }
                    catch (Exception e)
                    {
                        SetMapScore(points);
                        onScoreAnimationFinished?.Invoke();
                    }
                }
            }
            else
            {
                // SetDeckScore runs before SetMapScore so its comparison still sees the previous
                // score and fires the matching increase or decrease step events.
                SetDeckScore(points, currentPlayerDeckPoints, currentDeckThreshhold);
                float normalizedScore = GameHelper.CalculateHighestDeckProgress(points);
                // Without animation the deck bar jumps straight to its final fill.
                deckButtonPanel.SetProgressBarValue(normalizedScore);
                SetMapScore(points);
                InvokeScoreAnimationFinished();
            }
        }

        public void SetDeckPreviewPoints(int previewPoints)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                currentPreviewDeckPoints = previewPoints;

                if (previewPoints > 0)
                {
                    // For example, 15 points in a 30-point band with a preview of 10 gives 25 / 30
                    // ≈ 0.83. A preview of 20 would give 35 / 30 and is clamped to 1.
                    float normalizedScore =
                        (currentPlayerDeckPoints + previewPoints) / (float)currentDeckThreshhold;
                    normalizedScore = Mathf.Clamp(normalizedScore, 0, 1f);
                    deckButtonPanel.SetProgressBarPreviewValue(normalizedScore);
                }
                else
                {
                    deckButtonPanel.SetProgressBarPreviewValue(0);
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                // In Challenge the preview bar gets an absolute score, the current score plus the
                // preview. Other modes show no preview.
                mapPreviewProgressBar.SetProgress(previewPoints > 0 ? currentPlayerMapPoints + previewPoints : 0);
            }
        }

        public void UpdateMapProgressBar(int points)
        {
            float progress = 0;

            // Guards the division; with a target of 200, 150 points give 0.75.
            if (points != 0 && targetMapPoints != 0)
            {
                progress = points / (float)targetMapPoints;
            }

            // Animates from the on-screen counter to the new score. Each increment goes through
            // OnMapPointsChanged and the end through OnMapUpdateFinished.
            mapProgressBar.UpdateProgressBar(progress, countingMapPoints, points,
                onTargetVolumeReached: null,
                onProgressBarEmptied: null,
                onUpdateFinished: OnMapUpdateFinished,
                onIncrement: OnMapPointsChanged);
        }

        public void UpdateDeckProgressBar(int points)
        {
            float progress = GameHelper.CalculateHighestDeckProgress(points);

            // Animates from countingDeckPoints to points. Each step goes to OnDeckProgressChanged,
            // which updates the deck and map scores, and the end goes to OnDeckUpdateFinished.
            deckButtonPanel.UpdateProgressBar(progress,
                countingDeckPoints,
                points,
                onProgressbarFilledCompletely: OnDeckProgressBarFilledCompletely,
                onProgressbarEmptied: OnDeckProgressBarEmptied,
                onProgressBarUpdateFinished: OnDeckUpdateFinished,
                onScoreChanged: OnDeckProgressChanged);
        }

        #endregion

        #region Private Methods

        private void OnMapUpdateFinished(int points)
        {
            InvokeScoreAnimationFinished();
        }

        private void InvokeScoreAnimationFinished()
        {
            // The field is cleared before the call, so a callback that starts a new
            // SetCurrentPoints keeps its own new callback, and this one never runs twice.
            var finished = onScoreAnimationFinished;
            onScoreAnimationFinished = null;
            finished?.Invoke();
        }

        private void SetMapScore(int points)
        {
            // The change event fires only when the value differs.
            if (points != currentPlayerMapPoints)
            {
                onMapPointsChange?.Invoke();
                currentPlayerMapPoints = points;
            }

            currentPoints.text = points.ToString();
            currentPlayerMapPoints = points;
            // The next map animation starts from here.
            countingMapPoints = points;
        }

        private void UpdateMapScoreAndProgress(int points)
        {
            // Keeps the shown counter from going down: with a counter of 120, a value of 100 still
            // shows 120.
            points = Mathf.Max(points, countingMapPoints);
            SetMapScore(points);
            mapProgressBar.SetProgress(points);
        }

        private void SetDeckScore(int points, int currentDeckPoints, int targetDeckPoints)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free ||
                GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                // Step events compare against the map score, so callers run this before
                // SetMapScore updates that score.
                if (points != currentPlayerMapPoints)
                {
                    onDeckScoreChangeStep?.Invoke();

                    if (points > currentPlayerMapPoints)
                    {
                        onDeckScoreIncreaseStep?.Invoke();
                    }
                    else if (points < currentPlayerMapPoints)
                    {
                        onDeckScoreDecreaseStep?.Invoke();
                    }
                }

                // A new band size moves the old one into previousDeckThreshhold.
                if (targetDeckPoints != currentDeckThreshhold)
                {
                    previousDeckThreshhold = currentDeckThreshhold;
                    currentDeckThreshhold = targetDeckPoints;
                }

                currentPlayerDeckPoints = currentDeckPoints;
                countingDeckPoints = points;

                deckButtonPanel.SetCurrentDeckPoints(currentDeckPoints);
                deckButtonPanel.SetTargetDeckPoints(targetDeckPoints);
            }
        }

        public void SetMapPoints(int points)
        {
            // Changes only the label; the score fields and counters stay as they are.
            currentPoints.SetText(points.ToString());
        }

        public void SetTargetMapPoints(int points)
        {
            targetMapPoints = points;
            targetPoints.SetText(points.ToString());
            targetPoints.gameObject.SetActive(true);
        }

        public void OnDeckUpdateFinished(int points)
        {
            deckButtonPanel.onProgressBarUpdateFinished?.Invoke(points);

            // A full band rolls over: the deck points restart at 0 in a band whose size comes from
            // the level of points + 1, and the bar is reset to empty.
            if (currentPlayerDeckPoints == currentDeckThreshhold)
            {
                var currentLevel =
                    GameHelper.GetLevelFromPoints(points + 1); //we need the next level to calculate the deck points
                int nextDeckThreshhold = GameHelper.GetDeckThreshholdForLevel(currentLevel);
                int prevDeckThreshhold = GameHelper.GetDeckThreshholdForLevel(currentLevel - 1);

                int deckThreshhold = nextDeckThreshhold - prevDeckThreshhold;

                currentPlayerDeckPoints = 0;
                previousDeckThreshhold = currentDeckThreshhold;
                currentDeckThreshhold = deckThreshhold;

                deckButtonPanel.SetCurrentDeckPoints(0);
                deckButtonPanel.SetTargetDeckPoints(deckThreshhold);
                // Called after the new band size is stored, so the kept preview is measured
                // against the new band.
                SetDeckPreviewPoints(currentPreviewDeckPoints);
                deckButtonPanel.SetProgressBarValue(0);
            }

            InvokeScoreAnimationFinished();
        }

        public void OnKeepUpdateFinished(int points)
        {
            keepButtonPanel.onProgressBarUpdateFinished?.Invoke(points);
        }

        public void OnDeckProgressBarEmptied(int points)
        {
            deckButtonPanel.onProgressbarEmptiedEvent?.Invoke();
        }

        public void OnKeepProgressBarEmptied(int points)
        {
            // An emptied keep bar disables the keep button, and a completely filled one enables
            // it.
            keepButtonPanel.SetKeepButtonInteractable(false);
            keepButtonPanel.onProgressbarEmptiedEvent?.Invoke();
        }

        public void OnDeckProgressBarFilledCompletely(int points)
        {
            deckButtonPanel.onProgressbarFilledCompletely?.Invoke(points);
            deckButtonPanel.onProgressbarFilledCompletelyEvent?.Invoke();
            // A filled deck bar clears the preview.
            SetDeckPreviewPoints(0);
        }

        public void OnKeepProgressBarFilledCompletely(int points)
        {
            keepButtonPanel.SetKeepButtonInteractable(true);
            keepButtonPanel.onProgressbarFilledCompletely?.Invoke(points);
            keepButtonPanel.onProgressbarFilledCompletelyEvent?.Invoke();
        }

        public void OnMapPointsChanged(int points, int currentDeckPoints, int targetDeckPoints)
        {
            // The deck arguments are ignored; only the shown map score moves.
            SetMapScore(points);
        }

        public void OnDeckProgressChanged(int points, int currentDeckPoints, int targetDeckPoints)
        {
            // SetDeckScore runs before UpdateMapScoreAndProgress for the same reason as in
            // SetCurrentPoints: its step events compare against the old map score.
            SetDeckScore(points, currentDeckPoints, targetDeckPoints);
            UpdateMapScoreAndProgress(points);
        }

        #endregion
    }
}
