using TerraScape.GameEvents;
using TerraScape.Gameplay;
using TerraScape.UI;
using UnityEngine;

namespace TerraScape.HintSystem
{
    /// <summary>
    /// A hint's game event: once the local game has started it sets up the hint conditions beside
    /// it, and when one of them holds it completes and its tutorial panel shows the hint.
    /// </summary>
    public class TutorialHint : GameEvent
    {
        [SerializeField]
        private TutorialPanel tutorialPanel;

        private void Start()
        {
            Game.currentGame.onLateStartLocalGame += Initialize;
        }

        public override void Initialize()
        {
            base.Initialize();

            GameEventState = GameEventState.Initialized;

            foreach (HintCondition hintCondition in GetComponents<HintCondition>())
            {
                hintCondition.Initialize(this);
            }
        }

        public override void OnComplete()
        {
            base.OnComplete();
            tutorialPanel.ShowTutorial();
        }
    }
}
