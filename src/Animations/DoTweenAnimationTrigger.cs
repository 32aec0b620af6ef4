using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace TerraScape.Animations
{
    /// <summary>
    /// Starts a set of DOTween animations together, e.g. the show or hide tweens of a
    /// notification; what they do when done is set on the animations themselves (onComplete).
    /// </summary>
    public class DoTweenAnimationTrigger : MonoBehaviour
    {
        [SerializeField]
        private List<DOTweenAnimation> animations = new List<DOTweenAnimation>();

        public void TriggerAnimations(DoTweenAction action)
        {
            for (int i = 0; i < animations.Count; i++)
            {
                if (animations[i] != null)
                {
                    Trigger(animations[i], action);
                }
            }
        }

        /// <summary>
        /// Applies action to one animation.
        /// </summary>
        public static void Trigger(DOTweenAnimation animation, DoTweenAction action)
        {
            switch (action)
            {
                case DoTweenAction.Play:
                    animation.DOPlay();
                    break;
                case DoTweenAction.PlayBackwards:
                    animation.DOPlayBackwards();
                    break;
                case DoTweenAction.Restart:
                    animation.DORestart();
                    break;
                case DoTweenAction.Rewind:
                    animation.DORewind();
                    break;
            }
        }
    }
}
