using System.Collections.Generic;
using UnityEngine;
using TerraScape.Configs;
using TerraScape.Map;

namespace TerraScape.Optimizations
{
    /// <summary>
    /// Combines the props of one hex cell, or a provided object list, into a single mesh, and
    /// rebuilds it when the cell changes.
    /// </summary>
    [System.Serializable]
    public class OptimizedMeshCombineCluster : OptimizedObjectCluster
    {
        protected MeshCombineObject cluster;
        private MeshCombineObject nestedCluster;
        private BatchOperation batchOperation;

        protected List<MeshCombineObject> meshCombineObjects = new List<MeshCombineObject>();
        protected List<MeshCombineObject> nestedMeshCombineObjects = new List<MeshCombineObject>();
        protected string name = string.Empty;

        #region Properties
        /// <summary>
        /// Gets the name of this cluster.
        /// </summary>
        public string GetName => name;

        /// <summary>
        /// Returns true if the cluster contains more than one unique mesh/texture.
        /// </summary>
        public bool ContainsMixedMeshes { get; set; }

        /// <summary>
        /// Gets or sets true if the cluster is static.
        /// </summary>
        public bool IsStatic { get;  set; }

        /// <summary>
        /// Returns true if the cluster is optimizing.
        /// </summary>
        public bool IsOptimizing { get; protected set; }

        /// <summary>
        /// Returns true if the cluster gathers data in the next motion.
        /// </summary>
        public bool HasToGatherData { get; protected set; }

        /// <summary>
        /// Gets or sets the combine method.
        /// </summary>
        public CombineHelper.CombineMethodType CombineMethod { get; set; }

        /// <summary>
        /// Gets or sets the parent of this cluster.
        /// </summary>
        public Transform ClusterParent { get; set; }
        #endregion

        #region Initialization
        public OptimizedMeshCombineCluster() { }

        public OptimizedMeshCombineCluster(GameObject rootObject)
        {
            CombineMethod = CombineHelper.CombineMethodType.FastSingleMaterial;
            this.rootObject = rootObject;
        }

        /// <summary>
        /// Passing initialize as true requires rootObject to carry a HexCell, because GetData reads
        /// its props and callbacks.
        /// </summary>
        public OptimizedMeshCombineCluster(GameOptimizer gameOptimizer, GameObject rootObject, OptimizationGroupType optimizationGroupType, bool initialize)
        {
            CombineMethod = CombineHelper.CombineMethodType.FastSingleMaterial;
            this.gameOptimizer = gameOptimizer;
            this.rootObject = rootObject;
            OptimizationGroupType = optimizationGroupType;

            if (initialize)
            {
                GetData();
            }
        }
        #endregion

        private void GetData()
        {
            HexCell hexCell = GetRootObject.GetComponent<HexCell>();

            name = OptimizationGroupType.ToString() + " Cluster: " + hexCell.name;

            GetMeshCombineObjects(hexCell);

            // IsStatic is still false during constructor-time GetData, so the callbacks are
            // registered whenever the object count is high enough.
            if (!IsStatic && meshCombineObjects.Count >= gameOptimizer.MinMeshCombineAmount)
            {
                AddCallbacks(hexCell);
            }
        }

        private void GetMeshCombineObjects(HexCell hexCell)
        {
            for (int i = 0; i < hexCell.props.Count; i++)
            {
                if (hexCell.props[i] == null)
                {
                    continue;
                }

                BatchEntityHelper batchEntityHelper = hexCell.props[i].GetComponent<BatchEntityHelper>();

                if (batchEntityHelper != null)
                {
                    if (!batchEntityHelper.HasValidObjects())
                    {
                        continue;
                    }

                    if (batchEntityHelper.IsType(OptimizationGroupType))
                    {
                        // Only helpers tagged with this cluster's group type are collected, so one
                        // cell can feed clusters of several groups.
                        AddMeshCombineObjectRange(batchEntityHelper.GetMeshCombineObjects);
                    }
                }
            }
        }

        #region Mesh List
        /// <summary>
        /// Returns the list of MeshCombineObjects that are contained by this cluster.
        /// </summary>
        public List<MeshCombineObject> GetMeshCombineObjects()
        {
            return meshCombineObjects;
        }

        /// <summary>
        /// Returns the list of nested MeshCombineObjects that are contained by this cluster.
        /// </summary>
        public List<MeshCombineObject> GetNestedMeshCombineObjects()
        {
            return nestedMeshCombineObjects;
        }

        /// <summary>
        /// Add this MeshCombineObject to the list that will be combined into one cluter.
        /// </summary>
        public void AddMeshCombineObject(MeshCombineObject meshCombineObject)
        {
            meshCombineObjects.Add(meshCombineObject);
        }

