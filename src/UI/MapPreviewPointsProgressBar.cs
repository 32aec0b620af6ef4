/*
 * Gives a preview fraction only in Challenge mode, as points divided by the three-star ranking
 * value. All other modes give 0.
 */
using TerraScape.Gameplay;
using UnityEngine;

namespace TerraScape.UI
{
    public class MapPreviewPointsProgressBar : ProgressBar
    {
        public override float GetTargetProgressFromPoints(int points)
        {
            if (GameData.loadedData.GetCurrentGameMode() != GameMode.Challenge)
            {
                return 0;
            }

            var maxPoints = GameData.loadedData.challengeData.GetChallengeRankingValue(Configs.MapRanking.ranking3Star);

            return (float) points / maxPoints;
        }
    }
}
