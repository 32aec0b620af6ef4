/*
 * Map goal requirement that registers itself with GlobalObjectiveManager during initialization. On
 * completion, a non-winning requirement marks itself Completed, while a winning requirement asks
 * for the map rating once no winning requirement remains active.
 */
using TerraScape.GameEvents;
using UnityEngine;

namespace TerraScape.Objectives
{
    public class MapGoalRequirementObjective : MapGoalObjective
    {
        [SerializeField] private MapGoalRequirementType mapGoalRequirementType = MapGoalRequirementType.Win;
        public MapGoalRequirementType MapGoalRequirementType => mapGoalRequirementType;

        public override void Initialize()
        {
            ShowInObjectivePanel = true;
            base.Initialize();
            GlobalObjectiveManager.AddMapGoalRequirement(this);
        }

        public override void OnComplete()
        {
            base.OnComplete();
            
            // Non-Win requirements set their state to Completed and refresh the panel element. Win
            // requirements skip this and only try to open the rating when none stays active.
            if (MapGoalRequirementType != MapGoalRequirementType.Win)
            {
                GameEventState = GameEventState.Completed;
                UpdateUiElement();
            }
            else if (MapGoalRequirementType == MapGoalRequirementType.Win)
            {
                if (GlobalObjectiveManager.HasActiveWinningRequirement() == false)
                {
                    GlobalObjectiveManager.TryOpenMapRating();
                }
            }
        }
    }
}
