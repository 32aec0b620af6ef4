/*
 * Static helpers that merge many MeshFilter meshes into one new GameObject so the scene draws
 * fewer objects. Each combine method reads source filters and renderers from MeshCombineObject
 * records and builds CombineInstance entries that each hold a mesh and a matrix. It then hides or
 * deactivates the sources, creates a fresh object with a MeshFilter and MeshRenderer, and calls
 * Mesh.CombineMeshes. The variants differ in how materials survive: one material copied from the
 * first source, one submesh per source material slot, or submeshes grouped per distinct material.
 * The quaternion and scale helpers express one transform relative to another and feed
 * MeshCombineCustomMatrix.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TerraScape.Optimizations
{
    public static class CombineHelper
    {
        public enum CombineMethodType
        {
            FastSingleMaterial,
            MultiMaterialCombine,
            TransformCorrectionCombine
        }

        /// <summary>
        /// This method is for fast single material combining, not recommended for mixing different materials
        /// </summary>
        public static MeshCombineObject CombineMeshCluster(OptimizedMeshCombineCluster optimizedMeshCombineCluster)
        {
            // The cluster supplies the sources, and all of them are expected to share the first
            // source's material, since only that one is assigned to the result.
            List<MeshCombineObject> meshcombineObjects = optimizedMeshCombineCluster.GetMeshCombineObjects();
            CombineInstance[] combiners = new CombineInstance[meshcombineObjects.Count];
            try
            {
                for (int i = 0; i < meshcombineObjects.Count; i++)
                {
                    // Reading sharedMesh avoids copying the source mesh. localToWorldMatrix bakes
                    // each source's world position, rotation and scale into the vertices, which
                    // fits because the new GameObject sits at the world origin with an identity
                    // transform.
                    combiners[i].mesh = meshcombineObjects[i].meshFilter.sharedMesh;
                    combiners[i].transform = meshcombineObjects[i].gameObject.transform.localToWorldMatrix;

                    // Only the renderer is disabled, so the source object stays active with its
                    // other components and just stops drawing.
                    meshcombineObjects[i].meshRenderer.enabled = false;
                }

                MeshCombineObject combinedMeshObject = new MeshCombineObject()
                {
                    gameObject = new GameObject(optimizedMeshCombineCluster.GetName)
                };

                combinedMeshObject.meshFilter = combinedMeshObject.gameObject.AddComponent<MeshFilter>();
                combinedMeshObject.meshRenderer = combinedMeshObject.gameObject.AddComponent<MeshRenderer>();
                combinedMeshObject.meshFilter.mesh = new Mesh();

                // The default arguments merge everything into a single submesh and apply the
                // matrices.
                combinedMeshObject.meshFilter.mesh.CombineMeshes(combiners);
                // An empty cluster makes this index throw, and the catch below turns that into a
                // null result.
                combinedMeshObject.meshRenderer.sharedMaterial = meshcombineObjects[0].meshRenderer.sharedMaterial;

                return combinedMeshObject;
            }
            catch
            {
                // Any exception, such as a null filter or mesh on one source, ends here; renderers
                // disabled before the failure stay disabled.
                return null;
            }
        }

        public static MeshCombineObject CombineNestedMeshCluster(OptimizedMeshCombineCluster optimizedMeshCombineCluster)
        {
            // Same steps as CombineMeshCluster, but over the cluster's nested objects and without
            // try/catch, so a failure propagates to the caller instead of becoming null.
            List<MeshCombineObject> meshcombineObjects = optimizedMeshCombineCluster.GetNestedMeshCombineObjects();

            CombineInstance[] combiners = new CombineInstance[meshcombineObjects.Count];

            for (int i = 0; i < meshcombineObjects.Count; i++)
            {
                combiners[i].mesh = meshcombineObjects[i].meshFilter.sharedMesh;
                combiners[i].transform = meshcombineObjects[i].gameObject.transform.localToWorldMatrix;

                meshcombineObjects[i].meshRenderer.enabled = false;
            }

            MeshCombineObject combinedMeshObject = new MeshCombineObject()
            {
                gameObject = new GameObject(optimizedMeshCombineCluster.GetName + " Nested Elements")
            };

            combinedMeshObject.meshFilter = combinedMeshObject.gameObject.AddComponent<MeshFilter>();
            combinedMeshObject.meshRenderer = combinedMeshObject.gameObject.AddComponent<MeshRenderer>();
            combinedMeshObject.meshFilter.mesh = new Mesh();

            combinedMeshObject.meshFilter.mesh.CombineMeshes(combiners);
            combinedMeshObject.meshRenderer.sharedMaterial = meshcombineObjects[0].meshRenderer.sharedMaterial;

            return combinedMeshObject;
        }

        /// <summary>
        /// This mehtod combines meshes with differnt materials and is still a FAST combine structure
        /// </summary>
        public static MeshCombineObject CombineSubMeshes(List<MeshCombineObject> meshcombineObjects)
        {
            // Entries in subMeshCombiners and materials are added in lockstep, one per material
            // slot, so submesh k of the result lines up with materials[k].
            List<CombineInstance> subMeshCombiners = new List<CombineInstance>();
            List<Material> materials = new List<Material>();
            List<MaterialPropertyBlock> materialPropertyBlocks = new List<MaterialPropertyBlock>();

            for (int i = 0; i < meshcombineObjects.Count; i++)
            {
                MeshRenderer meshRenderer = meshcombineObjects[i].meshRenderer;

                // Reading materials rather than sharedMaterials makes the renderer create its own
                // material instances, and those instances are what the result receives.
                for (int j = 0; j < meshRenderer.materials.Length; j++)
                {
                    CombineInstance combineInstance = new CombineInstance();
                    combineInstance.mesh = meshcombineObjects[i].meshFilter.sharedMesh;
                    // Each entry pulls only submesh j of the source. Sources with 2 and 1 material
                    // slots give 3 entries and a 3-submesh result.
                    combineInstance.subMeshIndex = j;
                    combineInstance.transform = meshcombineObjects[i].meshFilter.transform.localToWorldMatrix;

                    // Deactivating the whole source object, not just its renderer, also turns off
                    // its other components; repeating the call for later slots has no further
                    // effect.
                    meshcombineObjects[i].meshFilter.gameObject.SetActive(false);

                    subMeshCombiners.Add(combineInstance);

                    MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
                    meshcombineObjects[i].meshRenderer.GetPropertyBlock(materialPropertyBlock);
                    materialPropertyBlocks.Add(materialPropertyBlock);

                    materials.Add(meshRenderer.materials[j]);
                }
            }

            MeshCombineObject subMeshCombineObject = new MeshCombineObject()
            {
                gameObject = new GameObject("SubMeshes Instance")
            };

            subMeshCombineObject.meshFilter = subMeshCombineObject.gameObject.AddComponent<MeshFilter>();
            subMeshCombineObject.meshRenderer = subMeshCombineObject.gameObject.AddComponent<MeshRenderer>();

            subMeshCombineObject.meshFilter.mesh = new Mesh();
            subMeshCombineObject.meshFilter.mesh = new Mesh();

            // mergeSubMeshes false keeps each entry as its own submesh, which is what lets the
            // materials array below be applied slot by slot.
            subMeshCombineObject.meshFilter.mesh.CombineMeshes(subMeshCombiners.ToArray(), false);
            subMeshCombineObject.gameObject.SetActive(true);

            // Assigning the array gives the renderer one material per submesh in the same order.
            subMeshCombineObject.meshRenderer.materials = materials.ToArray();

            return subMeshCombineObject;
        }

        /// <summary>
        /// Same flow as CombineMeshCluster over a caller-given list and name, but without
        /// try/catch, so an empty list throws at the material lookup.
        /// </summary>
        public static MeshCombineObject CombineMeshes(List<MeshCombineObject> meshcombineObjects, string combinedMeshName)
        {
            CombineInstance[] combiners = new CombineInstance[meshcombineObjects.Count];
            for (int i = 0; i < meshcombineObjects.Count; i++)
            {
                combiners[i].mesh = meshcombineObjects[i].meshFilter.sharedMesh;
                combiners[i].transform = meshcombineObjects[i].gameObject.transform.localToWorldMatrix;

                meshcombineObjects[i].meshRenderer.enabled = false;
            }

            MeshCombineObject combinedMeshObject = new MeshCombineObject()
            {
                gameObject = new GameObject(combinedMeshName)
            };

            combinedMeshObject.meshFilter = combinedMeshObject.gameObject.AddComponent<MeshFilter>();
            combinedMeshObject.meshRenderer = combinedMeshObject.gameObject.AddComponent<MeshRenderer>();
            combinedMeshObject.meshFilter.mesh = new Mesh();

            combinedMeshObject.meshFilter.mesh.CombineMeshes(combiners);
            // Unlike CombineMeshCluster, this reads and assigns material, so the first source
            // receives its own material instance and the result gets that instance.
            combinedMeshObject.meshRenderer.material = meshcombineObjects[0].meshRenderer.material;

            return combinedMeshObject;
        }

        /// <summary>
        /// This method combines meshes with multi materials and sub meshes, includes mixed material cluster meshes
        /// </summary>
        public static MeshCombineObject CombineMixedMeshes(OptimizedMeshCombineCluster optimizedMeshCombineCluster)
        {
            // Groups every source submesh by material so the result has exactly one submesh per
            // distinct material.
            List<MeshCombineObject> meshcombineObjects = optimizedMeshCombineCluster.GetMeshCombineObjects();

            MeshCombineObject meshCombineObject = new MeshCombineObject();

            GameObject newGameObject = new GameObject();

            meshCombineObject.gameObject = newGameObject;
            newGameObject.name = "_Combined Mesh [" + optimizedMeshCombineCluster.GetName + "]";

            meshCombineObject.meshFilter = newGameObject.AddComponent<MeshFilter>();
            meshCombineObject.meshRenderer = newGameObject.AddComponent<MeshRenderer>();
            // subMeshInstances[k] collects the CombineInstance entries for materialArray[k]; both
            // are untyped ArrayLists, so entries are cast back when read.
            ArrayList subMeshInstances = new ArrayList();
            ArrayList materialArray = new ArrayList();
            for (int j = 0; j < meshcombineObjects.Count; j++)
            {
                MeshFilter manageFilter = meshcombineObjects[j].meshFilter;
                MeshRenderer meshRenderFilter = meshcombineObjects[j].meshRenderer;

                meshRenderFilter.enabled = false;
                for (int i = 0; i < manageFilter.sharedMesh.subMeshCount; i++)
                {
                    // Submeshes beyond the renderer's material count have no material and are
                    // skipped.
                    if (i >= meshRenderFilter.sharedMaterials.Length) continue;
                    if (i >= manageFilter.sharedMesh.subMeshCount) continue;

                    // Two sources with materials (A, B) and (A, C) yield materialArray [A, B, C];
                    // both A submeshes land in list 0, B in list 1 and C in list 2.
                    int materialArrayIndex = ContainsMaterial(materialArray, meshRenderFilter.sharedMaterials[i]);
                    if (materialArrayIndex == -1)
                    {
                        materialArray.Add(meshRenderFilter.sharedMaterials[i]);
                        materialArrayIndex = materialArray.Count - 1;
                    }
                    // One empty list is appended per processed submesh, so there are at least as
                    // many lists as materials and materialArrayIndex always exists; surplus lists
                    // stay empty and are never read.
                    subMeshInstances.Add(new ArrayList());
                    CombineInstance combineInstance = new CombineInstance();
                    combineInstance.transform = meshRenderFilter.transform.localToWorldMatrix;
                    combineInstance.mesh = manageFilter.sharedMesh;
                    combineInstance.subMeshIndex = i;
                    (subMeshInstances[materialArrayIndex] as ArrayList).Add(combineInstance);
                }
            }

            Mesh[] meshes = new Mesh[materialArray.Count];
            CombineInstance[] combineInstanceSubMeshLevel = new CombineInstance[materialArray.Count];
            for (int m = 0; m < materialArray.Count; m++)
            {
                CombineInstance[] combineInstances = (CombineInstance[])(subMeshInstances[m] as ArrayList).ToArray(typeof(CombineInstance));
                meshes[m] = new Mesh();
                // First pass: mergeSubMeshes and useMatrices both true fuse every submesh of one
                // material into a single-submesh mesh with world-space vertices.
                meshes[m].CombineMeshes(combineInstances, true, true);

                // The transform keeps its default value because the second pass ignores matrices.
                combineInstanceSubMeshLevel[m] = new CombineInstance();
                combineInstanceSubMeshLevel[m].mesh = meshes[m];
                combineInstanceSubMeshLevel[m].subMeshIndex = 0;
            }

            Mesh finalMesh;
            meshCombineObject.meshFilter.sharedMesh = finalMesh = new Mesh();
            finalMesh.Clear();
            // Second pass: useMatrices false keeps the world-space vertices from the first pass,
            // and mergeSubMeshes false turns each per-material mesh into one submesh, in
            // materialArray order.
            finalMesh.CombineMeshes(combineInstanceSubMeshLevel, false, false);
            meshCombineObject.meshFilter.sharedMesh = finalMesh;

            // CombineMeshes copies the vertex data into finalMesh, so clearing the temporary
            // meshes frees their data without touching the result.
            foreach (Mesh mesh in meshes)
            {
                mesh.Clear();
            }

            MeshRenderer meshRender = meshCombineObject.meshRenderer;
            if (meshRender == null)
            {
                meshRender = newGameObject.AddComponent<MeshRenderer>();
            }

            // Materials are applied in the same order as the submeshes, pairing submesh k with
            // materialArray[k].
            Material[] materials = (Material[])(materialArray.ToArray(typeof(Material)));
            meshRender.materials = materials;

            meshCombineObject.meshFilter.sharedMesh.RecalculateBounds();

            return meshCombineObject;
        }

        /// <summary>
        /// This method can combine a mix of different materials, is supposed to work like the mix material method but in a fast structure manner
        /// </summary>
        public static MeshCombineObject MeshCombineCustomMatrix(List<MeshCombineObject> meshCombineObjects)
        {
            CombineInstance[] combiners = new CombineInstance[meshCombineObjects.Count];
            // Every element is expressed relative to the first element's transform, and the result
            // later takes that same transform; an empty list throws here.
            Transform baseTransform = meshCombineObjects[0].gameObject.transform;

            MeshCombineObject combinedMeshObject = CreateMeshCombineObject("TEST CUSTOM MATRIX COMBINING");

            for (int i = 0; i < meshCombineObjects.Count; i++)
            {
                Transform elementTransform = meshCombineObjects[i].meshRenderer.transform;

                // This gives the element's position in the base's local axes: rotate the world
                // offset by the inverse base rotation, then divide by the base's local scale. With
                // the base at (10,0,0), no rotation and scale 2, an element at (14,0,0) maps to
                // (2,0,0).
                Vector3 relativePosition = Quaternion.Inverse(baseTransform.rotation) * (elementTransform.position - baseTransform.position);
                relativePosition.x *= 1 / baseTransform.localScale.x;
                relativePosition.y *= 1 / baseTransform.localScale.y;
                relativePosition.z *= 1 / baseTransform.localScale.z;

                // Rotation comes from FromTo and scale is the ratio of lossy scales, so an element
                // with the same scale as the base gets a ratio of (1,1,1).
                Matrix4x4 matrix = Matrix4x4.TRS(
                    relativePosition,
                    FromTo(baseTransform.rotation, elementTransform.rotation),
                    RatioBetween(baseTransform.lossyScale, elementTransform.lossyScale));

                // Reading mesh rather than sharedMesh gives each source filter its own mesh copy.
                combiners[i].mesh = meshCombineObjects[i].meshFilter.mesh;
                combiners[i].transform = matrix;

                // Deactivating the source object hides it together with its children.
                elementTransform.gameObject.SetActive(false);
            }

            combinedMeshObject.meshFilter.mesh = new Mesh();

            combinedMeshObject.meshFilter.mesh.CombineMeshes(combiners, true, true);
            // Giving the result the base's position, rotation and lossy scale undoes the
            // base-local conversion: in the example, local x = 2 scaled by 2 and moved by 10 lands
            // back at x = 14.
            combinedMeshObject.gameObject.transform.SetPositionAndRotation(baseTransform.position, baseTransform.rotation);
            combinedMeshObject.gameObject.transform.localScale = baseTransform.lossyScale;
            combinedMeshObject.meshRenderer.sharedMaterial = meshCombineObjects[0].meshRenderer.sharedMaterial;
            combinedMeshObject.gameObject.SetActive(true);

            return combinedMeshObject;
        }

        /// <summary>
        /// This method will combine MeshCombineObjects with Custom Material and MeshFilter and return a 
        /// MeshCombineObject that keeps the Custom Material and Mesh values. 
        /// </summary>
        public static MeshCombineObject CombineMatrix(List<MeshCombineObject> meshCombineObjects, string name)
        {
            try
            {
                // The new object starts at the world origin with no rotation, so basePosition here
                // is the origin.
                MeshCombineObject combinedMeshObject = CreateMeshCombineObject(name);

                Vector3 basePosition = combinedMeshObject.gameObject.transform.position;

                CombineInstance[] combiners = new CombineInstance[meshCombineObjects.Count];

                for (int i = 0; i < meshCombineObjects.Count; i++)
                {
                    // difference is built from the two objects' Euler angle vectors and is used
                    // both to strip and to restore the source rotation.
                    Quaternion difference = Quaternion.FromToRotation(combinedMeshObject.gameObject.transform.eulerAngles, meshCombineObjects[i].meshFilter.transform.eulerAngles);

                    // Remove
                    meshCombineObjects[i].meshFilter.transform.position -= basePosition;
                    // The source is posed temporarily so that localToWorldMatrix, read next,
                    // reflects the offset pose.
                    meshCombineObjects[i].meshFilter.transform.rotation = Quaternion.Euler(meshCombineObjects[i].meshFilter.transform.eulerAngles) * Quaternion.Inverse(difference);

                    combiners[i].mesh = meshCombineObjects[i].meshFilter.sharedMesh;
                    combiners[i].transform = meshCombineObjects[i].meshFilter.transform.localToWorldMatrix;
                    meshCombineObjects[i].meshRenderer.enabled = false;

                    // Reset
                    meshCombineObjects[i].meshFilter.transform.position += basePosition;
                    // Adding basePosition back and multiplying by difference undo the two changes
                    // above, returning each source to its starting pose apart from float rounding.
                    meshCombineObjects[i].meshFilter.transform.rotation *= difference;
                }
                MeshFilter meshFilter = combinedMeshObject.meshFilter;

                meshFilter.mesh = new Mesh();
                meshFilter.mesh.CombineMeshes(combiners);

                combinedMeshObject.meshRenderer.sharedMaterial = meshCombineObjects[0].meshRenderer.sharedMaterial;
                combinedMeshObject.gameObject.SetActive(true);

                return combinedMeshObject;
            }
            catch
            {
                // Any exception returns null, including an empty list, which fails at the material
                // lookup.
                return null;
            }
        }

        // There are four methods that allow you to calculate the difference between rotations, between position vectors, etc.

        public static Quaternion FromTo(Quaternion from, Quaternion to)
        {
            // Returns r such that from * r == to, the rotation of to in from's local frame. For
            // example, from 90° about Y to 120° about Y gives 30° about Y.
            return Quaternion.Inverse(from) * to;
        }

        public static Quaternion Add(Quaternion start, Quaternion difference)
        {
            // Applies difference in start's local frame; Subtract reverses it, so Subtract(Add(s,
            // d), d) returns s.
            return start * difference;
        }

        public static Quaternion Subtract(Quaternion start, Quaternion difference)
        {
            return start * Quaternion.Inverse(difference);
        }

        public static Vector3 RatioBetween(Vector3 fromScale, Vector3 toScale)
        {
            // Per-axis ratio of toScale to fromScale: (2, 2, 2) to (4, 1, 2) gives (2, 0.5, 1). A
            // zero axis in fromScale yields infinity or NaN under float division.
            return new Vector3(toScale.x / fromScale.x, toScale.y / fromScale.y, toScale.z / fromScale.z);
        }

        private static int ContainsMaterial(ArrayList materialList, Material material)
        {
            // Linear scan using Unity's == for Material that returns the first matching index or
            // -1; callers use it to keep materialArray free of duplicates.
            for (int i = 0; i < materialList.Count; i++)
            {
                if ((materialList[i] as Material) == material)
                {
                    return i;
                }
            }
            return -1;
        }

        public static MeshCombineObject CreateMeshCombineObject(string name)
        {
            // Creates only the GameObject at the world origin with an empty MeshFilter and
            // MeshRenderer; callers assign the mesh and material.
            MeshCombineObject meshCombineObject = new MeshCombineObject()
            {
                gameObject = new GameObject(name)
            };

            meshCombineObject.meshFilter = meshCombineObject.gameObject.AddComponent<MeshFilter>();
            meshCombineObject.meshRenderer = meshCombineObject.gameObject.AddComponent<MeshRenderer>();

            return meshCombineObject;
        }
    }
}
