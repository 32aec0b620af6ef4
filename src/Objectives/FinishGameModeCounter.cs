/*
 * Adds one to progress, once, when the local player's game-over state is in a configured list of
 * end states. Initialize is overridden to skip the base snapshot, so LastValue stays at 0 until
 * the end state is seen. Creation depends only on the game-mode parameter.
 */
using System.Collections.Generic;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using TerraScape.Objectives;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class FinishGameModeCounter : ObjectiveCounter
    {
        [SerializeField] GameModeCounterParameter gameModeCounterParameter;
        [SerializeField] List<GameOverState> gameOverStates;

        /// <summary>
        /// Latches after the first match, so later calls do not add again.
        /// </summary>
        bool finished;

        public FinishGameModeCounter()
        {
            // Default list of end states, made up of the four multiplayer game-over states.
            gameOverStates = new List<GameOverState>
            {
                GameOverState.MPGameOver,
                GameOverState.MPCannotBuild,
                GameOverState.MPMapFull,
                GameOverState.MPWon
            };
        }

        public override bool CanCreate() {
            return gameModeCounterParameter.CanCreate();
        }

        public override ObjectiveCounter Initialize() {
            return this;
        }

        protected override int GetCurrentValue() {
            if (!finished && gameOverStates.Contains(Game.currentGame.localPlayer.GetGameOverState()))
            {
                finished = true;
                // Setting LastValue to the old progress makes the base ReachedCounter see a
                // difference of exactly one. With Progress 0, this returns 1 while LastValue is 0,
                // so Progress becomes 1.
                LastValue = Progress;
                return Progress + 1;
            }

            // After the latch, this returns Progress, which equals the LastValue stored on the
            // previous call, so no further change is added.
            return Progress;
        }
    }
}
