using System;
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;
using static TerraScape.Objectives.TerraCounterParamter;

namespace TerraScape.Objectives
{
    /// <summary>
    /// Counter settings for map objectives; they exist only in Free (Scape) mode, for any map or
    /// for one exact size, shape and landscape.
    /// </summary>
    [Serializable]
    public class TerraCounterParamter : CounterParameter
    {
        [SerializeField]
        private Option mapCounterType;

        /// <summary>
        /// Size, shape and landscape are used only when the counter type is Specific.
        /// </summary>
        [SerializeField]
        [MyBox.ConditionalField(nameof(mapCounterType), inverse: false, Option.Specific)] 
        public MapSize mapSize = MapSize.Medium;

        [SerializeField]
        [MyBox.ConditionalField(nameof(mapCounterType), inverse: false, Option.Specific)]
        public MapShape mapShape;

        [SerializeField]
        [MyBox.ConditionalField(nameof(mapCounterType), inverse: false, Option.Specific)]
        public LandscapeType landscape = LandscapeType.MixedLandscape;

        public override bool CanCreate()
        {
            //Only Show TerraScape in Scape mode
            if (GameData.loadedData.gameMode != GameMode.Free)
                return false;

            if (mapCounterType == Option.Any)
                return true;

            MapData mapData = GameData.loadedData.mapData;
            // All three must match the loaded map; one difference hides the objective.
            if (mapSize == mapData.mapSize && mapShape == mapData.mapShape && landscape == mapData.landscape)
                return true;

            return false;
        }
    }
}
