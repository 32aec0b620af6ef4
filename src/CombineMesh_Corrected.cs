/*
 * Merges every child mesh (each MeshFilter under this object, its own included) into one new mesh
 * on this object's filter, and gives that mesh to the collider as well. Each child is briefly
 * moved into this object's unrotated, origin-centred frame, so its captured world matrix holds
 * only its offset relative to this object. The child is then hidden and moved back.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshCollider))]
public class CombineMesh_Corrected : MonoBehaviour
{
    private void Start()
    {
        CombineMeshes();
    }

    private void CombineMeshes()
    {
        Vector3 transformPosition = transform.position;
        MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
        CombineInstance[] combine = new CombineInstance[meshFilters.Length];

        for (int i = 0; i < meshFilters.Length; i++)
        {
            Quaternion deltaRotation = transform.rotation;
            // For example, with the parent at (5,0,0) unrotated and a child at (6,0,0), the child
            // moves to (1,0,0), so its vertices are baked one unit from the combined mesh's
            // origin.
            meshFilters[i].transform.position = Quaternion.Inverse(deltaRotation) * (meshFilters[i].transform.position - transformPosition);
            meshFilters[i].transform.rotation = Quaternion.Inverse(deltaRotation) * meshFilters[i].transform.rotation;
            combine[i].mesh = meshFilters[i].sharedMesh;
            combine[i].transform = meshFilters[i].transform.localToWorldMatrix;
            meshFilters[i].gameObject.SetActive(false);
            meshFilters[i].transform.position = deltaRotation * meshFilters[i].transform.position + transformPosition;
            meshFilters[i].transform.rotation = deltaRotation * meshFilters[i].transform.rotation;
        }

        MeshFilter meshFilter = transform.GetComponent<MeshFilter>();
        meshFilter.mesh = new Mesh();
        meshFilter.mesh.CombineMeshes(combine);
        transform.gameObject.SetActive(true);
        GetComponentInChildren<MeshCollider>().sharedMesh = meshFilter.mesh;
    }
}
