/*
 * Acts as a negative objective reward. Start shows the amount followed by the localized score
 * label. On completion it adds amount to the score and then marks the GameEvent on the same object
 * as Failed.
 */
using TerraScape.GameEvents;
using TerraScape.Loca;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class ScorePenalty : ObjectiveReward
    {
        [SerializeField]
        private int amount = 100;

        private string scoreLocaID = "ui_score";

        private void Start()
        {
            base.IsPositive = false;
            string score = LocaDB.Get(scoreLocaID, TerraScape.Settings.CurrentSettings.currentLanguage);
            GetRewardDisplayString = $"{amount.ToString()} {score}";
            GetAmount = GetRewardDisplayString; 
        }

        protected override void OnComplete()
        {
            // AddPoints receives amount unchanged, so the sign of the configured value decides the
            // effect on the score.
            Gameplay.Game.currentGame.AddPoints(amount);

            // Needs a GameEvent component on the same GameObject, and must run after the points
            // are added.
            GetComponent<GameEvent>().GameEventState = GameEventState.Failed;
        }
    }
}
