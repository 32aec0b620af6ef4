/*
 * Derives deck progression numbers from the current map's deck progression settings: the point
 * threshold and card budget for each deck level, the level a point total reaches, and the progress
 * toward the next level. Thresholds and budgets run the same level loop, where a tiered lookup
 * picks each increment from the running point total, so every call recomputes from level 1. Small
 * hex helpers sit alongside: enum filters that split features from blockers by value, rotation
 * math on a twelve-step Rotation of 30 degrees per step, and a snapshot of each connected network
 * player.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MyBox;
using TerraScape.Configs;
using TerraScape.Networking;
using TerraScape.Utilities;

namespace TerraScape.Gameplay
{
    public static class GameHelper
    {
        /// <summary>
        /// Level 0 or below gives 0 and level 1 gives pointsPerDeck. Each later level grows the gap
        /// between thresholds by a tiered amount, so the thresholds rise faster and faster. With
        /// pointsPerDeck 10 and every lookup returning 5, level 2 is 10+15=25 and level 3 is
        /// 25+20=45.
        /// </summary>
        public static int GetDeckThreshholdForLevel(int level)
        {
            if (level > 0)
            {
                int currentPoints = Game.currentGame.currentMapInfo.deckProgression.pointsPerDeck;
                int additionalPoints = currentPoints;

                for (int i = 2; i <= level; i++)
                {
                    // The tier is chosen from the threshold reached so far, so a level's increment
                    // depends on the level before it.
                    int pointsToAdd = GetAdditionalPointsByThreshhold(currentPoints);
                    
                    additionalPoints += pointsToAdd;
                    currentPoints += additionalPoints;
                }
                
                return currentPoints;
            }
            return 0;
        }
        
        /// <summary>
        /// Runs the same point progression as GetDeckThreshholdForLevel only to choose each level's
        /// budget tier. With budgetPerDeck 3 and every budget lookup returning 1, level 3 gets a
        /// budget of 5.
        /// </summary>
        public static int GetDeckBudgetForLevel(int level)
        {
            if (level > 0)
            {
                int currentPoints = Game.currentGame.currentMapInfo.deckProgression.pointsPerDeck;
                int currentPointsToAdd = currentPoints;
                int currentBudget = Game.currentGame.currentMapInfo.deckProgression.budgetPerDeck;
                int additionalPoints;

                for (int i = 2; i <= level; i++)
                {
                    additionalPoints = GetAdditionalPointsByThreshhold(currentPoints);
                    int additionalBudget = GetAdditionalBudgetByThreshhold(currentPoints);
                    
                    currentPointsToAdd += additionalPoints;
                    currentPoints += currentPointsToAdd;
                    currentBudget += additionalBudget;
                }
                    
                return currentBudget;
            }
            return 0;
        }

        public static int GetAdditionalPointsByThreshhold(int threshhold)
        {
            return GetValueByThreshhold(Game.currentGame.currentMapInfo.deckProgression.deckThreshholds, threshhold);
        }
        
        public static int GetAdditionalBudgetByThreshhold(int threshhold)
        {
            return GetValueByThreshhold(Game.currentGame.currentMapInfo.deckProgression.budgetThreshholds, threshhold);
        }

        /// <summary>
        /// Sorts a copy in descending order on every call, so the input list can be in any order.
        /// It returns the tier with the largest threshhold at or below the value. With tiers {0:5,
        /// 50:8}, 45 gives 5 and 60 gives 8.
        /// </summary>
        private static int GetValueByThreshhold(List<Threshhold> threshholds, int threshhold)
        {
            List<Threshhold> ordered = threshholds.OrderByDescending(x => x.threshhold).ToList();

            for (int i = 0; i < ordered.Count; i++)
            {
                if (threshhold >= ordered[i].threshhold)
                {
                    return ordered[i].additionalPoints;
                }
            }

            // Reached when the list is empty or the value is below every tier. The budget lookup
            // falls back to pointsPerDeck here too.
            return Game.currentGame.currentMapInfo.deckProgression.pointsPerDeck;
        }

        /// <summary>
        /// Returns the fraction from 0 to 1 of the way between the threshold of the level below and
        /// the threshold of the current level. With thresholds 10 and 25, 18 points gives 8/15,
        /// about 0.53.
        /// </summary>
        public static float CalculateHighestDeckProgress(int points)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                return 0;
            }
            float returnValue = 0;

            if (points >= 0)
            { 
                int deckLevel = GetLevelFromPoints(points);
                int nextDeckThreshhold = GetDeckThreshholdForLevel(deckLevel);
                // For level 1 this is level 0, which gives 0, so progress starts from zero points.
                int previousDeckThreshhold = GetDeckThreshholdForLevel(deckLevel - 1);
                int deltaBetweenThreshholds = nextDeckThreshhold - previousDeckThreshhold;
                int overflowPoints = (points - previousDeckThreshhold);
                // Equal thresholds would divide by zero, so progress stays 0.
                if (deltaBetweenThreshholds != 0)
                {
                    float currentDelta = (float)overflowPoints / (float)deltaBetweenThreshholds;
                    returnValue = Mathf.Clamp(currentDelta, 0f, 1f);
                }
            }
            
            return returnValue;
        }

        public static List<HexCellFeature> GetHexCellFeatureEnums()
        {
            List<HexCellFeature> returnList = new List<HexCellFeature>();
            // None appears in both this list and the blocker list. Features are values under 100
            // and blockers are values from 100 up.
            foreach (HexCellFeature n in HexCellFeature.GetValues(typeof(HexCellFeature)))
            {
                if (n == HexCellFeature.None || (int)n < 100)
                {
                    returnList.Add(n);
                }
            }

            return returnList;
        }
        
        public static List<HexCellBiome> GetHexCellBiomeEnums()
        {
            List<HexCellBiome> returnList = new List<HexCellBiome>();
            foreach (HexCellBiome n in HexCellBiome.GetValues(typeof(HexCellBiome)))
            {
                if (n == HexCellBiome.None || (int)n < 100)
                {
                    returnList.Add(n);
                }
            }

            return returnList;
        }

        public static List<HexCellFeature> GetHexCellBlockerEnums()
        {
            List<HexCellFeature> returnList = new List<HexCellFeature>();
            foreach (HexCellFeature n in HexCellFeature.GetValues(typeof(HexCellFeature)))
            {
                if (n == HexCellFeature.None || (int)n > 99)
                {
                    returnList.Add(n);
                }
            }

            return returnList;
        }

        /// <summary>
        /// A null or unhandled step gives R0. Otherwise the random index is scaled so the result
        /// lands only on 60, 90 or 120 degree steps of the 30 degree Rotation scale.
        /// </summary>
        public static Rotation GetRandomRotation(RotationStep? buildingRotationStep)
        {
            Rotation random = Rotation.R0;
            if (buildingRotationStep != null)
            {
                switch (buildingRotationStep.Value)
                {
                    case RotationStep.Degree60:
                        random = (Rotation) (Helper.RandomRange(0, 6) * 2);
                        break;
                    case RotationStep.Degree90:
                        random = (Rotation) (Helper.RandomRange(0, 4) * 3);
                        break;
                    case RotationStep.Degree120:
                        random = (Rotation) (Helper.RandomRange(0, 3) * 4);
                        break;
                }
                
            }
            return random;
        }

        /// <summary>
        /// direction is scaled by the step size in 30 degree units. With an unhandled step, steps
        /// stays 0 and the rotation is unchanged.
        /// </summary>
        public static Rotation GetRotatedRotation(this Rotation currentRotation, int direction, RotationStep buildingRotationStep)
        {
            int steps = 0;
            switch (buildingRotationStep)
            {
                case RotationStep.Degree60: 
                    steps = 2;
                    break;
                case RotationStep.Degree90:
                    steps = 3;
                    break;
                case RotationStep.Degree120: 
                    steps = 4;
                    break;
            }
            
            // Adding 12 keeps the sum non-negative when direction is -1, because the largest step
            // is 4. For example, R0 turned -1 at Degree90 gives (0+12-3)%12 = R9, which is 270
            // degrees.
            return (Rotation) ((int)(currentRotation + (12 + direction * steps)) % 12);
        }

        public static int GetDegreeFromRotation(this Rotation rotation)
        {
            return (int) rotation * 30;
        }

        /// <summary>
        /// Turns a border asset's Y rotation back into the direction it was placed for: HexGrid
        /// spawns them at direction * 60 plus 120 (or 150) degrees to face the playable side.
        /// </summary>
        public static HexDirection GetDirectionFromRotation(this float rotationY)
        {
            // Flooring absorbs the extra 30 degrees of the 150 offset. Both 240 and 270 give step
            // 2.
            int steps = Mathf.FloorToInt((rotationY - 120f) / 60f);
            // The double modulo maps negative steps into 0 to 5. Step -1, from a rotation of 60,
            // gives direction 5.
            return (HexDirection) (((steps % 6) + 6) % 6);
        }
        
        public static Color RandomColor()
        {
            // The r, g and b channels of the generated color are passed in as hue, saturation and
            // value.
            Color random = Random.ColorHSV();
            return Color.HSVToRGB(random.r, random.g, random.b);
        }

        /// <summary>
        /// Returns the first level whose threshold is at least points, so 0 points gives level 1.
        /// Each test rebuilds that threshold from level 1, and the loop ends only once a threshold
        /// reaches points.
        /// </summary>
        public static int GetLevelFromPoints(int points)
        {
            if (points < 0)
            {
                return 0;
            }

            int level = 1;
            while (GetDeckThreshholdForLevel(level) < points)
            {
                level++;
            }

            return level;
        }
        
        /// <summary>
        /// Builds one PlayerData per connected player, in the order of connectedPlayers, from that
        /// player's current getters.
        /// </summary>
        public static List<PlayerData> GetPlayerDatas()
        {
            List<PlayerData> playersDataList = new List<PlayerData>();
            foreach(NetworkPlayer p in NetworkManager._networkManager.connectedPlayers)
            {
                playersDataList.Add(new PlayerData(p.GetPlayerId(), p.GetCurrentPoints(), p.GetPreviousDeckThreshhold(), p.GetCurrentMinimumPoints(), p.GetCurrentLevel(), p.GetCurrentKeepLevel(), p.GetPreviousKeepLevel(), p.GetCurrentSelectableBuildings(), p.GetCurrentSelectableExtraCards(), p.GetCurrentSelectableDeckTypes(), p.GetGameOverState(), p.GetDeckLevels(), p.GetNewlyUnlockedBuildings(), p.GetNewlyUnlockedDecks(), p.GetGameStats(), p.GetNotificationEntryData(), p.GetDeckDeterministics(), p.GetBuildingDeterministics(), p.GetObjectives()));
            }
            
            return playersDataList;
        }
    }
}
