/*
 * Reports how many buildings the local player has demolished, either for one configured building
 * type or summed over all types, read from the player's game stats. The base counter turns changes
 * in this value into progress. Creation needs a running game; an active terra parameter then
 * decides alone, otherwise the base multiplayer check applies.
 */
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class DestroyBuildingCounter : ObjectiveCounter
    {
        [SerializeField] BuildingCounterParameter buildingCounterParameter;
        [SerializeField] TerraCounterParamter optionalTerraCounterParameter;
        public override bool CanCreate() {
            if (Game.currentGame == null)
                return false;

            // An active terra parameter decides alone, skipping the
            // multiplayer check.
            if (optionalTerraCounterParameter != null && optionalTerraCounterParameter.Active)
            {
                return optionalTerraCounterParameter.CanCreate();
            }

            return base.CanCreate();
        }

        protected override int GetCurrentValue() {
            // Option.Any sums every entry; any other option looks up only the configured building
            // type.
            if (buildingCounterParameter.GetOption == Option.Any)
                return GetAllDemolishedBuildings();
            return GetSpecificDemolishedBuilding();
        }

        /// <summary>
        /// Returns the count of the first stats entry whose type matches, or 0 when that type has
        /// no entry yet.
        /// </summary>
        private int GetSpecificDemolishedBuilding() {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();

            for (int i = 0; i < gameStats.demolishedBuildings.Count; i++) {
                if (gameStats.demolishedBuildings[i].buildingType == buildingCounterParameter.GetBuildingType) {
                    return gameStats.demolishedBuildings[i].count;
                }
            }

            return 0;
        }

        /// <summary>
        /// Entries with counts 2 and 3 give 5, and an empty list gives 0.
        /// </summary>
        private int GetAllDemolishedBuildings() {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            int count = 0;

            for (int i = 0; i < gameStats.demolishedBuildings.Count; i++) {
                count += gameStats.demolishedBuildings[i].count;
            }

            return count;
        }
    }
}
