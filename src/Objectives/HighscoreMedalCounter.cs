/*
 * Counts stored map rankings at or above a configured medal level from terra highscores, challenge
 * maps or both, and keeps Progress equal to that count. It refreshes in Initialize and on the
 * highscore data's new-medal event. ReachedCounter only compares, never accumulating changes. The
 * subscription made in Initialize is removed in OnDestroy, which uses the highscore reference set
 * there.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class HighscoreMedalCounter : ObjectiveCounter
    {
        [SerializeField] MapRanking mapRanking = MapRanking.ranking1Star;

        [SerializeField] TerraCounterParamter optionalTerraCounterParameter;
        [SerializeField] ChallengeMapCounterParameter optionalChallengeMapParameter;

        HighscoreData highscore;

        public override ObjectiveCounter Initialize() {
            highscore = GameManager.highscores;
            highscore.onAddNewMedal += OnAddNewMedal;

            // Progress is set directly here, so the count is correct before any medal event fires.
            Progress = GetCurrentValue();
            return base.Initialize();
        }

        private void OnDestroy() {
            highscore.onAddNewMedal -= OnAddNewMedal;
        }

        public override bool CanCreate() {
            // The terra parameter takes precedence when both parameters are active.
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

        public override bool ReachedCounter() {
            return Progress >= requiredAmount;
        }

        void OnAddNewMedal() {
            Progress = GetCurrentValue();
        }

        /// <summary>
        /// With neither parameter active, both sources are summed. For example, two terra maps and
        /// one challenge map at or above the level give 3.
        /// </summary>
        protected override int GetCurrentValue() {
            if (optionalTerraCounterParameter.Active)
                return GetTerraCount();
            if (optionalChallengeMapParameter.Active)
                return GetChallengeCount();
            return GetChallengeCount() + GetTerraCount();
        }

        private int GetChallengeCount() {
            int count = 0;

            for (int i = 0; i < highscore.challengeDatas.Count; i++) {
                // The comparison follows enum order, so each ranking at or above mapRanking counts
                // once.
                if (highscore.challengeDatas[i].ranking >= mapRanking)
                    count++;
            }

            return count;
        }

        private int GetTerraCount() {
            int count = 0;

            for (int i = 0; i < highscore.highscoreDatas.Count; i++) {
                if (highscore.highscoreDatas[i].ranking >= mapRanking)
                    count++;
            }

            return count;
        }
    }
}
