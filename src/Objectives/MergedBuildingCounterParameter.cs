/*
 * Holds a counter's Option and, for Specific, the merged building type to track. Both values are
 * exposed read-only.
 */
using System;
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;
using static TerraScape.Objectives.MergedBuildingCounterParameter;

namespace TerraScape.Objectives
{
    [Serializable]
    public class MergedBuildingCounterParameter : CounterParameter
    {
        [SerializeField]
        private Option option;

        public Option GetOption => option;
        
        /// <summary>
        /// ConditionalField only hides this in the inspector; the stored value is still returned
        /// when option is not Specific.
        /// </summary>
        [SerializeField]
        [MyBox.ConditionalField(nameof(option), inverse: false, Option.Specific)]
        private MergedBuildingType mergedBuildingType;

        public MergedBuildingType GetMergedBuildingType => mergedBuildingType;
    }
}
