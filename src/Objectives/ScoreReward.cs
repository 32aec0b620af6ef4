/*
 * Acts as a positive objective reward. It shows the amount with the localized score label and adds
 * that many points to the current game on completion.
 */
using TerraScape.Loca;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class ScoreReward : ObjectiveReward
    {
        [SerializeField]
        private int amount = 100;

        private string scoreLocaID = "ui_score";

        private void Start()
        {
            base.IsPositive = true; 
            string score = LocaDB.Get(scoreLocaID, TerraScape.Settings.CurrentSettings.currentLanguage);
            // Example: amount 100 shows "100 " followed by the localized score word; GetAmount
            // uses the same text.
            GetRewardDisplayString = $"{amount.ToString()} {score}";
            GetAmount = GetRewardDisplayString;
        }

        protected override void OnComplete()
        {
            Gameplay.Game.currentGame.AddPoints(amount);
        }
    }
}
