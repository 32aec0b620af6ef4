/*
 * Objective counter that counts one game start for the configured game mode. Its first value read
 * adds one to progress, and later reads return progress unchanged.
 */
using System;
using MyBox;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.GameEvents;
using TerraScape.TickSystem;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class StartGameModeCounter : ObjectiveCounter
    {
        [SerializeField] private GameModeCounterParameter gameModeCounterParameter;

        private bool started = false;


        public override bool CanCreate()
        {
            return gameModeCounterParameter.CanCreate();
        }

        /// <summary>
        /// Returns itself without calling base.Initialize().
        /// </summary>
        public override ObjectiveCounter Initialize()
        {
            return this;
        }

        protected override int GetCurrentValue()
        {
            // The started flag belongs to this instance, so each new counter adds exactly one.
            if (!started)
            {
                started = true;
                LastValue = Progress;
                return Progress + 1;
            }
            return Progress;
        }

        
    }
}
