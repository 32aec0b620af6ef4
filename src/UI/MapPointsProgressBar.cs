/*
 * Turns map points into a bar fraction against the current game mode's goal. Free mode uses the
 * map's three-star points, Challenge the three-star ranking value and Multiplayer the map goal.
 * Any other mode gives 0.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class MapPointsProgressBar : ProgressBar
    {
        public override float GetTargetProgressFromPoints(int points)
        {
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                int maxPoints = Game.currentGame.currentMapInfo.threeStarMapPoints;
                // 150 of 300 points give 0.5. The result is not clamped, so 450 gives 1.5.
                return (float) points / maxPoints;
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                var maxPoints = GameData.loadedData.challengeData.GetChallengeRankingValue(MapRanking.ranking3Star);
                return (float) points / maxPoints;
            }

            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Multiplayer)
            {
                int maxPoints = Game.currentGame.currentMapInfo.multiplayerMapGoal;
                return (float) points / maxPoints;
            }
            
            return 0;
        }
    }
}
