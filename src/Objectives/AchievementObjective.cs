/*
 * Meta objective that sets its type to Achievement before running the base initialization.
 */
namespace TerraScape.Objectives
{
    public class AchievementObjective : MetaObjective
    {
        public override void Initialize()
        {
            objectiveType = Objectives.ObjectiveType.Achievement;
            base.Initialize();
        }
    }
}
