/*
 * Component that exposes a serialized list of MeshCombineObject records through
 * GetMeshCombineObjects.
 */
using System.Collections.Generic;
using TerraScape.Gameplay;
using TerraScape.Map;
using UnityEngine;

namespace TerraScape.Optimizations
{
    public class NestedBatchingEntityHelper : MonoBehaviour
    {
        [SerializeField]
        private List<MeshCombineObject> meshCombineObjects;

        public List<MeshCombineObject> GetMeshCombineObjects => meshCombineObjects;
    }
}
