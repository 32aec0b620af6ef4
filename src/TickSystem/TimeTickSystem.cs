using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.TickSystem
{
    /// <summary>
    /// Raises the custom ticks from the frame loop, so code that needs no per-frame update can run
    /// at a fixed rate instead; reachable through the static Instance once Awake has run.
    /// </summary>
    public class TimeTickSystem : MonoBehaviour
    {
        private static TimeTickSystem instance;
        public static TimeTickSystem Instance => instance;

        [SerializeField, Tooltip("One entry per tick type that is used.")]
        private List<CustomTick> customTicks = new List<CustomTick>()
        {
            new CustomTick(TickType.GlobalTick, 5f),
            new CustomTick(TickType.SECOND_TICK, 1f),
            new CustomTick(TickType.GETTER_10TPS, 10f),
            new CustomTick(TickType.GETTER_2TPS, 2f),
            new CustomTick(TickType.Unscaled, 20f)
        };

        private void Awake()
        {
            // Last instance to wake wins; the reference is kept after destroy, so late Remove calls
            // from objects destroyed with the scene still work.
            instance = this;
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            for (int i = 0; i < customTicks.Count; i++)
            {
                customTicks[i].UpdateTick(deltaTime);
            }
        }

        /// <summary>
        /// The tick of this type, or null (with an error) when none is set up.
        /// </summary>
        public CustomTick GetCustomTickByType(TickType tickType)
        {
            CustomTick customTick = customTicks.Find(x => x.GetTickType == tickType);
            if (customTick == null)
            {
                Debug.LogError("TimeTickSystem: no tick of type " + tickType + " is set up.");
            }
            return customTick;
        }

        /// <summary>
        /// Calls action on every tick of this type until it is removed.
        /// </summary>
        public void Add(TickType tickType, Action action)
        {
            CustomTick customTick = GetCustomTickByType(tickType);
            if (customTick != null)
            {
                customTick.onTick += action;
            }
        }

        public void Remove(TickType tickType, Action action)
        {
            CustomTick customTick = customTicks.Find(x => x.GetTickType == tickType);
            if (customTick != null)
            {
                customTick.onTick -= action;
            }
        }
    }
}
