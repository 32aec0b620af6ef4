/*
 * Holds the hex cell feature type chosen in the inspector for a counter and exposes it read-only
 * through GetHexCellFeature.
 */
using System;
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;

namespace TerraScape.Objectives
{
    [Serializable]
    public class FeatureCounterParameter : CounterParameter
    {
        [SerializeField]
        [Tooltip("None is currently not supported.")]
        private HexCellFeature destroyedFeatureType;

        public HexCellFeature GetHexCellFeature => destroyedFeatureType;
    }
}
