using System;

namespace TerraScape.Objectives
{
    //! --------------------- Objective Data Types defined here --------------------- 

    /// <summary>
    /// Type of the Objective.
    /// Is asked by e.g. the ObjectiveManager.
    /// </summary>
    public enum ObjectiveType
    {
        /// <summary>
        /// None is the default for an objective without a type.
        /// </summary>
        None,
        MapGoal,
        Quest,
        Achievement,
        Unlock,
        MapRequirement,
        Descriptive,
        Highscore
    }


    /// <summary>
    /// Option whether specific set of pcards was used or not.
    /// </summary>
    public enum Option
    {
        /// <summary>
        /// Any is the default, so no particular card set is required.
        /// </summary>
        Any,
        Specific
    }


    /// <summary>
    /// Option whether to win or lose a specific 
    /// </summary>
    public enum MapGoalRequirementType
    {
        Win, Lose
    }


}