        /// <summary>
        /// Add this range of MeshCombineObjects to the list that will be combined into one cluter.
        /// </summary>
        public void AddMeshCombineObjectRange(List<MeshCombineObject> meshCombineObjects)
        {
            this.meshCombineObjects.AddRange(meshCombineObjects);
        }

        public void AddNestedMeshCombineObjects(List<MeshCombineObject> range)
        {
            nestedMeshCombineObjects.AddRange(range);
        }
        #endregion

        /// <summary>
        /// Set the enabled state of the meshrendeners in this cluster.
        /// </summary>
        /// <param name="state">Enabled? If false, the mesh will not be rendererd.</param>
        public void SetMeshRenderer(bool state)
        {
            // Once combined, the cluster object is toggled; otherwise the individual renderers are
            // toggled.
            if (cluster != null)
            {
                if (cluster.gameObject.activeSelf != state)
                {
                    cluster.gameObject.SetActive(state);
                }
            }
            else
            {
                for (int i = 0; i < meshCombineObjects.Count; i++)
                {
                    if (meshCombineObjects[i] != null && meshCombineObjects[i].meshRenderer.enabled != state)
                    {
                        meshCombineObjects[i].meshRenderer.enabled = state;
                    }
                }
            }
        }

        public void SetDecalState(bool state)
        {
            for (int i = 0; i < meshCombineObjects.Count; i++)
            {
                if (meshCombineObjects[i] != null && meshCombineObjects[i].decal != null)
                {
                    meshCombineObjects[i].decal.SetActive(state);
                }
            }
        }

        public override void SetActiveState(bool state)
        {
            if (cluster != null)
            {
                cluster.meshRenderer.enabled = state;
            }
            else
            {
                for (int i = 0; i < meshCombineObjects.Count; i++)
                {
                    meshCombineObjects[i].meshRenderer.enabled = state;
                }
            }
        }

        public override void ShowOptimized(bool showOptimized)
        {
            if (!IsOptimized)
            {
                return;
            }

            if (cluster != null && cluster.gameObject != null)
            {
                cluster.gameObject.SetActive(showOptimized);
            }

            // Source renderers are shown exactly when the combined mesh is hidden, so the props
            // are never drawn twice.
            for (int i = 0; i < meshCombineObjects.Count; i++)
            {
                if (meshCombineObjects[i].meshRenderer != null)
                {
                    meshCombineObjects[i].meshRenderer.enabled = !showOptimized;
                }
            }
        }

        /// <summary>
        /// Called when the rootobject shows a valid and invalid preview.
        /// </summary>
        public virtual void OnPreviewChange(HexCell hexCell, bool showOptimized)
        {
            ShowOptimized(showOptimized);
        }

        /// <summary>
        /// Initialized a reoptimizaion..
        /// </summary>
        public virtual void StartReOptimization(HexCell hexCell)
        {
            if (IsOptimizing)
            {
                //optimization is already in progress.
                return;
            }

            CreateBatchOperation();
        }

        /// <summary>
        /// Gathers the objects of the cell again and reoptimizes the cluster.
        /// </summary>
        public virtual void OnAddProps(HexCell hexCell)
        {
            // The flag is set even during an optimization in progress, so the running batch
            // re-gathers the props in its cleanup step.
            HasToGatherData = true;

            if (!IsOptimizing)
            {
                CreateBatchOperation();
            }
        }

        /// <summary>
        /// Adds callback functions to check if changes have been made to cluster.
        /// </summary>
        private void AddCallbacks(HexCell hexCell)
        {
            hexCell.onPreview += OnPreviewChange;
            hexCell.onBuildingPlacement += StartReOptimization;
            hexCell.onMergedBuildingPlacement += OnAddProps;
            hexCell.onAddProps += OnAddProps;
        }

        /// <summary>
        /// Removes cluster callback functions.
        /// </summary>
        public void RemoveCallbacks()
        {
            // Static clusters return early here, matching the case where callbacks are treated as
            // never registered.
            if (rootObject == null || IsStatic)
            {
                return;
            }

            HexCell hexCell = GetRootObject.GetComponent<HexCell>();
            hexCell.onPreview -= OnPreviewChange;
            hexCell.onBuildingPlacement -= StartReOptimization;
            hexCell.onMergedBuildingPlacement -= OnAddProps;
            hexCell.onAddProps -= OnAddProps;
        }

