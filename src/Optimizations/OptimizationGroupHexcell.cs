/*
 * Builds one mesh-combine cluster per hex cell that holds props. When the group is active,
 * Initialize subscribes to the game's initialization-complete event. That event queues a coroutine
 * batch which waits a fixed update before GatherData scans the grid. GatherData filters cells by
 * feature and props and keeps the clusters that reach the optimizer's minimum combine count. It
 * optimizes them when optimizeOnStart is set and then reports the group as initialized to the
 * GameOptimizer. Renderer and decal toggles are applied across all kept clusters.
 */
using System.Collections.Generic;
using UnityEngine;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map;

namespace TerraScape.Optimizations
{
    [System.Serializable]
    public class OptimizationGroupHexcell : OptimizationGroup
    {
        [SerializeField]
        private HexCellFeature hexCellFeature;

        [SerializeField, Tooltip("Set to true if objects do not share the same material.")]
        private CombineHelper.CombineMethodType combineMethod;

        [SerializeField]
        private bool parentClusters;

        #region Initialization
        public OptimizationGroupHexcell() { }

        public OptimizationGroupHexcell(OptimizationGroupType optimizationGroupType)
        {
            this.optimizationGroupType = optimizationGroupType;
        }

        public override void Initialize(GameOptimizer gameOptimizer)
        {
            // Inactive groups skip base initialization and the subscription, so no start batch is
            // queued for them.
            if (!isActive)
            {
                return;
            }
            
            base.Initialize(gameOptimizer);

            Game.currentGame.onGameInitializationComplete += CreateStartBatch;
        }

        public void CreateStartBatch()
        {
            // The leading wait delays GatherData by at least one fixed update after game
            // initialization completes.
            var batchTasks = new List<BatchTask>
            {
                new WaitForFixedUpdateBatchTask(),
                new BatchBasicTask(GatherData, BatchOperation.BatchTaskType.WaitForFixedUpdate)
            };

            Batcher.AddBatchOperation(new BatchOperation(batchTasks, null, BatchOperation.BatchOperationExecutionType.Coroutine));
        }
        #endregion
        
        public override void GatherData()
        {
            HexCell[] cells = Game.currentGame.hexGrid.cells;

            for (int i = 0; i < cells.Length; i++)
            {
                // HexCellFeature.None disables the feature filter; otherwise only cells whose
                // FeatureType matches are clustered, so a group set to one feature skips every
                // cell with another feature.
                if (hexCellFeature != HexCellFeature.None && cells[i].FeatureType != hexCellFeature)
                {
                    continue;
                }

                if (cells[i].props == null || cells[i].props.Count == 0)
                {
                    continue;
                }

                //Create a combine cluster per cell
                CreateCluster(cells[i]);
            }

            if (optimizeOnStart)
            {
                Optimize();
            }

            IsInitialized = true;
            gameOptimizer.OnInitialzeGroup();
        }

        public override void Optimize()
        {
            for (int i = 0; i < optimizedObjects.Count; i++)
            {
                optimizedObjects[i].Optimize();
            }
        }

        public void SetMeshRenderer(bool state)
        {
            for (int i = 0; i < optimizedObjects.Count; i++)
            {
                ((OptimizedMeshCombineCluster)optimizedObjects[i]).SetMeshRenderer(state);
            }
        }

        public void SetDecals(bool state)
        {
            for (int i = 0; i < optimizedObjects.Count; i++)
            {
                ((OptimizedMeshCombineCluster)optimizedObjects[i]).SetDecalState(state);
            }
        }

        #region Cluster
        private void CreateCluster(HexCell hexCell)
        {
            // Passing true makes the cluster collect the cell's props of this group type
            // immediately, so the count check below sees them.
            OptimizedMeshCombineCluster cluster = new OptimizedMeshCombineCluster(gameOptimizer, hexCell.gameObject, optimizationGroupType, true);
            cluster.CombineMethod = combineMethod;
            cluster.IsStatic = isStatic;
            cluster.ClusterParent = parentClusters ? gameOptimizer.transform : null;

            // Cells with fewer combinable objects than MinMeshCombineAmount get no stored cluster;
            // for example, with a minimum of 3, a cell yielding 2 objects is dropped.
            if (cluster.GetMeshCombineObjects() != null && cluster.GetMeshCombineObjects().Count >= gameOptimizer.MinMeshCombineAmount)
            {
                optimizedObjects.Add(cluster);
            }
        }
        #endregion
    }
}
