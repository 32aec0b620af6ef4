/*
 * Progress bar for deck points that draws its fill from an Image's fillAmount. It converts points
 * into a fraction of the range between the previous and next target, which DeckProgress pushes in
 * through SetPoints before animating.
 */
using System;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class DeckProgressBar : ProgressBar
    {
        [SerializeField] private Image deckProgressFillImage;
        
        private int currentDeckPoints;
        private int targetDeckPoints;
        private int prevTargetDeckPoints;
        
        public void SetPoints(int currentDeckPoints, int targetDeckPoints, int previousTargetDeckPoints)
        {
            this.currentDeckPoints = currentDeckPoints;
            this.targetDeckPoints = targetDeckPoints;
            this.prevTargetDeckPoints = previousTargetDeckPoints;
        }
        
        public override void SetFillValue(float progress)
        {
            // Values outside 0..1 are clamped, so callers may pass overshooting or negative
            // fractions.
            progress = Mathf.Clamp(progress, 0, 1);
            deckProgressFillImage.fillAmount = progress;
        }
        
        public override float GetFillValue()
        {
            return deckProgressFillImage.fillAmount;
        }
        
        protected override void OnScoreChanged(int points, Action<int,int,int> callback)
        {
            // Passes the counted points with the inherited countingPoints and the stored target
            // back to DeckProgress.OnScoreChanged.
            callback?.Invoke(points, countingPoints, targetDeckPoints); 
        }

        public override float GetTargetProgressFromPoints(int points)
        {
            var cur = points -  prevTargetDeckPoints;
            var tar = targetDeckPoints - prevTargetDeckPoints;
            // Only the upper side is capped. Prev 10 and target 30 give 25 → 15/20 = 0.75, 40 →
            // 20/20 = 1 and 5 → -0.25.
            return (float) Mathf.Min(cur, tar) / tar;
        }
    }
}
