/*
 * Fires the Animator trigger "Switch" at random intervals. Update adds frame time to a timer and,
 * once it reaches the current wait, fires the trigger, draws a new wait from Helper.RandomRange
 * with the min and max fields, and restarts the timer.
 */
using UnityEngine;
using TerraScape.Utilities;

namespace TerraScape
{
    public class RandomAnimator : MonoBehaviour
    {
        [SerializeField] private float minSwitchTime = 3f;
        [SerializeField] private float maxSwitchTime = 10f;
        [SerializeField] private bool keepAnimatorStateOnDisable;
        private Animator animator;
        private float timer;
        /// <summary>
        /// Starts at 0, so the first Update after Start fires the trigger at once.
        /// </summary>
        private float switchTime;

        private void Start()
        {
            animator = GetComponent<Animator>();
            if (keepAnimatorStateOnDisable)
            {
                // prevents animator state from being reseted to the beginning of the default state when disabled
                animator.keepAnimatorControllerStateOnDisable = true;
            }
        }

        private void OnDisable()
        {
            // Re-enabling starts the wait from zero again, but switchTime keeps its last drawn
            // value.
            timer = 0f;
        }

        // Update is called once per frame
        void Update()
        {
            timer += Time.deltaTime;

          // The timer restarts at zero rather than carrying over the surplus, so a long frame does
          // not shorten the next wait.
          if (timer >= switchTime){
                animator.SetTrigger("Switch");
                switchTime = Helper.RandomRange(minSwitchTime, maxSwitchTime);
                timer = 0f;
            }
        }
    }
}
