using System;
using UnityEngine;

namespace TerraScape.Configs.Objectives
{
    /// <summary>
    /// The icon an objective shows: nothing, a completion mark (shown once completed), a check, or
    /// a medal star.
    /// </summary>
    public enum ObjectiveIconType
    {
        None = 0,
        Completion,
        Check,
        Star_Bronze,
        Star_Silver,
        Star_Gold
    }

    /// <summary>
    /// The sprite and colour of an icon type.
    /// </summary>
    [Serializable]
    public struct ObjectiveIconSetting
    {
        public ObjectiveIconType objectiveIconType;
        public Sprite icon;
        public Color iconColor;
    }
}
