// Stand-in for UnityEngine's MeshFilter and renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer)
// (the engine cannot be had here): they hold their mesh, materials, property block and line points; nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        [NonSerialized] bool ownsMesh;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set { m_Mesh = value; ownsMesh = false; }
        }

        /// <summary>This filter's own mesh: on first read a shared mesh is copied, as the engine does; setting it
        /// makes the given mesh this filter's own.</summary>
        public Mesh mesh
        {
            get
            {
                if (!ownsMesh || m_Mesh == null)
                {
                    Mesh copy = m_Mesh == null ? new Mesh() : Copy(m_Mesh);
                    m_Mesh = copy;
                    ownsMesh = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; ownsMesh = true; }
        }

        static Mesh Copy(Mesh source)
        {
            var copy = (Mesh)Object.Instantiate((Object)source);
            copy.name = source.name + " Instance";
            return copy;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [NonSerialized] bool[] instanced = new bool[0];
        [SerializeField] PropertyTable propertyBlock = new PropertyTable();

        /// <summary>Whether it would be drawn.</summary>
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                Instanced(0, false);
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set
            {
                m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
                instanced = new bool[m_Materials.Length];
            }
        }

        /// <summary>The first material, copied for this renderer on first read (the shared one stays as it was).</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) return null;
                return InstanceOf(0);
            }
            set => sharedMaterial = value;
        }

        /// <summary>All materials, each copied for this renderer on first read.</summary>
        public Material[] materials
        {
            get
            {
                var result = new Material[m_Materials.Length];
                for (int i = 0; i < result.Length; i++) result[i] = InstanceOf(i);
                return result;
            }
            set => sharedMaterials = value;
        }

        Material InstanceOf(int index)
        {
            if (instanced == null || instanced.Length != m_Materials.Length) Array.Resize(ref instanced, m_Materials.Length);
            Material shared = m_Materials[index];
            if (!instanced[index] && shared != null)
            {
                m_Materials[index] = new Material(shared) { name = shared.name + " (Instance)" };
                instanced[index] = true;
            }
            return m_Materials[index];
        }

        void Instanced(int index, bool value)
        {
            if (instanced == null || instanced.Length != m_Materials.Length) Array.Resize(ref instanced, m_Materials.Length);
            instanced[index] = value;
        }

        /// <summary>Copies the renderer's property overrides into the block (cleared first).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            properties.table.CopyFrom(propertyBlock);
        }

        /// <summary>Copies the block's values; later changes to the block do not reach the renderer. Null clears them.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) propertyBlock.Clear();
            else propertyBlock.CopyFrom(properties.table);
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SkinnedMeshRenderer : Renderer { }

    /// <summary>A line through its points (two by default).</summary>
    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError($"LineRenderer.SetPosition index {index} out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }
    }
}
