/*
 * Border cliff group that waits until the game reports initialization complete. It then scans
 * every hex cell's border cliff objects, adds those whose BatchEntityHelper is tagged BorderCliff
 * to clusters, and initializes and optimizes them.
 */
using TerraScape.Gameplay;
using TerraScape.Map;
using UnityEngine;

namespace TerraScape.Optimizations
{
    [System.Serializable]
    public class OptimizationGroupBorderCliff : OptimizationGroupPropertyBlocks
    {
        public OptimizationGroupBorderCliff()
        {

        }

        public OptimizationGroupBorderCliff(OptimizationGroupType optimizationGroupType)
        {
            this.optimizationGroupType = optimizationGroupType;
        }

        public override void Initialize(GameOptimizer gameOptimizer)
        {
            // An inactive group returns before storing the optimizer or subscribing, so it never
            // gathers data.
            if (isActive == false)
                return;

            base.Initialize(gameOptimizer);

            // Data is gathered only after game initialization completes, when the hex grid cells
            // exist.
            Game.currentGame.onGameInitializationComplete += GatherData;
        }

        public override void GatherData()
        {
            HexCell[] hexCells = Game.currentGame.hexGrid.cells;

            for (int i = 0; i < hexCells.Length; i++)
            {
                for (int j = 0; j < hexCells[i].borderCliffs.Count; j++)
                {
                    // Cliff objects without a BatchEntityHelper are skipped.
                    BatchEntityHelper entityHelper = hexCells[i].borderCliffs[j].GetComponent<BatchEntityHelper>();

                    if (entityHelper != null)
                    {
                        if (entityHelper.IsType(OptimizationGroupType.BorderCliff))
                            AddMeshCombineObjectsToCluster(entityHelper);
                    }
                }
            }

            InitializeAndOptimizeCluster();
        }
    }
}
