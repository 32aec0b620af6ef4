/*
 * Registers the object with GameOptimizer on Start and asks the returned cluster, if any, to
 * re-optimize both then and on destroy.
 */
using UnityEngine;

namespace TerraScape.Optimizations
{
    public class BatchTransitionHelper : BatchEntityHelper
    {
        OptimizedPropertyBlockCluster cluster;

        private void Start()
        {
            cluster = GameOptimizer.AddTransitionObject(this);
            cluster?.StartReOptimization(null);
        }

        private void OnDestroy()
        {
            cluster?.StartReOptimization(null);
        }

        public MeshCombineObject GetMeshCombineObject()
        {
            return meshCombineObjects[0];
        }
    }
}
