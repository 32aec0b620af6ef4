/*
 * Objective counter that reads the local player's built-building statistics, as set in
 * BuildingCounterParameter: the building count, the summed overall points or the highest points,
 * for all types or one chosen type. Creation needs a running game and then the optional terra
 * condition when it is active, else the base rule. In highest-points mode progress only rises to
 * the best value seen.
 */
using System;
using MyBox;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using TerraScape.TickSystem;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class PlaceBuildingCounter : ObjectiveCounter
    {
        [SerializeField] private BuildingCounterParameter buildingCounterParameter;
        [SerializeField] private TerraCounterParamter optionalTerraMapParameter;
        

        public override bool CanCreate()
        {
            if (Game.currentGame == null) return false;

            if (optionalTerraMapParameter != null && optionalTerraMapParameter.Active)
            {
                return optionalTerraMapParameter.CanCreate();
            }

            return base.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            if (buildingCounterParameter.GetOption == Option.Any)
            {
                //All
                return GetAllBuildingPoints();
            }
            else
            {
                //Specific
                return GetSpecificBuildingPoints();
            }
        }

        /// <summary>
        /// In highest-points mode progress keeps the maximum seen, so a lower value cannot reduce
        /// it. For example, progress 40 stays 40 against a current 35, rises to 50 against 50, and
        /// 50 meets a requirement of 50. Other modes defer to the base check.
        /// </summary>
        public override bool ReachedCounter()
        {
            if (buildingCounterParameter.UseHighestPoints)
            {
                int count = GetCurrentValue();
                if (GetCurrentValue() > Progress)
                {
                    Progress = count;
                }
                return Progress >= RequiredAmount;
            }

            return base.ReachedCounter();
        }

        /// <summary>
        /// Uses the first entry matching the configured type. Overall points are checked first,
        /// then highest points, else the plain count. An empty list or no match gives 0.
        /// </summary>
        private int GetSpecificBuildingPoints()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            if (gameStats.builtBuildings.Count == 0)
            {
                return 0;
            }

            for (int i = 0; i < gameStats.builtBuildings.Count; i++)
            {
                if (gameStats.builtBuildings[i].buildingType == buildingCounterParameter.GetBuildingType)
                {
                    if (buildingCounterParameter.UseOverallPoints)
                    {
                        return gameStats.builtBuildings[i].overallPoints;
                    }
                    if (buildingCounterParameter.UseHighestPoints)
                    {
                        return gameStats.builtBuildings[i].highestPoints;
                    }
                    return gameStats.builtBuildings[i].count;
                }
            }

            return 0;
        }

        /// <summary>
        /// Count and overall modes add up every entry; highest mode keeps the largest single value.
        /// For example, highest points 10, 25 and 15 give 25, while overall points 10, 25 and 15
        /// sum to 50.
        /// </summary>
        private int GetAllBuildingPoints()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            if (gameStats.builtBuildings.Count == 0)
            {
                return 0;
            }

            int overallPoints = 0;

            if (buildingCounterParameter.UseCountAsPoints)
            {
                for (int i = 0; i < gameStats.builtBuildings.Count; i++)
                {
                    overallPoints += gameStats.builtBuildings[i].count;
                }
                return overallPoints;
            }
            else if (buildingCounterParameter.UseOverallPoints)
            {
                overallPoints = 0;
                for (int i = 0; i < gameStats.builtBuildings.Count; i++)
                {
                    overallPoints += gameStats.builtBuildings[i].overallPoints;
                }
                return overallPoints;
            }
            else
            {
                // The maximum starts at 0, so entries at or below zero leave the result at 0.
                overallPoints = 0;
                for (int i = 0; i < gameStats.builtBuildings.Count; i++)
                {
                    if (gameStats.builtBuildings[i].highestPoints > overallPoints)
                    {
                        overallPoints = gameStats.builtBuildings[i].highestPoints;
                    }
                }
                return overallPoints;
            }
        }
    }
}
