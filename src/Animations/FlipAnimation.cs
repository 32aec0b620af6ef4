using System;
using System.Threading.Tasks;
using DG.Tweening;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.Animations
{
    /// <summary>
    /// Flips its object like a card: it shrinks to nothing across, the image changes while it is
    /// edge-on, and it grows back to its size.
    /// </summary>
    public class FlipAnimation : MonoBehaviour
    {
        [SerializeField, Tooltip("Seconds for the whole flip, both halves.")]
        private float flipDuration = 0.4f;

        public void SetImageWithFlipAnimation(Image image, Sprite sprite, float additionalDelay = 0, Action callback = null)
        {
            TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(Flip(additionalDelay, () =>
            {
                image.sprite = sprite;
            }, callback)));
        }

        /// <summary>
        /// Like SetImageWithFlipAnimation, and the tint image takes tintColor at the same moment.
        /// </summary>
        public void SetImageAndBackgroundColorWithFlipAnimation(Image image, Sprite sprite, Image tintImage, Color tintColor, float additionalDelay = 0, Action callback = null)
        {
            TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(Flip(additionalDelay, () =>
            {
                image.sprite = sprite;
                if (tintImage != null)
                {
                    tintImage.color = tintColor;
                }
            }, callback)));
        }

        private async Task Flip(float delay, Action onEdgeOn, Action callback)
        {
            await TaskHelper.DelayTask(delay);

            if (this == null)
            {
                return;
            }

            Transform target = transform;
            Vector3 scale = target.localScale;
            float halfDuration = flipDuration * 0.5f;
            target.DOScale(new Vector3(0f, scale.y, scale.z), halfDuration).OnComplete(() =>
            {
                onEdgeOn?.Invoke();
                target.DOScale(scale, halfDuration).OnComplete(() =>
                {
                    callback?.Invoke();
                });
            });
        }
    }
}
