using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Animations
{
    /// <summary>
    /// Sits on a panel's content and animates its hiding: the hide animations run first and the
    /// content is switched off (the callback) once the longest of them is done.
    /// </summary>
    public class DoTweenHooks : MonoBehaviour
    {
        [SerializeField]
        private List<DOTweenAnimation> deactivateAnimations = new List<DOTweenAnimation>();

        [SerializeField, Tooltip("What is done with the animations on hiding, e.g. the show animations played backwards.")]
        private DoTweenAction deactivateAction = DoTweenAction.PlayBackwards;

        private Action pendingCallback = null;
        private int deactivationCount = 0;

        /// <summary>
        /// Runs the hide animations and calls callback when the longest is done (delay plus
        /// duration), unless FinishCallbackImmediately called it earlier.
        /// </summary>
        public void DeactivateAfterAnimation(Action callback)
        {
            pendingCallback = callback;
            deactivationCount++;

            float animationTime = 0f;
            for (int i = 0; i < deactivateAnimations.Count; i++)
            {
                DOTweenAnimation animation = deactivateAnimations[i];
                if (animation == null)
                {
                    continue;
                }

                DoTweenAnimationTrigger.Trigger(animation, deactivateAction);
                animationTime = Mathf.Max(animationTime, animation.delay + animation.duration);
            }

            TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(FinishAfterDelay(animationTime, deactivationCount)));
        }

        /// <summary>
        /// Calls the callback of a running deactivation now, so a new request need not wait for the
        /// animation.
        /// </summary>
        public void FinishCallbackImmediately()
        {
            Action callback = pendingCallback;
            pendingCallback = null;
            callback?.Invoke();
        }

        private async Task FinishAfterDelay(float delay, int deactivation)
        {
            await TaskHelper.DelayTask(delay);

            // A later deactivation, an early finish or the object's destruction took over.
            if (this == null || deactivation != deactivationCount)
            {
                return;
            }

            FinishCallbackImmediately();
        }
    }
}
