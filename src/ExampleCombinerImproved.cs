/*
 * Merges child meshes into one mesh on this object while keeping one submesh per child material,
 * so the renderer can still draw each part with its own material. Each child is hidden after it
 * has been read.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class ExampleCombinerImproved : MonoBehaviour
{
    private void Start()
    {
        MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
        List<CombineInstance> combine = new List<CombineInstance>();
        List<Material> materials = new List<Material>();

        for (int i = 0; i < meshFilters.Length; i++)
        {
            // Skips this object's own filter, which receives the result.
            if (meshFilters[i] == GetComponent<MeshFilter>()) continue;
            MeshRenderer renderer = meshFilters[i].GetComponent<MeshRenderer>();

            for (int j = 0; j < renderer.materials.Length; j++)
            {
                CombineInstance combineInstance = new CombineInstance
                {
                    mesh = meshFilters[i].sharedMesh,
                    subMeshIndex = j,
                    transform = meshFilters[i].transform.localToWorldMatrix
                };

                meshFilters[i].gameObject.SetActive(false);
                combine.Add(combineInstance);
                materials.Add(renderer.materials[j]);
            }
        }

        transform.GetComponent<MeshFilter>().mesh = new Mesh();
        // Passing false keeps the submeshes separate, and their order matches the materials list
        // because both lists are filled together.
        transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine.ToArray(), false);
        transform.gameObject.SetActive(true);
        gameObject.GetComponent<MeshRenderer>().materials = materials.ToArray();
    }
}
