/*
 * Groups renderers that share a material and the same pair of biome base-map textures, read from
 * each renderer's MaterialPropertyBlock. They go into OptimizedPropertyBlockCluster instances
 * capped at maxAmountPerCluster objects. AddMeshCombineObjectsToCluster is the entry point. It
 * reads the texture names from the helper's first object, reuses a matching cluster that isn't
 * full or creates a new one, and appends the helper's objects, plus nested objects for static
 * groups. InitializeAndOptimizeCluster marks every gathered cluster initialized, optimizes them
 * when optimizeOnStart is set, and reports the group ready. Clusters created after that point are
 * initialized as soon as they are created.
 */
using System.Collections.Generic;
using UnityEngine;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map;

namespace TerraScape.Optimizations
{
    public class OptimizationGroupPropertyBlocks : OptimizationGroup
    {
        [SerializeField]
        private int maxAmountPerCluster = 50;

        [SerializeField]
        private CombineHelper.CombineMethodType combineMethod;

        [SerializeField]
        private bool parentClusters;

        /// <summary>
        /// Shader properties whose texture names identify a renderer's two biomes and form the key
        /// for matching clusters.
        /// </summary>
        private string baseMapAPropertyName = "_Biome_A_Base_Map";
        private string baseMapBPropertyName = "_Biome_B_Base_Map";

        #region Cluster
        protected bool GetTextureNames(Renderer renderer, out string nameA, out string nameB)
        {
            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(materialPropertyBlock);

            Texture textureA = materialPropertyBlock.GetTexture(baseMapAPropertyName);
            Texture textureB = materialPropertyBlock.GetTexture(baseMapBPropertyName);

            nameA = textureA != null ? textureA.name : string.Empty;
            nameB = textureB != null ? textureB.name : string.Empty;

            // The renderer is rejected only when both textures are missing; one texture is enough,
            // and the other name then stays empty and is matched as empty.
            if (string.IsNullOrEmpty(nameA) && string.IsNullOrEmpty(nameB))
            {
                //The renderer does not contain a valid property block.
                return false;
            }

            return true;
        }

        protected OptimizedPropertyBlockCluster GetCluster(string nameA, string nameB, Material sharedMaterial)
        {
            for (int i = 0; i < optimizedObjects.Count; i++)
            {
                OptimizedPropertyBlockCluster currentCluster = (OptimizedPropertyBlockCluster)optimizedObjects[i];

                // The first match wins, and texture names, free capacity and material must all
                // agree, so the same textures on a different material get a separate cluster.
                if (currentCluster.HasTexturesByName(nameA, nameB) && !currentCluster.IsFull && currentCluster.HasSameMaterial(sharedMaterial))
                {
                    return currentCluster;
                }
            }

            return null;
        }

        protected HexCellBiome GetBiome(string baseMapName)
        {
            List<MapBiome> mapBiomes = Configurations._configs.mapBiomes.GetAllBiomes();

            for (int i = 0; i < mapBiomes.Count; i++)
            {
                // Maps a texture name back to its configured biome by name comparison; a name that
                // matches no biome yields HexCellBiome.None.
                if (mapBiomes[i].biomeTextures.baseMap.name == baseMapName)
                {
                    return mapBiomes[i].biomeType;
                }
            }

            return HexCellBiome.None;
        }

        protected OptimizedPropertyBlockCluster CreateCluster(string biomeBaseMapNameA, string biomeBaseMapNameB, MaterialPropertyBlock materialPropertyBlock, Material sharedMaterial)
        {
            OptimizedPropertyBlockCluster cluster = new OptimizedPropertyBlockCluster(gameOptimizer, null, optimizationGroupType, maxAmountPerCluster);
            cluster.CombineMethod = combineMethod;
            cluster.ClusterParent = parentClusters ? gameOptimizer.transform : null;

            cluster.SetValues(GetBiome(biomeBaseMapNameA), GetBiome(biomeBaseMapNameB), biomeBaseMapNameA, biomeBaseMapNameB,
                          materialPropertyBlock, sharedMaterial, GetOptimizationGroupType.ToString() + " Cluster #" + GetOptimizedObjectsCount);

            return cluster;
        }
        #endregion

