/*
 * Declares UI enums and one serializable struct: console history and view states, building button
 * layouts, dialog types and answers, tooltip hide rules, quality frames, points label kinds and
 * toolbar influence types.
 */
using System;
using TerraScape.Configs;
using UnityEngine;
namespace TerraScape.UI
{
    public enum ConsoleHistoryNavigation
    {
        next,
        prev
    }

    public enum ConsoleView
    {
        inactive,
        singleLine,
        full
    }
    // BuildingButton
    [Serializable]
    enum BuildingButtonType
    {
        /// <summary>
        /// BuildingButtonType has no access modifier, so it is internal to its assembly.
        /// </summary>
        TextAndIcon,
        Text,
        Icon,
    }

    // Dialog.cs
    public enum DialogOption
    {
        Positive, Negative, Ok
    }

    public enum DialogType
    {
        YesNo, Ok, Input
    }
    // END - Dialog.cs


    // TooltipManager.cs

    public enum HideCondition
    {
        TimeBased, InteractionBased, TimeAndInteractionBased
    }


    // Knowledgebase


    [System.Serializable]
    public struct QualityFrame
    {
        /// <summary>
        /// Links a building value to the frame GameObject shown for it.
        /// </summary>
        public BuildingValue buildingValue;
        public GameObject frame;
    }

    public enum PointsLabelBuildingType
    {
        Building, MergedBuilding
    }

    // ToolBar
    public enum InfluenceType
    {
        Building,
        Feature,
        Biome,
        MergedBuilding,
        DeckBuilding
    }
}
