using System;
using UnityEngine;

namespace TerraScape.TickSystem
{
    /// <summary>
    /// One tick rate: onTick is raised ticksPerSec times per second of game time, counted frame by
    /// frame, so a tick slower than the frame rate skips frames and a faster one ticks several
    /// times in one frame.
    /// </summary>
    [Serializable]
    public class CustomTick
    {
        [SerializeField] private TickType tickType;
        [SerializeField, Min(0.01f)] private float ticksPerSec = 1f;

        private float timer;

        public event Action onTick;

        public TickType GetTickType => tickType;
        public float GetTicksPerSec => ticksPerSec;

        public CustomTick()
        {
        }

        public CustomTick(TickType tickType, float ticksPerSec)
        {
            this.tickType = tickType;
            this.ticksPerSec = ticksPerSec;
        }

        /// <summary>
        /// Advances the tick by deltaTime seconds and raises onTick for every tick that is due.
        /// </summary>
        public void UpdateTick(float deltaTime)
        {
            float tickTime = 1f / Mathf.Max(ticksPerSec, 0.01f);
            timer += deltaTime;
            while (timer >= tickTime)
            {
                timer -= tickTime;
                onTick?.Invoke();
            }
        }
    }
}
