using System.Collections.Generic;
using System.Threading.Tasks;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Animations
{
    /// <summary>
    /// Starts the animators of an object with some randomization, so equal objects next to each
    /// other do not move in step.
    /// </summary>
    public class AnimatorTriggerManager : MonoBehaviour
    {
        [SerializeField]
        private List<Animator> animators = new List<Animator>();

        [SerializeField, Tooltip("Each animator waits an extra random time up to this many seconds.")]
        private float maxRandomOffset = 0.5f;

        /// <summary>
        /// Sets the bool animationId on every animator after delay, plus a random offset of its
        /// own.
        /// </summary>
        public void StartAnimator(string animationId, float delay)
        {
            for (int i = 0; i < animators.Count; i++)
            {
                if (animators[i] != null)
                {
                    float offset = Helper.RandomRange(0f, maxRandomOffset);
                    TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(StartDelayed(animators[i], animationId, delay + offset)));
                }
            }
        }

        private async Task StartDelayed(Animator animator, string animationId, float delay)
        {
            await TaskHelper.DelayTask(delay);

            if (animator != null)
            {
                animator.SetBool(animationId, true);
            }
        }
    }
}
