/*
 * Serializable base for one kind of optimized scene object. It stores its type, inspector flags, a
 * list of clusters and the owning GameOptimizer, and leaves Optimize, OptimizeCluster and
 * GatherData empty for subclasses to fill. Initialize only records the optimizer, and
 * SetActiveState forwards the state to every cluster in the list.
 */
using System.Collections.Generic;
using TerraScape.Gameplay;
using UnityEngine;

namespace TerraScape.Optimizations
{
    [System.Serializable]
    public class OptimizationGroup
    {
        /// <summary>
        /// Only subclasses set this; GameOptimizer.OnInitialzeGroup reads it for each active group.
        /// </summary>
        public bool IsInitialized { get; protected set; }

        public OptimizationGroupType GetOptimizationGroupType => optimizationGroupType;

        [SerializeField]
        protected bool isActive;
        public bool IsActive
        {
            get => isActive;
            set => isActive = value;
        }

        [SerializeField]
        protected OptimizationGroupType optimizationGroupType;

        [SerializeField]
        protected bool isStatic;

        public int GetOptimizedObjectsCount => optimizedObjects.Count;

        /// <summary>
        /// Not serialized, so it starts empty and is filled at runtime.
        /// </summary>
        protected List<OptimizedObjectCluster> optimizedObjects = new List<OptimizedObjectCluster>();

        [SerializeField]
        protected bool optimizeOnStart = true;

        protected GameOptimizer gameOptimizer;

        public OptimizationGroup()
        {

        }

        public OptimizationGroup(OptimizationGroupType optimizationGroupType)
        {
            this.optimizationGroupType = optimizationGroupType;
        }

        public virtual void SetActiveState(bool state)
        {
            for (int i = 0; i < optimizedObjects.Count; i++)
            {
                optimizedObjects[i].SetActiveState(state);
            }
        }

        public virtual void Optimize()
        {
        }

        public virtual void OptimizeCluster(int index)
        {
        }

        public virtual void Initialize(GameOptimizer gameOptimizer)
        {
            this.gameOptimizer = gameOptimizer;
        }

        public virtual void GatherData()
        {

        }

        /// <summary>
        /// Removes the first matching cluster; a cluster not in the list is ignored by List.Remove.
        /// </summary>
        public virtual void RemoveOptimizedObject(OptimizedObjectCluster optimizedObjectCluster)
        {
            optimizedObjects.Remove(optimizedObjectCluster);
        }
    }
}
