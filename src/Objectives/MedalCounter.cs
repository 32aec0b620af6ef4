/*
 * Gives one point of progress when the local player's highest medal value first equals a
 * configured ranking, or tracks the raw highest medal value when the ranking is None. Initialize
 * skips the base snapshot: it seeds LastValue from the current highest medal, marks the medal as
 * reached if that value is already at or above the target, and makes the counter additive-only.
 * With keepLevelOne set, no change is reported once the keep level is above one.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class MedalCounter : ObjectiveCounter
    {
        [SerializeField] MapRanking mapRanking;
        [SerializeField] bool keepLevelOne = false;
        
        [SerializeField] TerraCounterParamter optionalTerraCounterParameter;
        [SerializeField] ChallengeMapCounterParameter optionalChallengeMapParameter;

        bool reachedMedal;

        public override ObjectiveCounter Initialize() {
            LastValue = Game.currentGame.localPlayer.GetGameStats().highestMedalValue;
            reachedMedal = LastValue >= (int)mapRanking;
            OnlyAdditive = true;
            return this;
        }

        public override bool CanCreate() {
            if (Game.currentGame == null)
                return false;

            if(optionalTerraCounterParameter != null && optionalTerraCounterParameter.Active)
            {
                return optionalTerraCounterParameter.CanCreate();
            }

            if(optionalChallengeMapParameter != null && optionalChallengeMapParameter.Active)
            {
                return optionalChallengeMapParameter.CanCreate();
            }

            return base.CanCreate();
        }

        protected override int GetCurrentValue() {
            // Returning LastValue gives a zero difference in the base ReachedCounter, so progress
            // stays frozen.
            if (keepLevelOne && Game.currentGame.localPlayer.GetCurrentKeepLevel() > 1)
            {
                return LastValue;
            }

            if (mapRanking == MapRanking.None)
                return Game.currentGame.localPlayer.GetGameStats().highestMedalValue;

            int curMedal = Game.currentGame.localPlayer.GetGameStats().highestMedalValue;

            // The check is equality, not at-least. For example, with target 2 and LastValue 0, a
            // medal value of 2 returns 1 and Progress rises by one. reachedMedal then latches, so
            // the medal never counts again.
            if(!reachedMedal && curMedal == (int)mapRanking)
            {
                reachedMedal = true;
                return LastValue + 1;
            }

            return LastValue;
        }
    }
}
