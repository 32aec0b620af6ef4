/*
 * Looks up effects by string id in three serialized lists and toggles them. Plain game objects are
 * activated or deactivated, and effect elements are played or stopped. Potential elements play or
 * stop only when a chance roll passes. Ids of potential effects started through either the
 * id-based or the random path are kept in randomPlayingVfxIds. The trigger methods read that list
 * to choose between starting and stopping, and it caps random starts at maxParallelRandomEffects.
 * audioTrigger is asked for a sound only when a potential effect starts.
 */
using MyBox;
using System.Collections.Generic;
using System.Linq;
using TerraScape.Audio;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.VFX;

namespace TerraScape.Animations
{
    public class TriggeredAnimation : MonoBehaviour
    {
        [SerializeField]
        List<VfxObject> visualEffectObjects = new List<VfxObject>();
        [SerializeField]
        List<VfxElement> visualEffectElements = new List<VfxElement>();
        [SerializeField]
        List<PotentialVfxElement> potentialVisualEffectElements = new List<PotentialVfxElement>();
        [SerializeField, Tooltip("Plays audio when using a potential/random potential vfx")]
        public bool useAudio = false;
        [SerializeField, ConditionalField("useAudio", false)]
        public TriggerAmbientAnimationAudio audioTrigger = default;

        [SerializeField]
        int maxParallelRandomEffects = 1;

        /// <summary>
        /// Ids of potential effects currently counted as playing. The Contains checks keep each id
        /// in the list only once.
        /// </summary>
        List<string> randomPlayingVfxIds = new List<string>();

        public void ActivateObject(string id)
        {
            VfxObject? visualEffect = GetVfxObjectById(id);
            if (visualEffect != null)
            {
                visualEffect.Value.gameobject.SetActive(true);
            }
        }

        public void DeactivateObject(string id)
        {
            VfxObject? visualEffect = GetVfxObjectById(id);
            if (visualEffect != null)
            {
                visualEffect.Value.gameobject.SetActive(false);
            }
        }

        public void ActivateEffect(string id)
        {
            VfxElement? visualEffect = GetVfxElementById(id);
            if (visualEffect != null)
            {
                visualEffect.Value.effect.Play();
            }
        }

        public void DeactivateEffect(string id)
        {
            VfxElement? visualEffect = GetVfxElementById(id);
            if (visualEffect != null)
            {
                visualEffect.Value.effect.Stop();
            }
        }

        public void ActivatePotentialEffect(string id)
        {
            PotentialVfxElement? potentialVfx = GetPotentialVfxElementById(id);
            // The effect plays only if the startChance roll passes. A failed roll changes nothing,
            // including the tracked ids.
            if (potentialVfx != null && Helper.ChanceNormalizedToBool(potentialVfx.Value.startChance))
            {
                potentialVfx.Value.effect.Play();
                audioTrigger?.PlaySFX(id);
                if (!randomPlayingVfxIds.Contains(id))
                {
                    randomPlayingVfxIds.Add(id);
                }
            }
        }

        public void DeactivatePotentialEffect(string id)
        {
            PotentialVfxElement? potentialVfx = GetPotentialVfxElementById(id);
            // A failed stopChance roll leaves the effect playing and its id tracked.
            if (potentialVfx != null && Helper.ChanceNormalizedToBool(potentialVfx.Value.stopChance))
            {
                potentialVfx.Value.effect.Stop();
                if (randomPlayingVfxIds.Contains(id))
                {
                    randomPlayingVfxIds.Remove(id);
                }
            }
        }

        public void ActivateRandomPotentialEffect()
        {
            // Random starts stop once the tracked count reaches the cap. Id-based starts in
            // ActivatePotentialEffect do not check it.
            if(randomPlayingVfxIds.Count < maxParallelRandomEffects)
            {
                PotentialVfxElement potentialVfx = potentialVisualEffectElements.GetRandomObjectFromList();
                if (Helper.ChanceNormalizedToBool(potentialVfx.startChance))
                {
                    potentialVfx.effect.Play();
                    audioTrigger?.PlaySFX(potentialVfx.id);
                    if (!randomPlayingVfxIds.Contains(potentialVfx.id))
                    {
                        randomPlayingVfxIds.Add(potentialVfx.id);
                    }
                }
            }
        }

        public void DeactivateRandomPotentialEffect()
        {
            // The pick comes from the whole list, so it can be an effect that is not playing. In
            // that case Stop is still called and the tracked list is left unchanged.
            PotentialVfxElement potentialVfx = potentialVisualEffectElements.GetRandomObjectFromList();
            if (Helper.ChanceNormalizedToBool(potentialVfx.stopChance))
            {
                potentialVfx.effect.Stop();
                if (randomPlayingVfxIds.Contains(potentialVfx.id))
                {
                    randomPlayingVfxIds.Remove(potentialVfx.id);
                }
            }
        }

        public void TriggerPotentialEffect(string id)
        {
            // Chooses the direction from the tracked state. Each direction is still subject to its
            // own chance roll.
            if (randomPlayingVfxIds.Contains(id))
            {
                DeactivatePotentialEffect(id);
            }
            else
            {
                ActivatePotentialEffect(id);
            }
        }

        public void TriggerRandomPotentialEffect()
        {
            // Example with maxParallelRandomEffects 3: with none playing it always tries a start,
            // with three playing it always tries a stop, and with one or two playing it tries
            // either with equal odds.
            if(randomPlayingVfxIds.Count == 0)
            {
                ActivateRandomPotentialEffect();
            }
            else if(randomPlayingVfxIds.Count == maxParallelRandomEffects)
            {
                DeactivateRandomPotentialEffect();
            }
            else if (Helper.ChanceNormalizedToBool(0.5f))
            {
                ActivateRandomPotentialEffect();
            }
            else
            {
                DeactivateRandomPotentialEffect();
            }
        }

        VfxObject? GetVfxObjectById(string id)
        {
            // First throws InvalidOperationException when no entry matches, so an unknown id
            // raises an exception rather than returning null.
            return visualEffectObjects.First(x => x.id.Equals(id));
        }

        VfxElement? GetVfxElementById(string id)
        {
            return visualEffectElements.First(x => x.id.Equals(id));
        }

        PotentialVfxElement? GetPotentialVfxElementById(string id)
        {
            return potentialVisualEffectElements.First(x => x.id.Equals(id));
        }
    }
}
