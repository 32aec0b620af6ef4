// Stand-in for UnityEngine's Material, MaterialPropertyBlock and Shader (the engine cannot be had here): they hold
// their properties by name (colors, floats, vectors, textures) and do nothing on screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        Shader() { }

        public Shader(string name) { this.name = name; }
    }

    /// <summary>The values of named properties, kept as the engine would hand them to a shader. A list (not a
    /// dictionary), so that Instantiate copies it.</summary>
    [Serializable]
    internal sealed class PropertyTable
    {
        [Serializable]
        internal sealed class Entry
        {
            public string name;
            public float number;
            public Vector4 vector;
            public Texture texture;
        }

        public List<Entry> entries = new List<Entry>();

        public void Clear() => entries.Clear();

        public void CopyFrom(PropertyTable other)
        {
            entries = new List<Entry>();
            foreach (Entry e in other.entries) entries.Add(new Entry { name = e.name, number = e.number, vector = e.vector, texture = e.texture });
        }

        Entry Find(string name)
        {
            foreach (Entry e in entries) if (e.name == name) return e;
            return null;
        }

        Entry Get(string name)
        {
            Entry e = Find(name);
            if (e == null) entries.Add(e = new Entry { name = name });
            return e;
        }

        public void SetFloat(string name, float value) => Get(name).number = value;
        public void SetVector(string name, Vector4 value) => Get(name).vector = value;
        public void SetTexture(string name, Texture value) => Get(name).texture = value;
        public float GetFloat(string name) => Find(name)?.number ?? 0f;
        public Vector4 GetVector(string name) => Find(name)?.vector ?? Vector4.zero;
        public Color GetColor(string name) { Vector4 v = GetVector(name); return new Color(v.x, v.y, v.z, v.w); }
        public Texture GetTexture(string name) => Find(name)?.texture;
    }

    public class Material : Object
    {
        [SerializeField] Shader m_Shader;
        [SerializeField] PropertyTable properties = new PropertyTable();

        Material() { }

        public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }

        /// <summary>A copy with the same shader and property values.</summary>
        public Material(Material source)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            m_Shader = source.m_Shader;
            properties.CopyFrom(source.properties);
            name = source.name;
        }

        /// <summary>The main color, the "_Color" property.</summary>
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetFloat(string name, float value) => properties.SetFloat(name, value);
        public float GetFloat(string name) => properties.GetFloat(name);
        public void SetInt(string name, int value) => properties.SetFloat(name, value);
        public void SetColor(string name, Color value) => properties.SetVector(name, value);
        public Color GetColor(string name) => properties.GetColor(name);
    }

    /// <summary>Per-renderer property overrides; a renderer copies the values when the block is set on it.</summary>
    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyTable table = new PropertyTable();

        public void SetTexture(string name, Texture value) => table.SetTexture(name, value);
        public Texture GetTexture(string name) => table.GetTexture(name);
    }
}
