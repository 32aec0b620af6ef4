/*
 * Animator state behaviour that plays every listed particle system and visual effect when its
 * state is entered and stops them all when it exits.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

namespace TerraScape.Animations
{
    public class VfxBehaviour : StateMachineBehaviour
    {
        [SerializeField]
        List<ParticleSystem> particleSystems = new List<ParticleSystem>();
        [SerializeField]
        List<VisualEffect> visualEffects = new List<VisualEffect>();

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            StartVfx();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            StopVfx();
        }

        void StartVfx()
        {
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                particleSystem.Play();
            }

            foreach (VisualEffect visualEffect in visualEffects)
            {
                visualEffect.Play();
            }
        }

        void StopVfx()
        {
            // ParticleSystem.Stop with no arguments includes child systems and stops emission,
            // letting live particles finish.
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                particleSystem.Stop();
            }

            foreach (VisualEffect visualEffect in visualEffects)
            {
                visualEffect.Stop();
            }
        }
    }
}
