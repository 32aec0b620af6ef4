/*
 * Serializable record that ties a GameObject to its MeshFilter, its MeshRenderer and an optional
 * decal object, used as both input and output of mesh combining.
 */
using UnityEngine;

namespace TerraScape.Optimizations
{
    [System.Serializable]
    public class MeshCombineObject
    {
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;

        public GameObject gameObject;
        public GameObject decal;

        public MeshCombineObject()
        {

        }

        public MeshCombineObject(GameObject gameObject, MeshRenderer meshRenderer, MeshFilter meshFilter)
        {
            this.gameObject = gameObject;
            this.meshRenderer = meshRenderer;
            this.meshFilter = meshFilter;
        }

        public bool IsValid()
        {
            // True only when the object exists and is active, its parent is active, and both the
            // filter and renderer are set; the check requires the object to have a parent.
            if (gameObject == null || gameObject.gameObject.activeSelf == false || gameObject.transform.parent.gameObject.activeSelf == false || meshFilter == null || meshRenderer == null)
            {
                return false;
            }
            else
                return true;

        }
    }
}
