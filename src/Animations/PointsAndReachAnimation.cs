/*
 * Plays an expanding ring effect over a hex cell. StartAnimation resets the color and scale.
 * Expand then tweens the transform outward, fades the instanced material to midColor and starts an
 * async dissolve that fades to endColor and destroys the object. While the scale tween runs,
 * FixedUpdate watches the integer part of the x scale and passes each new value to OnScaleReached.
 * OnScaleReached reports every even step as a reached range and fires the completion callback at
 * the final scale. The cell and callbacks stay in fields from StartAnimation until completion, and
 * Awake must cache the material before StartAnimation is called.
 */
using DG.Tweening;
using MyBox;
using System;
using System.Threading.Tasks;
using TerraScape.Map;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Animations
{
    public class PointsAndReachAnimation : MonoBehaviour
    {
        [SerializeField]
        private float startScale = default;
        [SerializeField, ColorUsage(true, true)]
        private Color startColor = default;
        [SerializeField, ColorUsage(true, true)]
        private Color midColor = default;
        [SerializeField, ColorUsage(true, true)]
        private Color endColor = default;
        [SerializeField]
        private float durationPerRange = 0.2f;

        [SerializeField]
        private Ease ease = Ease.Linear;

        [SerializeField, ConditionalField("ease", false, Ease.INTERNAL_Custom)]
        public AnimationCurve easeCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

        [SerializeField]
        private float dissolveDelay = 0.1f;

        Material instantiatedMaterial;

        Action<HexCell, int> onRangeReachedCallback;
        Action<HexCell> onRangeAnimationComplete;
        HexCell hexCell;

        /// <summary>
        /// Last integer scale passed to OnScaleReached. It starts at 0, so no report fires while
        /// the start scale is below 1.
        /// </summary>
        int previousRangeScale = 0;
        /// <summary>
        /// Target x/z scale, 1 + 2 * range, so the ring spans the centre cell plus range cells on
        /// each side.
        /// </summary>
        int finalScale = 0;

        void FixedUpdate()
        {
            // Casting to int truncates, so a report fires only when the tween crosses a whole
            // number. With range 2 (finalScale 5), scales 2 and 4 report ranges 1 and 2, and 5
            // completes.
            float currentScale = transform.localScale.x;
            
            for (int i = 0; i < finalScale + 1; i++)
            {
                int rangeScale = (int)currentScale;

                if (rangeScale != previousRangeScale)
                {
                    previousRangeScale = rangeScale;
                    OnScaleReached(rangeScale, finalScale);
                }
            }
        }

        void Awake()
        {
            if(instantiatedMaterial == null)
            {
                // Renderer.material returns a per-renderer instance, so the color tweens change
                // only this object.
                instantiatedMaterial = GetComponent<MeshRenderer>().material;
            }
        }

        public void StartAnimation(HexCell hexCell, int range, Action<HexCell, int> onRangeReachedCallback = null, Action<HexCell> onRangeAnimationComplete = null)
        {
            this.hexCell = hexCell;
            this.onRangeReachedCallback = onRangeReachedCallback;
            this.onRangeAnimationComplete = onRangeAnimationComplete;

            instantiatedMaterial.color = startColor;
            transform.localScale = new Vector3(startScale, startScale, startScale);

            finalScale = 1 + (2 * range);
            float completeDuration = (range * durationPerRange) + durationPerRange;
            // Example: range 2 with durationPerRange 0.2 gives completeDuration 0.6, and
            // dissolveDelay 0.1 starts the dissolve at 0.7 s. The Max keeps the relative delay at
            // zero or above. It writes back to the serialized field, so the clamped value carries
            // into later calls.
            dissolveDelay = Mathf.Max(dissolveDelay, completeDuration * -1f);
            float relativeDissolveDelay = completeDuration + dissolveDelay;

            Expand(completeDuration, relativeDissolveDelay);
        }

        void Expand(float completeDuration, float relativeDissolveDelay)
        {
            Vector3 expandTo = new Vector3(finalScale, 1, finalScale);

            if (ease == Ease.INTERNAL_Custom)
            {
                transform.DOScale(expandTo, completeDuration).SetEase(easeCurve).OnComplete(OnAnimationComplete);
            }
            else
            {
                transform.DOScale(expandTo, completeDuration).SetEase(ease).OnComplete(OnAnimationComplete);
            }

            // The color reaches midColor after one range's duration, however long the expansion
            // takes.
            instantiatedMaterial.DOColor(midColor, durationPerRange);

            TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(DissolveWithDelay(relativeDissolveDelay)));
        }

        void OnAnimationComplete()
        {
        }

        void OnScaleReached(int rangeScale, int finalScale)
        {
            // Odd integer scales fall between rings, so only even ones map to a range, after
            // halving.
            if(rangeScale % 2 == 0)
            {
                TriggerPointsAnimation(rangeScale / 2);
            }

            if (rangeScale >= finalScale)
            {
                onRangeAnimationComplete?.Invoke(hexCell);
                // With range 0, finalScale is 1, which is odd, so the even check never reports
                // range 0. It is sent here instead, before the fields are cleared.
                if(finalScale == 1)
                {
                    //need to give visual feedback for 0 range so that player knows point has been set
                    TriggerPointsAnimation(0);
                }

                // Clearing after the completion call keeps any later scale change from reaching
                // the old cell or callbacks.
                hexCell = null;
                onRangeReachedCallback = null;
                onRangeAnimationComplete = null;
            }
        }

        async Task DissolveWithDelay(float delay)
        {
            // The steps run in order: wait the delay, fade to endColor over durationPerRange, wait
            // that same span so the fade can finish, then destroy the game object.
            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(delay));
            instantiatedMaterial.DOColor(endColor, durationPerRange);

            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(durationPerRange));

            Destroy(gameObject);
        }

        void TriggerPointsAnimation(int range)
        {
            onRangeReachedCallback?.Invoke(hexCell, range);
        }
    }
}
