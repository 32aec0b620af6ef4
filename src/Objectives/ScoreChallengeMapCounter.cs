/*
 * Objective counter for challenge maps, created only in a running game where the challenge
 * condition passes. It tracks one value: the deck parameter's card count when that is active,
 * otherwise building statistics when the building parameter is active, otherwise the local
 * player's current points. The building path applies the count, overall-point and highest-point
 * rules, and editor validation keeps the challenge condition on and at most one optional parameter
 * active.
 */
using MyBox;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using TerraScape.TickSystem;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class ScoreChallengeMapCounter : ObjectiveCounter
    {
        /// <summary>
        /// OnValidate always forces this condition active, and it alone decides creation.
        /// </summary>
        [SerializeField] private ChallengeMapCounterParameter challengeMapParameter;
        [SerializeField] private DeckCounterParameter optionalDeckCounterParameter;
        [SerializeField] private BuildingCounterParameter optionalBuildingCounterParameter;

        
        public override bool CanCreate()
        {
            if (Game.currentGame == null) return false;

            return challengeMapParameter.CanCreate();
        }

        protected override int GetCurrentValue()
        {
            // The deck parameter takes precedence over buildings. With neither active, the score
            // itself is the value; for example, a player on 340 points reports 340.
            if (optionalDeckCounterParameter.Active)
            {
                if (optionalDeckCounterParameter.GetOption == DeckCounterParameter.DeckCounterType.Normal)
                {
                    //All points
                    return optionalDeckCounterParameter.GetNormalCardCount();
                }
                else
                {
                    //Specific points
                    return optionalDeckCounterParameter.GetSpecialCardCount();
                }
            }
            else if (optionalBuildingCounterParameter.Active)
            {
                return GetBuildingCount();
            }
            else
            {
                return Game.currentGame.localPlayer.GetCurrentPoints();
            }
        }

        /// <summary>
        /// Option Any aggregates over all building types; any other option reads only the
        /// configured type.
        /// </summary>
        private int GetBuildingCount()
        {
            if (optionalBuildingCounterParameter.GetOption == Option.Any)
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
        /// The first entry of the configured type wins. Overall points are checked before highest
        /// points, with the plain count as fallback. It returns 0 for an empty list or no match.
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
                if (gameStats.builtBuildings[i].buildingType == optionalBuildingCounterParameter.GetBuildingType)
                {
                    if (optionalBuildingCounterParameter.UseOverallPoints)
                    {
                        return gameStats.builtBuildings[i].overallPoints;
                    }
                    if (optionalBuildingCounterParameter.UseHighestPoints)
                    {
                        return gameStats.builtBuildings[i].highestPoints;
                    }
                    return gameStats.builtBuildings[i].count;
                }
            }

            return 0;
        }
        
        /// <summary>
        /// Count and overall modes add up every entry, while highest mode keeps the single largest
        /// value. For example, counts 1, 4 and 2 sum to 7, and highest points 8, 12 and 5 give 12.
        /// </summary>
        private int GetAllBuildingPoints()
        {
            GameStats gameStats = Game.currentGame.localPlayer.GetGameStats();
            if (gameStats.builtBuildings.Count == 0)
            {
                return 0;
            }

            int overallPoints = 0;

            if (optionalBuildingCounterParameter.UseCountAsPoints)
            {
                for (int i = 0; i < gameStats.builtBuildings.Count; i++)
                {
                    overallPoints += gameStats.builtBuildings[i].count;
                }
                return overallPoints;
            }
            else if (optionalBuildingCounterParameter.UseOverallPoints)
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
                // Starting at 0 means entries at or below zero leave the result at 0.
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
        

        /// <summary>
        /// Editor validation forces the challenge condition active. An active deck parameter
        /// switches buildings off; otherwise an active building parameter switches the deck off, so
        /// the deck wins when both were set.
        /// </summary>
        private void OnValidate()
        {
            if (challengeMapParameter != null)
            {
                if (!challengeMapParameter.Active)
                {
                    challengeMapParameter.Active = true;
                }
            }

            if (optionalDeckCounterParameter != null && optionalDeckCounterParameter.Active)
            {
                optionalBuildingCounterParameter.Active = false;
            }
            else if (optionalBuildingCounterParameter != null && optionalBuildingCounterParameter.Active)
            {
                optionalDeckCounterParameter.Active = false;
            }
        }
    }
}
