/*
 * Holds an empty batch step used as a spacer and the base component for objects that join
 * mesh-combining optimization groups.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Optimizations
{
    /// <summary>
    /// Does nothing when invoked; its WaitForFixedUpdate type makes the coroutine runner pause for
    /// one fixed update, which delays the steps after it.
    /// </summary>
    public class WaitForFixedUpdateBatchTask : BatchTask
    {

        public override void Invoke()
        {
        }

        public override BatchOperation.BatchTaskType GetBatchTaskType()
        {
            return BatchOperation.BatchTaskType.WaitForFixedUpdate;
        }
    }

    public class BatchEntityHelper : MonoBehaviour
    {
        //___ First option for entity every one need to be done, or it will not work at all. 
        //___ Header Options
        [SerializeField]
        protected OptimizationGroupType optimizationGroupType;

        //___ Other Options
        [SerializeField]
        protected List<MeshCombineObject> meshCombineObjects = new List<MeshCombineObject>();
        public List<MeshCombineObject> GetMeshCombineObjects => meshCombineObjects;
        public bool IsType(OptimizationGroupType optimizationGroupType)
        {
            if (this.optimizationGroupType == optimizationGroupType)
                return true;

            return false;
        }
        /// <summary>
        /// True when every listed mesh combine object is valid, including when the list is empty;
        /// the first invalid one returns false.
        /// </summary>
        public bool HasValidObjects()
        {
            for (int i = 0; i < meshCombineObjects.Count; i++)
            {
                if (!meshCombineObjects[i].IsValid())
                    return false;
            }
            return true;
        }
    }
}
