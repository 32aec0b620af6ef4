using UnityEngine;

namespace TerraScape.Optimizations
{
    /// <summary>
    /// Base for optimizable groups of objects; subclasses override the lifecycle hooks, which do
    /// nothing by default.
    /// </summary>
    [System.Serializable]
    public class OptimizedObjectCluster
    {
        protected string optimizedType = string.Empty;

        protected GameObject rootObject;

        protected GameOptimizer gameOptimizer;

        #region Properties
        public GameObject GetRootObject => rootObject;

        public string GetOptimizedType => optimizedType;

        public bool IsOptimized { get; protected set; }

        public OptimizationGroupType OptimizationGroupType { get; set; }

        /// <summary>
        /// Gets or sets if this cluster is empty.
        /// </summary>
        public bool IsEmpty { get; protected set; }
        #endregion

        public OptimizedObjectCluster() { }

        /// <summary>
        /// GatherData is called inside the constructor, so overrides run before the subclass
        /// constructor body has set its own fields.
        /// </summary>
        public OptimizedObjectCluster(GameOptimizer gameOptimizer, GameObject rootObject, string optimizedType)
        {
            this.gameOptimizer = gameOptimizer;
            this.rootObject = rootObject;
            this.optimizedType = optimizedType;
            GatherData();
        }

        public virtual void GatherData() { }

        /// <summary>
        /// Enable or disable the root object.
        /// </summary>
        public virtual void SetActiveState(bool state)
        {
            // SetActive is called only when the state actually changes.
            if ((rootObject.activeSelf && !state) || ((!rootObject.activeSelf && state)))
            {
                rootObject.SetActive(state);
            }
        }

        /// <summary>
        /// Merge al meshcombine objects in order to a few clusters as possible.
        /// </summary>
        public virtual void Optimize() { }

        /// <summary>
        /// Hide or unhide combined clusters and toggeling this will result in the old single individual objects 
        /// but tiled and the original single objects hidden.
        /// </summary>
        public virtual void ShowOptimized(bool showOptimized) { }

        /// <summary>
        /// (Re)correct and validate mesh combine objects and combined clusters if not valid.
        /// </summary>
        public virtual void CleanUp() { }

        /// <summary>
        /// Show all the individual meshcombine objects again and destroy the combined clusters.
        /// </summary>
        public virtual void Revert() { }
    }
}
