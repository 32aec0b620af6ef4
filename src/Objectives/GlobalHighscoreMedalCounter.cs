/*
 * Sums the ranking values of every stored terra highscore and challenge entry, so the total grows
 * as rankings rise. The base counter converts changes in that total into progress. The highscore
 * data is captured in Initialize, which must run before any value is read. Creation needs a
 * running game plus the base multiplayer check.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;

namespace TerraScape.Objectives
{
    public class GlobalHighscoreMedalCounter : ObjectiveCounter
    {
        HighscoreData highscore;

        public override bool CanCreate() {
            if (Game.currentGame == null)
                return false;
            return base.CanCreate();
        }

        public override ObjectiveCounter Initialize() {
            highscore = GameManager.highscores;
            return base.Initialize();
        }

        protected override int GetCurrentValue() {
            return GetTerraCount() + GetChallengeCount();
        }

        private int GetChallengeCount()
        {
            int count = 0;

            for(int i = 0; i < highscore.challengeDatas.Count; i++)
            {
                // Each entry adds the integer value of its ranking enum, not a count of one.
                count += (int)highscore.challengeDatas[i].ranking;
            }

            return count;
        }

        private int GetTerraCount()
        {
            int count = 0;

            for (int i = 0; i < highscore.highscoreDatas.Count; i++)
            {
                count += (int)highscore.highscoreDatas[i].ranking;
            }

            return count;
        }
    }
}
