/*
 * Progress bar for deck points with a second slider that previews a value. It turns a point total
 * into points gained within the current level and the size of that level's span.
 */
using System;
using TerraScape.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class DeckPointsProgressBar : ProgressBar
    {
        [SerializeField]
        private Slider previewSlider;

        public void SetPreviewValue(float progress) { SetPreviewFillValue(progress); }

        /// <summary>
        /// The value is given to the slider as it is, in whatever range the slider is set up with.
        /// </summary>
        public void SetPreviewFillValue(float progress) { previewSlider.value = progress; }
        
        /// <summary>
        /// As an example, if 160 points give level 3, and the thresholds are 100 for level 2 and
        /// 250 for level 3, the callback gets 160, 60 and 150.
        /// </summary>
        protected override void OnScoreChanged(int points, Action<int, int, int> callback = null)
        {
            int levels = GameHelper.GetLevelFromPoints(points);
            int threshhold = GameHelper.GetDeckThreshholdForLevel(levels);
            int prevThreshhold = GameHelper.GetDeckThreshholdForLevel(levels - 1);
            int pointsForLevel = points - prevThreshhold;
            int threshholdDiff = threshhold - prevThreshhold;

            callback?.Invoke(points, pointsForLevel, threshholdDiff);
        }

        /// <summary>
        /// The target fill is left to GameHelper.CalculateHighestDeckProgress, not to the level
        /// split above.
        /// </summary>
        public override float GetTargetProgressFromPoints(int points) { return GameHelper.CalculateHighestDeckProgress(points); }
    }
}
