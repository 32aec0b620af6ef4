/*
 * Mesh-combine cluster for objects that share one material and one pair of biome base-map
 * textures. SetValues records the biomes, texture names, property block and shared material. The
 * owning group matches objects against the cluster by name and material and stops adding once
 * IsFull. Optimize and StartReOptimization are ignored until Initialize sets the initialized flag.
 * After a successful combine, the stored property block is set on the combined renderer.
 */
using UnityEngine;
using DG.Tweening;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map;

namespace TerraScape.Optimizations
{
    [System.Serializable]
    public class OptimizedPropertyBlockCluster : OptimizedMeshCombineCluster
    {
        protected string baseMap_A = string.Empty;
        protected string baseMap_B = string.Empty;

        protected HexCellBiome biomeA;
        protected HexCellBiome biomeB;

        /// <summary>
        /// The default cap of 50 applies when the three-argument constructor is used; IsFull
        /// compares the object count against it.
        /// </summary>
        protected int maxElements = 50;

        /// <summary>
        /// Read from the first renderer when the cluster is created, and set on the combined
        /// renderer after each Optimize.
        /// </summary>
        protected MaterialPropertyBlock materialPropertyBlock;
        protected Material material;

        protected bool initialized;

        #region Properties
        /// <summary>
        /// Uses &gt;=, so a cluster at exactly maxElements counts as full, and a range appended in
        /// one call can push the count above the cap.
        /// </summary>
        public bool IsFull => meshCombineObjects.Count >= maxElements;
        #endregion

        public OptimizedPropertyBlockCluster() { }

        public OptimizedPropertyBlockCluster(GameOptimizer gameOptimizer, GameObject rootObject, OptimizationGroupType optimizationGroupType)
        {
            this.OptimizationGroupType = optimizationGroupType;
            this.gameOptimizer = gameOptimizer;
            this.rootObject = rootObject;
        }

        public OptimizedPropertyBlockCluster(GameOptimizer gameOptimizer, GameObject rootObject, OptimizationGroupType optimizationGroupType, int maxElements)
        {
            this.maxElements = maxElements;
            OptimizationGroupType = optimizationGroupType;
            this.gameOptimizer = gameOptimizer;
            this.rootObject = rootObject;
        }

        public void SetValues(HexCellBiome biomeA, HexCellBiome biomeB, string baseMap_A, string baseMap_B,
                              MaterialPropertyBlock materialPropertyBlock, Material sharedMaterial, string name)
        {
            this.biomeA = biomeA;
            this.biomeB = biomeB;
            this.baseMap_A = baseMap_A;
            this.baseMap_B = baseMap_B;
            this.materialPropertyBlock = materialPropertyBlock;
            material = sharedMaterial;
            this.name = name;
        }

        public void Initialize()
        {
            initialized = true;
        }

        /// <summary>
        /// Check if the cluster contains the same biome type textures as the passed mesh combine object has.
        /// </summary>
        public bool HasTexturesByType(HexCellBiome biomeA, HexCellBiome biomeB)
        {
            if (this.biomeA == biomeA && this.biomeB == biomeB)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if the cluster contains the same textures as the passed mesh combine object has.
        /// </summary>
        public bool HasTexturesByName(string nameA, string nameB)
        {
            if (baseMap_A == nameA && baseMap_B == nameB)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks the texture name up from the biome config by biomeA rather than returning the
        /// stored baseMap_A.
        /// </summary>
        public string BiomeTextureName_A()
        {
            return Configurations._configs.mapBiomes.GetBiomeByType(biomeA).biomeTextures.baseMap.name;
        }

        public string BiomeTextureName_B()
        {
            return Configurations._configs.mapBiomes.GetBiomeByType(biomeB).biomeTextures.baseMap.name;
        }

        public bool HasSameMaterial(Material sharedMaterial)
        {
            // Unity object equality compares instances, so a different material instance with
            // identical settings counts as different.
            return material.Equals(sharedMaterial);
        }

        public override void Optimize()
        {
            if (IsEmpty || !initialized)
            {
                return;
            }

            base.Optimize();

            // Applied after the base combine; when the combine failed and a retry was scheduled,
            // cluster is null and nothing is set.
            if (cluster != null && cluster.meshRenderer != null)
            {
                cluster.meshRenderer.SetPropertyBlock(materialPropertyBlock);
            }
        }

        public override void StartReOptimization(HexCell hexCell)
        {
            if (initialized)
            {
                base.StartReOptimization(hexCell);
            }
        }
    }
}
