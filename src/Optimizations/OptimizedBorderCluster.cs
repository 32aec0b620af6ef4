/*
 * Mesh-combine cluster with no root object that only records its optimizer, group type and name,
 * so its objects are added through the add methods.
 */
using UnityEngine;
using TerraScape.Map;
using TerraScape.Configs;

namespace TerraScape.Optimizations
{
    [System.Serializable]
    public class OptimizedBorderCluster : OptimizedMeshCombineCluster
    {
        public OptimizedBorderCluster() { }

        public OptimizedBorderCluster(GameOptimizer gameOptimizer, OptimizationGroupType optimizationGroupType, string name)
        {
            this.gameOptimizer = gameOptimizer;
            OptimizationGroupType = optimizationGroupType;
            this.name = name;
        }
    }
}