        public override void Optimize()
        {
            for (int i = 0; i < optimizedObjects.Count; i++)
            {
                optimizedObjects[i].Optimize();
            }
        }

        /// <summary>
        /// The cast holds because every stored cluster is an OptimizedPropertyBlockCluster;
        /// clusters that are not yet initialized ignore the request.
        /// </summary>
        public void StartBatchOptimizationAll()
        {
            for (int i = 0; i < optimizedObjects.Count; i++)
            {
                ((OptimizedMeshCombineCluster)optimizedObjects[i]).StartReOptimization(null);
            }
        }

        protected void InitializeAndOptimizeCluster()
        {
            // Clusters gathered before this point stay inert, because Optimize and
            // StartReOptimization on a property block cluster do nothing until it is initialized.
            optimizedObjects.ForEach(x => ((OptimizedPropertyBlockCluster)x).Initialize());

            //Optimize saved clusters
            if (optimizeOnStart)
            {
                Optimize();
            }

            IsInitialized = true;
            gameOptimizer.OnInitialzeGroup();
        }

        public OptimizedPropertyBlockCluster AddMeshCombineObjectsToCluster(BatchEntityHelper batchEntityHelper)
        {
            // Only the first object's renderer is inspected, and all of the helper's objects join
            // the cluster chosen for it.
            MeshCombineObject meshCombineObject = batchEntityHelper.GetMeshCombineObjects[0];

            if (!GetTextureNames(meshCombineObject.meshRenderer, out string textureANName, out string textureBNName))
            {
                return null;
            }

            OptimizedPropertyBlockCluster cluster = TryGetOrCreateCluster(meshCombineObject, textureANName, textureBNName);
            AddMeshCombineObjectsToCluster(cluster, batchEntityHelper);
            TryAddNestedObjectsToCluster(cluster, batchEntityHelper);

            return cluster;
        }

        private OptimizedPropertyBlockCluster TryGetOrCreateCluster(MeshCombineObject meshCombineObject, string nameA, string nameB)
        {
            OptimizedPropertyBlockCluster cluster = GetCluster(nameA, nameB, meshCombineObject.meshRenderer.sharedMaterial);

            if (cluster == null)
            {
                MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
                meshCombineObject.meshRenderer.GetPropertyBlock(materialPropertyBlock);

                //Create new cluster
                cluster = CreateCluster(nameA, nameB, materialPropertyBlock, meshCombineObject.meshRenderer.sharedMaterial);
                cluster.IsStatic = isStatic;

                // Clusters made after the group finished initializing are initialized at once;
                // earlier ones wait for InitializeAndOptimizeCluster.
                if (IsInitialized)
                {
                    cluster.Initialize();
                }

                optimizedObjects.Add(cluster);
            }

            return cluster;
        }

        private void AddMeshCombineObjectsToCluster(OptimizedPropertyBlockCluster cluster, BatchEntityHelper batchEntityHelper)
        {
            cluster.AddMeshCombineObjectRange(batchEntityHelper.GetMeshCombineObjects);
        }

        private void TryAddNestedObjectsToCluster(OptimizedPropertyBlockCluster cluster, BatchEntityHelper batchEntityHelper)
        {
            // Nested objects are only collected for static groups, which matches the cluster,
            // since it only combines nested objects when static.
            if (isStatic)
            {
                NestedBatchingEntityHelper nestedBatchingHelper = batchEntityHelper.GetComponent<NestedBatchingEntityHelper>();

                if (nestedBatchingHelper != null)
                {
                    cluster.AddNestedMeshCombineObjects(nestedBatchingHelper.GetMeshCombineObjects);
                }
            }
        }
    }
}
