using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    /// <summary>
    /// Base of the points bars. The fill is a slider value from 0 to 1; subclasses decide how
    /// points map to a fill. UpdateProgressBar counts the shown points one at a time toward the
    /// target, refreshing the fill from the counted points on every step and reporting when the bar
    /// fills up or drops back from full.
    /// </summary>
    public abstract class ProgressBar : MonoBehaviour
    {
        [SerializeField] private Slider slider;
        [Tooltip("Seconds per counted point")]
        [SerializeField] private float pointStepSec = 0.02f;
        [Tooltip("Upper limit for a whole count; large jumps take shorter steps")]
        [SerializeField] private float maxUpdateSec = 1.5f;
        [Tooltip("Seconds for a fill change without points to count")]
        [SerializeField] private float fillDurationSec = 0.3f;

        /// <summary>
        /// Points shown by the last step of the count.
        /// </summary>
        protected int countingPoints;
        protected int targetPoints;

        public bool isProgressBarUpdating { get; private set; }

        private Coroutine updateRoutine;

        public abstract float GetTargetProgressFromPoints(int points);

        public virtual void SetFillValue(float progress)
        {
            slider.value = Mathf.Clamp01(progress);
        }

        public virtual float GetFillValue()
        {
            return slider.value;
        }

        /// <summary>
        /// Sets the fill at once, ending a running count.
        /// </summary>
        public void SetValue(float value)
        {
            StopUpdate();
            SetFillValue(value);
        }

        /// <summary>
        /// Sets the fill for the points at once, ending a running count.
        /// </summary>
        public void SetProgress(int points)
        {
            SetValue(GetTargetProgressFromPoints(points));
        }

        /// <summary>
        /// Counts from countingPoints to targetPoints. Each step calls onIncrement through
        /// OnScoreChanged and sets the fill from GetTargetProgressFromPoints; reaching a full bar
        /// calls onTargetVolumeReached and leaving a full bar onProgressBarEmptied, both with the
        /// counted points. With nothing to count the fill moves to progress instead. onUpdateFinished
        /// gets targetPoints at the end. A new call replaces a running one; on an inactive object
        /// the whole count runs at once.
        /// </summary>
        public void UpdateProgressBar(float progress, int countingPoints, int targetPoints, Action<int> onTargetVolumeReached = null, Action<int> onProgressBarEmptied = null, Action<int> onUpdateFinished = null, Action<int, int, int> onIncrement = null)
        {
            StopUpdate();
            this.countingPoints = countingPoints;
            this.targetPoints = targetPoints;

            IEnumerator routine = UpdateRoutine(progress, onTargetVolumeReached, onProgressBarEmptied, onUpdateFinished, onIncrement);
            isProgressBarUpdating = true;
            if (isActiveAndEnabled)
            {
                updateRoutine = StartCoroutine(routine);
            }
            else
            {
                while (routine.MoveNext()) { }
            }
        }

        protected virtual void OnScoreChanged(int points, Action<int, int, int> callback = null)
        {
            callback?.Invoke(points, countingPoints, targetPoints);
        }

        private IEnumerator UpdateRoutine(float progress, Action<int> onTargetVolumeReached, Action<int> onProgressBarEmptied, Action<int> onUpdateFinished, Action<int, int, int> onIncrement)
        {
            int steps = Mathf.Abs(targetPoints - countingPoints);
            if (steps == 0)
            {
                float start = GetFillValue();
                int fillSteps = Mathf.Max(1, Mathf.CeilToInt(fillDurationSec / Mathf.Max(Time.deltaTime, 0.001f)));
                for (int i = 1; i <= fillSteps; i++)
                {
                    float before = GetFillValue();
                    float fill = Mathf.Lerp(start, progress, (float)i / fillSteps);
                    SetFillValue(fill);
                    ReportFillChange(before, fill, onTargetVolumeReached, onProgressBarEmptied);
                    if (i < fillSteps)
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                float stepSec = Mathf.Min(pointStepSec, maxUpdateSec / steps);
                int direction = targetPoints > countingPoints ? 1 : -1;
                while (countingPoints != targetPoints)
                {
                    yield return new WaitForSeconds(stepSec);

                    countingPoints += direction;
                    float before = GetFillValue();
                    float fill = GetTargetProgressFromPoints(countingPoints);
                    SetFillValue(fill);
                    OnScoreChanged(countingPoints, onIncrement);
                    ReportFillChange(before, fill, onTargetVolumeReached, onProgressBarEmptied);
                }
            }

            isProgressBarUpdating = false;
            updateRoutine = null;
            onUpdateFinished?.Invoke(targetPoints);
        }

        private void ReportFillChange(float before, float after, Action<int> onTargetVolumeReached, Action<int> onProgressBarEmptied)
        {
            if (before < 1f && after >= 1f)
            {
                onTargetVolumeReached?.Invoke(countingPoints);
            }
            else if (before >= 1f && after < 1f)
            {
                onProgressBarEmptied?.Invoke(countingPoints);
            }
        }

        private void StopUpdate()
        {
            if (updateRoutine != null)
            {
                StopCoroutine(updateRoutine);
                updateRoutine = null;
            }
            isProgressBarUpdating = false;
        }
    }
}