        private void CreateBatchOperation()
        {
            // IsOptimizing is set first so further cell events while the batch waits do not queue
            // a second batch.
            IsOptimizing = true;

            // The old combined mesh is destroyed now and the source renderers shown again, so the
            // cell stays visible while the batch waits.
            Revert();

            List<BatchTask> batchTasks = new List<BatchTask>
            {
                //Wait for any pendinig changes to the cell to be done before cleaning up and optimizing.
                new WaitForFixedUpdateBatchTask(),
                new WaitForFixedUpdateBatchTask(), //Sometimes a wait for fixed update is to short.
                new WaitForFixedUpdateBatchTask(), //So, additional waits are added.
                new WaitForFixedUpdateBatchTask(),
                new WaitForFixedUpdateBatchTask(), //Other types of clusters, such as the biome clusters, do not require these waits.
                new BatchBasicTask(BatchCleanUp, BatchOperation.BatchTaskType.WaitForFixedUpdate),
                new BatchBasicTask(BatchOptimize, BatchOperation.BatchTaskType.WaitForFixedUpdate),
            };

            batchOperation = new BatchOperation(batchTasks, null, BatchOperation.BatchOperationExecutionType.Coroutine);
            Batcher.AddBatchOperation(batchOperation);
        }

        private void BatchCleanUp()
        {
            if (HasToGatherData)
            {
                // Re-gathering replaces the list completely, so props removed from the cell drop
                // out and none are added twice.
                meshCombineObjects.Clear();
                GetMeshCombineObjects(rootObject.GetComponent<HexCell>());
            }
            else
            {
                CleanUp();
            }
        }

        private void BatchOptimize()
        {
            if (HasToGatherData)
            {
                // After a re-gather the count may fall below the minimum, so the cluster may
                // remove itself before Optimize.
                TryRemove();
            }

            Optimize();
        }

        #region Optimizing
        public override void Optimize()
        {
            // Removed clusters (IsEmpty) stay empty for good; Optimize returns without combining
            // and IsOptimizing stays true.
            if(IsEmpty)
            {
                return;
            }

            CreateOptimizedCluster();

            // When combining produced no object, the flags stay in the "optimizing" state and a
            // retry is scheduled, so the success flags below are skipped.
            if(RetryBatching())
            {
                return;
            }
     
            ParentCluster();

            IsOptimized = true;
            HasToGatherData = false;
            IsOptimizing = false;
        }

        private void CreateOptimizedCluster()
        {
            //Combine into one cluster
            if (CombineMethod == CombineHelper.CombineMethodType.MultiMaterialCombine)
            {
                cluster = CombineHelper.CombineMixedMeshes(this);
            }
            else if (CombineMethod == CombineHelper.CombineMethodType.FastSingleMaterial)
            {
                cluster = CombineHelper.CombineMeshCluster(this);
            }
            else if(CombineMethod == CombineHelper.CombineMethodType.TransformCorrectionCombine)
            {
                cluster = CombineHelper.CombineMatrix(meshCombineObjects, GetName);
            }

            // Nested objects are combined only for static clusters with enough of them.
            if (IsStatic && nestedMeshCombineObjects.Count >= gameOptimizer.MinMeshCombineAmount)
            {
                nestedCluster = CombineHelper.CombineNestedMeshCluster(this);
            }
        }

        /// <summary>
        /// Retry optimizing if the cluster failed to spawn into a Gameobject.
        /// </summary>
        private bool RetryBatching()
        {
            if (cluster == null)
            {
                IsOptimized = false;
                HasToGatherData = false;
                IsOptimizing = true;

                // Reuses the current batch when it can restart; otherwise a fresh batch is built,
                // which itself reverts first.
                if (batchOperation != null && batchOperation.TryRestart())
                {
                    Debug.LogWarning("Restarting Batch Operation after previous fail");
                    Revert();
                }
                else
                {
                    Debug.LogWarning("Creating new Batch Operation after previous fail");
                    CreateBatchOperation();
                }

                return true; //retry.
            }

            return false;
        }

        private void ParentCluster()
        {
        }
        #endregion
        public override void CleanUp()
        {
            //Remove invalid objects.
            for (int i = meshCombineObjects.Count - 1; i >= 0; i--)
            {
                // Null entries and objects that fail IsValid are removed.
                if (meshCombineObjects[i] == null || !meshCombineObjects[i].IsValid())
                {
                    meshCombineObjects.RemoveAt(i);
                }
            }

            TryRemove();
        }

        /// <summary>
        /// Remove this cluster from view if it contains to little objects;
        /// </summary>
        public void TryRemove()
        {
            // Falling below MinMeshCombineAmount marks the cluster empty and unregisters it from
            // its group, so it is never optimized again.
            if (meshCombineObjects.Count < gameOptimizer.MinMeshCombineAmount)
            {
                IsEmpty = true;

                RemoveCallbacks();
                gameOptimizer.GetOptimizationGroupByType(OptimizationGroupType).RemoveOptimizedObject(this);
            }
        }

        public override void Revert()
        {
            //Destroy cluster again and return objects.
            if (IsOptimized)
            {
                ShowOptimized(false);

                if (cluster != null && cluster.gameObject != null)
                {
                    gameOptimizer.DestroyObject(cluster.gameObject);
                    cluster = null;
                }

                IsOptimized = false;
            }
        }
    }
}
