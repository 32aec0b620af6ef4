/*
 * Counts destroyed hex-cell features the same way as the destroy counter but inverts the outcome.
 * When the owning objective completes, its state is overwritten to Failed, so reaching the count
 * means failure. Initialize must run before completion can be caught, because it subscribes to the
 * sibling BaseObjective's onComplete. Creation needs a running game and then defers to the
 * challenge-map parameter whenever one is assigned, without checking whether it is active.
 */
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class DontDestroyFeatureCounter : ObjectiveCounter
    {
        [SerializeField] FeatureCounterParameter featureCounterParameter;
        [SerializeField] ChallengeMapCounterParameter challengeMapCounterParameter;

        /// <summary>
        /// The objective on the same GameObject, set in Initialize and later marked Failed by
        /// OnComplete.
        /// </summary>
        BaseObjective baseObjective;

        public override bool CanCreate() {
            if (Game.currentGame == null)
                return false;

            if (challengeMapCounterParameter != null)
            {
                return challengeMapCounterParameter.CanCreate();
            }

            return base.CanCreate();
        }

        public override ObjectiveCounter Initialize() {
            // Requires a BaseObjective on the same GameObject; without one, the subscription on
            // the next line throws a NullReferenceException.
            baseObjective = GetComponent<BaseObjective>();
            baseObjective.onComplete += OnComplete;
            return base.Initialize();
        }

        /// <summary>
        /// Runs from the objective's onComplete event and turns its completion into failure.
        /// </summary>
        private void OnComplete()
        {
            baseObjective.GameEventState = GameEventState.Failed;
        }

        protected override int GetCurrentValue() {
            if (featureCounterParameter.GetHexCellFeature == Configs.HexCellFeature.Any)
                return GetAny();
            return GetSpecific();
        }

        /// <summary>
        /// Returns the count of the first entry for the configured feature, or 0 when none has been
        /// destroyed.
        /// </summary>
        private int GetSpecific() {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();

            for (int i = 0; i < gameStats.destroyedFeatures.Count; i++) {
                if (featureCounterParameter.GetHexCellFeature == gameStats.destroyedFeatures[i].featureType)
                    return gameStats.destroyedFeatures[i].count;
            }

            return 0;
        }

        private int GetAny() {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            int count = 0;

            for (int i = 0; i < gameStats.destroyedFeatures.Count; i++) {
                count += gameStats.destroyedFeatures[i].count;
            }

            return count;
        }
    }
}
