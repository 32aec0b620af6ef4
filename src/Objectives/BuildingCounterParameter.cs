/*
 * Serializable counter settings that pick which built buildings to measure, either any type or one
 * specific type, and whether to read the count, the summed overall points or the highest points.
 */
using MyBox;
using TerraScape.Configs;
using UnityEngine;

namespace TerraScape.Objectives
{
    [System.Serializable]
    public class BuildingCounterParameter : CounterParameter
    {
        /// <summary>
        /// Each Use flag below compares countType to a single member, so exactly one of them is
        /// true.
        /// </summary>
        public enum CountType {Count, OverallPoints, HighestPoints,}
        
        [SerializeField] private Option option;
        [SerializeField, ConditionalField(nameof(option), false, Option.Specific)]
        private BuildingType buildingType;
        [SerializeField] private CountType countType;

        public Option GetOption => option;
        public BuildingType GetBuildingType => buildingType;
        public bool UseOverallPoints => countType == CountType.OverallPoints;
        public bool UseHighestPoints => countType == CountType.HighestPoints;
        public bool UseCountAsPoints => countType == CountType.Count;
        
        
    }
}
