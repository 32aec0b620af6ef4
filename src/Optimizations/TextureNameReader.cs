/*
 * Component that, each time it is enabled, reads its MeshRenderer's property block and copies the
 * texture names behind the two biome base-map properties into its public fields.
 */
using UnityEngine;
using TerraScape.Configs;

namespace TerraScape.Optimizations
{
    /// <summary>
    /// Editor script for simplify library updating process. USE ONLY FOR DEVELOPMENT.
    /// </summary>
    public class TextureNameReader : MonoBehaviour
    {
        public string nameAProperty = "_Biome_A_Base_Map";
        public string nameA;
        public string nameBProperty = "_Biome_B_Base_Map";
        public string nameB;

        private MaterialPropertyBlock block;

        private void Awake()
        {
            // Allocated once in Awake and refilled by GetPropertyBlock each time the component is
            // enabled.
            block = new MaterialPropertyBlock();
        }

        private void OnEnable()
        {
            GetComponent<MeshRenderer>().GetPropertyBlock(block);

            nameA = block.GetTexture(nameAProperty).name;
            nameB = block.GetTexture(nameBProperty).name;
        }
    }
}
