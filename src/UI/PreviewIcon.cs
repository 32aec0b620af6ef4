/*
 * Shows a building preview with its sprite, an optional background color and optional quality
 * frames matched to the building's value. The tooltip text and a "newly unlocked" event can be
 * driven separately.
 */
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class PreviewIcon : MonoBehaviour
    {
        [FormerlySerializedAs("image")] [SerializeField]
        private Image buildingImage;
        [SerializeField]
        private Image buildingBackground;
        [SerializeField]
        private TooltipTrigger tooltipTrigger;
        [SerializeField]
        private bool showQualityFrames;
        [SerializeField]
        private bool adjustBackGroundColor = true;
        [SerializeField]
        private List<QualityFrame> qualityFrames = new List<QualityFrame>();
        [SerializeField]
        private UnityEvent onNewlyUnlockedEvent;

        public void SetTooltipLoca(string locaId)
        {
            tooltipTrigger.OverrideLocaId(locaId);
        }

        public void SetImageAndBackgroundColor(Sprite sprite, Color color, BuildingValue buildingValue)
        {
            buildingImage.sprite = sprite;
            // The image is activated on every call, so a preview hidden earlier becomes visible
            // again once a sprite is set.
            buildingImage.gameObject.SetActive(true);

            // With adjustBackGroundColor off, the background's color and active state are left
            // untouched and the color argument is ignored.
            if (adjustBackGroundColor)
            {
                buildingBackground.color = color;
                buildingBackground.gameObject.SetActive(true);
            }
            
            if (showQualityFrames)
            {
                foreach (var frame in qualityFrames)
                {
                    // Each frame is active only if its buildingValue matches, so duplicate entries
                    // for one value all show, and a value with no frame shows none.
                    frame.frame.SetActive(frame.buildingValue == buildingValue);
                }
            }
        }

        public void TriggerNewlyUnlockedEvent()
        {
            onNewlyUnlockedEvent?.Invoke();
        }
    }
}
