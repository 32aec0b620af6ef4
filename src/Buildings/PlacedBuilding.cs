/*
 * Drives a placed building's feedback: placement turns on objects and starts the working
 * animation, and build and upgrade calls play one-shot sounds taken from the shared configuration
 * according to the cell's building kind. The working animation starts after a random delay, either
 * through the animator trigger manager or by setting an animator bool. The ambient animation sound
 * is driven through three calls that share the trigger's IsActive, IsStoping and IsPlaying flags.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TerraScape.Animations;
using TerraScape.Audio;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace TerraScape.Buildings
{
    public class PlacedBuilding : MonoBehaviour
    {
        [SerializeField]
        BuildingAudio buildingAudio;

        [Header("Placed")]
        [SerializeField]
        private List<GameObject> activateWhenPlaced = new List<GameObject>();

        [Header("Working")]
        [SerializeField]
        Animator animator;
        [SerializeField, Tooltip("Animator Manager which can handle randomization.")]
        AnimatorTriggerManager animatorTriggerManager;

        [SerializeField, Tooltip("If you want animations to play sound by the managed system. Means when the player is actually viewing them.")]
        TriggerAmbientAnimationAudio animationAudioTrigger;
        [SerializeField] string animationId = "isWorking";

        [SerializeField] private List<GameObject> activateWhileWorking = new List<GameObject>();

        [SerializeField]
        UnityEvent onPlaced;
        [SerializeField]
        UnityEvent onBuilt;
        [SerializeField]
        UnityEvent onUpgraded;
        /// <summary>
        /// Invokes onBuilt first, then plays one sound chosen by priority: a regular building type
        /// wins over a merged type, which wins over an extra card type. A cell with all three set
        /// to None plays nothing.
        /// </summary>
        public void OnBuilt(HexCell cell)
        {
            onBuilt?.Invoke();

            if (cell.BuildingType != BuildingType.None)
            {
                OnBuiltBuilding(cell.BuildingType);
            }
            else if (cell.MergedBuildingType != MergedBuildingType.None)
            {
                OnBuiltMergedBuilding(cell.MergedBuildingType);
            }
            else if (cell.ExtraType != ExtraCardType.None)
            {
                OnBuiltExtra(cell.ExtraType);
            }
        }
        public void OnBuiltBuilding(BuildingType buildingType)
        {
            buildingAudio.PlayOneShotSfx(Configurations._configs.buildings.GetBuildSfx(), Configurations._configs.buildings.GetBuildSfxVolumeScale());
        }
        public void OnBuiltMergedBuilding(MergedBuildingType mergedBuildingType)
        {
            buildingAudio.PlayOneShotSfx(Configurations._configs.mergedBuildings.GetMergeSfx(), Configurations._configs.mergedBuildings.GetMergeSfxVolumeScale());
        }
        public void OnBuiltExtra(ExtraCardType extraType)
        {
            var extraCard = Configurations._configs.extraCards.GetCardByType(extraType);
            buildingAudio.PlayOneShotSfx(extraCard.GetBuildSfx(), extraCard.GetBuildSfxVolumeScale());
        }
        public void OnPlaced()
        {
            onPlaced?.Invoke();

            foreach (GameObject gameObject in activateWhenPlaced)
            {
                gameObject.SetActive(true);
            }

            PlayWorkingAnimation();
        }

        /// <summary>
        /// Unlike OnBuilt, only regular buildings get an upgrade sound; a cell holding just a
        /// merged type or an extra card fires onUpgraded silently.
        /// </summary>
        public void OnUpgraded(HexCell cell)
        {
            onUpgraded?.Invoke();
            if (cell.BuildingType != BuildingType.None)
            {
                buildingAudio.PlayOneShotSfx(Configurations._configs.buildings.GetUpgradeSfx(), Configurations._configs.buildings.GetUpgradeSfxVolumeScale());
            }
        }

        /// <summary>
        /// Passing true marks the sound active and not stopping. Passing false clears active and
        /// marks it stopping; if a clip is playing, it stops at once when stopDelay is 0, or after
        /// stopDelay seconds otherwise. Does nothing when no audio trigger is assigned.
        /// </summary>
        public void SetAnimationSfxState(bool state, float stopDelay = 0)
        {
            if (animationAudioTrigger == null)
                return;

            animationAudioTrigger.IsActive = state;
            animationAudioTrigger.IsStoping = !state;
            if (animationAudioTrigger.IsPlaying && !state)
            {
                if (stopDelay == 0)
                {
                    animationAudioTrigger.StopSFX();
                }
                else
                {
                    animationAudioTrigger.StopSFXDelayed(stopDelay);
                }
            }
        }
        /// <summary>
        /// Finishes a stop only when the trigger is already inactive or flagged as stopping; an
        /// active trigger that was not prepared keeps playing. PrepareAnimationSfxStop sets the
        /// stopping flag this check reads.
        /// </summary>
        public void StopAnimationSfxWhenBeforeStopped()
        {
            if (animationAudioTrigger == null)
                return;

            if (animationAudioTrigger.IsActive && !animationAudioTrigger.IsStoping)
                return;

            animationAudioTrigger.IsActive = false;
            if (animationAudioTrigger.IsPlaying)
            {
                animationAudioTrigger.StopSFX();
            }
        }

        public void PrepareAnimationSfxStop()
        {
            if (animationAudioTrigger == null)
                return;

            if(animationAudioTrigger.IsStoping)
                return;

            animationAudioTrigger.IsStoping = true;
        }

        /// <summary>
        /// With play false, the trigger manager branch is skipped, so stopping also goes through
        /// InitialWaitTime and waits the random delay. The activateWhileWorking objects switch
        /// immediately either way, even without an animator.
        /// </summary>
        public void PlayWorkingAnimation(bool play = true)
        {
            if (animator != null)
            {
                // animationStartDelay holds the minimum in x and the maximum in y; the random wait
                // between them staggers buildings so they do not animate in sync.
                var minMax = Configurations._configs.buildings.animationStartDelay;
                float waitSeconds = Helper.RandomRange(minMax.x, minMax.y);

                if (animatorTriggerManager && play)
                {
                    animatorTriggerManager.StartAnimator(animationId, waitSeconds);
                }
                else
                {
                    InitialWaitTime(waitSeconds, play);
                }
            }

            foreach (GameObject gameObject in activateWhileWorking)
            {
                gameObject.SetActive(play);
            }
        }

        private async Task InitialWaitTime(float delay, bool play)
        {
            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(delay));

            animator.SetBool(animationId, play);
        }

        public void PlayOneShotUi(AudioClip clip, float volumeScale = 1, float pitch = 1)
        {
            buildingAudio.PlayOneShotUi(clip, volumeScale, pitch);
        }

        public void PlayOneShotSfx(AudioClip clip, float volumeScale = 1)
        {
            buildingAudio.PlayOneShotSfx(clip, volumeScale);
        }
    }
}
