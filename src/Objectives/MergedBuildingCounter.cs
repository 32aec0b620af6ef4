/*
 * Objective counter that measures merged buildings built by the local player, either summed over
 * all merged types or read for one configured type. Creation needs a running game and is then
 * decided by the terra condition, else the challenge condition, else the base rule, checked in
 * that order. Editor validation keeps the merged parameter active and at most one optional map
 * condition enabled.
 */
using MyBox;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using TerraScape.TickSystem;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class MergedBuildingCounter : ObjectiveCounter
    {
        [SerializeField] private MergedBuildingCounterParameter mergedBuildingParameter;
        [SerializeField] private TerraCounterParamter optionalTerraCounterParameter;
        [SerializeField] private ChallengeMapCounterParameter optionalChallengeMapParameter;


        public override bool CanCreate()
        {
            if (Game.currentGame == null) return false;

            // If both optional conditions were active, terra would win; OnValidate switches one of
            // them off in the editor.
            if (optionalTerraCounterParameter != null && optionalTerraCounterParameter.Active)
            {
                return optionalTerraCounterParameter.CanCreate();
            }

            if (optionalChallengeMapParameter != null && optionalChallengeMapParameter.Active)
            {
                return optionalChallengeMapParameter.CanCreate();
            }

            return base.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            if (mergedBuildingParameter.GetOption == Option.Any)
            {
                //All points
                return GetAllMergedBuildingsCount();
            }
            else
            {
                //Specific points
                return GetSpecificMergedBuildingCount();
            }
        }

        /// <summary>
        /// Sums count over every merged entry; for example, entries with counts 2 and 3 give 5.
        /// Without a game or a local player the result is 0.
        /// </summary>
        private int GetAllMergedBuildingsCount()
        {
            int count = 0;
            if (Game.currentGame != null && Game.currentGame.localPlayer != null)
            {
                GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
                for (int i = 0; i < gameStats.builtMergedBuildings.Count; i++)
                {
                    count += gameStats.builtMergedBuildings[i].count;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the count of the first entry whose type matches the configured merged type. It
        /// returns 0 when there is no game, no player or no match.
        /// </summary>
        private int GetSpecificMergedBuildingCount()
        {
            if (Game.currentGame != null && Game.currentGame.localPlayer != null)
            {
                GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
                for (int i = 0; i < gameStats.builtMergedBuildings.Count; i++)
                {
                    if (gameStats.builtMergedBuildings[i].buildingType == mergedBuildingParameter.GetMergedBuildingType)
                    {
                        return gameStats.builtMergedBuildings[i].count;
                    }
                }
            }
            return 0;            
        }

        /// <summary>
        /// Editor validation forces the merged parameter active. If terra is active the challenge
        /// condition is switched off; otherwise an active challenge condition switches terra off.
        /// Terra therefore wins when both were on.
        /// </summary>
        private void OnValidate()
        {
            if (mergedBuildingParameter != null)
            {
                if (!mergedBuildingParameter.Active)
                {
                    mergedBuildingParameter.Active = true;
                }
            }

            if (optionalTerraCounterParameter != null && optionalTerraCounterParameter.Active)
            {
                optionalChallengeMapParameter.Active = false;
            }
            else if (optionalChallengeMapParameter != null && optionalChallengeMapParameter.Active)
            {
                optionalTerraCounterParameter.Active = false;
            }
        }
    }
}
