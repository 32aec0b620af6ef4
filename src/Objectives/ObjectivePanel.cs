/*
 * Hosts objective entries in a panel. It instantiates objective, requirement and highscore prefabs
 * into two containers, activating its content the first time an entry is added and rebuilding
 * layout. Highscore entries share the requirement container. UpdateLayout merges repeated requests
 * into one rebuild at the end of the frame. The two DestroyOnCompletion queries read the prefabs'
 * UiObjective setting, so callers can know in advance whether an entry removes itself.
 */
using TerraScape.UI;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class ObjectivePanel : Panel
    {
        [SerializeField]
        private GameObject mapRequirementPrefab;
        [SerializeField]
        private GameObject mapObjectivePrefab;
        [SerializeField]
        private GameObject highscoreObjectivePrefab;

        [SerializeField]
        private Transform mapRequirementContainer;
        [SerializeField]
        private Transform mapObjectiveContainer;

        /// <summary>
        /// Stays true while a deferred rebuild is pending, which blocks further scheduling until
        /// the callback clears it.
        /// </summary>
        private bool rebuildingLayout;

        private void Awake()
        {
            // Content starts hidden until the first entry is created.
            ActivateContent(activate: false);
        }

        /// <summary>
        /// Every UiObjective layout change calls this, so many calls in one frame lead to a single
        /// deferred rebuild.
        /// </summary>
        public void UpdateLayout()
        {
            if(!rebuildingLayout)
            {
                rebuildingLayout = true;
                RebuildLayoutAtEndOfFrame(
                    () =>
                    {
                        rebuildingLayout = false;
                    }
                    );
            }
        }

        public UiObjective CreateObjective()
        {
            GameObject objective = Instantiate(mapObjectivePrefab, mapObjectiveContainer);
            SetState(true);
            RebuildLayout();

            return objective.GetComponent<UiObjective>();
        }

        public UiObjective CreateRequirement()
        {
            GameObject requirement = Instantiate(mapRequirementPrefab, mapRequirementContainer);
            SetState(true);
            RebuildLayout();

            return requirement.GetComponent<UiObjective>();
        }

        public UiObjective CreateHighscore()
        {
            GameObject requirement = Instantiate(highscoreObjectivePrefab, mapRequirementContainer);
            SetState(true);
            RebuildLayout();

            return requirement.GetComponent<UiObjective>();
        }

        public bool IsMapRequirementDestroyOnCompletion()
        {
            return mapRequirementPrefab.GetComponent<UiObjective>().DestroyOnCompletionOrFailed;
        }

        public bool IsMapObjectiveDestroyOnCompletion()
        {
            return mapObjectivePrefab.GetComponent<UiObjective>().DestroyOnCompletionOrFailed;
        }

        /// <summary>
        /// Only acts while the panel is inactive; callers here always pass true, so the panel never
        /// hides itself through this method.
        /// </summary>
        private void SetState(bool state)
        {
            if(!isActive)
                ActivateContent(state);
        }
    }
}
