// Stand-in for UnityEngine's LayerMask (the engine cannot be had here): a bit mask of layers, with the project's
// fixed table of layer names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField, SerializedName("m_Bits")] int m_Mask;

        /// <summary>The layer names of the project, by layer number: the engine's built-in layers (0-5) and the
        /// game's own (the names LayerSettings gives). Unnamed layers are empty.</summary>
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "", "NoPropSpawning", "Terrain", "ChallengeMap", "", "", "", "",
            "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", ""
        };

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>The layer number of the name, or -1 when no layer has it.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(names, layerName);
        }

        /// <summary>The mask with the bits of the named layers set; unknown names add nothing.</summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
