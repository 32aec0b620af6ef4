/*
 * Displayed objective shown in the objective panel. It can be created only in a running game, and
 * then under the challenge map condition when that parameter is active, or otherwise under the
 * terra map condition.
 */
using TerraScape.GameEvents;

namespace TerraScape.Objectives
{
    public class DescriptiveMapGoalObjective : DisplayedObjective, ICanCreateGameEvent
    {
        [UnityEngine.SerializeField] private ChallengeMapCounterParameter challengeMapParameter;
        [UnityEngine.SerializeField] protected TerraCounterParamter terraCounterParamter;

        public override void Initialize()
        {
            ShowInObjectivePanel = true;
            base.Initialize();
        }

        public bool CanCreate()
        {
            if (Gameplay.Game.currentGame == null) return false;

            if (challengeMapParameter.Active)
            {
                return challengeMapParameter.CanCreate();
            }

            return terraCounterParamter.CanCreate();

        }
    }
}
