/*
 * Acts as a hint condition that holds once the local player has enough selectable buildings on
 * hand. With excludeKeep on, it adds up the per-entry counts of every non-Keep entry. With it off,
 * it compares the number of list entries instead. isExactAmount chooses equality over "at least".
 * Initialize marks the condition as waiting before running the base setup.
 */
using System.Collections.Generic;
using TerraScape.GameEvents;
using TerraScape.Gameplay;
using TerraScape.Configs;
using UnityEngine;

namespace TerraScape.HintSystem
{
    public class AnyBuildingOnHandHintCondition : HintCondition
    {
        [SerializeField]
        [Tooltip("if false: is exact or higher")]
        private bool isExactAmount;

        [SerializeField]
        private bool excludeKeep = true;

        [SerializeField]
        private int amount = 1;

        public override void Initialize(GameEvent gameEvent)
        {
            base.waitCondition = true;
            base.Initialize(gameEvent);
        }

        public override bool ConditionCheck()
        {
            if (Game.currentGame == null)
                return false;

            List<DeckBuilding> list = Game.currentGame.localPlayer.GetCurrentSelectableBuildings();
            // A null or empty list, a missing game, or CanComplete returning false all end at the
            // final return false.
            if (list != null && list.Count > 0 && CanComplete())
            {
                if (excludeKeep)
                {
                    int count = 0;

                    for (int i = 0; i < list.Count; i++)
                    {
                        // The counts of all non-keep entries are summed.
                        if (list[i].buildingType != BuildingType.Keep)
                            count += list[i].count;
                    }

                    // Example: two non-Keep entries with counts 2 and 1 give count 3, which meets
                    // amount 3 in either mode; a Keep entry adds nothing.
                    if (isExactAmount ? count == amount : count >= amount)
                        return true;
                }
                else
                {
                    // Here Keep entries are included and each entry counts once, whatever its
                    // count value.
                    if (isExactAmount ? list.Count == amount : list.Count >= amount)
                        return true;
                }
            }

            return false;
        }
    }
}
