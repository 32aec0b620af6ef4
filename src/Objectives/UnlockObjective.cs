/*
 * Meta objective that sets its type to Unlock before base initialization.
 */
namespace TerraScape.Objectives
{
    public class UnlockObjective : MetaObjective
    {
        public override void Initialize()
        {
            objectiveType = Objectives.ObjectiveType.Unlock;
            base.Initialize();
        }
    }
}
