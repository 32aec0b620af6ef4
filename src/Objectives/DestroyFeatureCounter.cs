/*
 * Reports how many hex-cell features the local player has destroyed, either for one configured
 * feature type or summed over all types, read from the player's game stats. The base counter turns
 * changes in this value into progress. Creation needs a running game; an active terra parameter
 * then decides alone, otherwise the base multiplayer check applies.
 */
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class DestroyFeatureCounter : ObjectiveCounter
    {
        [SerializeField] FeatureCounterParameter featureCounterParameter;
        [SerializeField] TerraCounterParamter optionalTerraCounterParameter;
        public override bool CanCreate() {
            if (Game.currentGame == null)
                return false;

            if (optionalTerraCounterParameter != null && optionalTerraCounterParameter.Active)
            {
                return optionalTerraCounterParameter.CanCreate();
            }

            return base.CanCreate();
        }

        protected override int GetCurrentValue() {
            // HexCellFeature.Any selects the sum over every feature entry.
            if (featureCounterParameter.GetHexCellFeature == Configs.HexCellFeature.Any)
                return GetAny();
            return GetSpecific();
        }

        /// <summary>
        /// Returns the count of the first entry for the configured feature, or 0 when that feature
        /// has not been destroyed yet.
        /// </summary>
        private int GetSpecific() {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();

            for (int i = 0; i < gameStats.destroyedFeatures.Count; i++) {
                if (featureCounterParameter.GetHexCellFeature == gameStats.destroyedFeatures[i].featureType)
                    return gameStats.destroyedFeatures[i].count;
            }

            return 0;
        }

        /// <summary>
        /// Sums the counts of all entries; an empty list gives 0.
        /// </summary>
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
