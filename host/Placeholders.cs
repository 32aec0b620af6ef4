using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Fills each still-empty serialized reference of a built component with a blank placeholder of the declared
    /// type (its own references filled the same way, to a bounded depth), as a scene file would hold them. Serialized
    /// lists, arrays and [Serializable] classes that are null get an empty instance, as the engine's serializer gives.
    /// </summary>
    public static class Placeholders
    {
        const int MaxDepth = 4;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Fields a scene file holds empty because the code sets them at run time (a builder adds them).</summary>
        public static readonly HashSet<FieldInfo> leftEmpty = new HashSet<FieldInfo>();

        /// <summary>Fills every component on the object and under it.</summary>
        public static GameObject FillAll(GameObject root)
        {
            foreach (Component c in root.GetComponentsInChildren<Component>(true)) Fill(c, c.gameObject, 0);
            return root;
        }

        /// <summary>A panel's parts go under its content, so they show and hide with it.</summary>
        static GameObject PartsParent(Component component)
        {
            for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                if (t.GetField("content", Fields)?.GetValue(component) is Component content && content != null)
                    return content.gameObject;
            return component.gameObject;
        }

        static void Fill(object target, GameObject owner, int depth)
        {
            if (target is Component component) owner = PartsParent(component);
            for (Type t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || leftEmpty.Contains(f)) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object value = f.GetValue(target);
                    if (value is UnityEngine.Object o ? o != null : value != null) continue;
                    object made = Make(f.FieldType, f.Name, owner, depth);
                    if (made != null) f.SetValue(target, made);
                }
            }
        }

        static object Make(Type type, string name, GameObject owner, int depth)
        {
            if (type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type)) return null;
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (depth >= MaxDepth) return null;
                // Made inactive and filled before it joins the owner, so its Awake sees its own references.
                var go = new GameObject(name);
                go.SetActive(false);
                go.transform.SetParent(owner.transform, false);
                if (owner.GetComponent<RectTransform>() != null) go.AddComponent<RectTransform>();
                object made = go;
                if (type != typeof(GameObject))
                {
                    Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                    Fill(c, go, depth + 1);
                    made = c;
                }
                go.SetActive(true);
                return made;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
            if (typeof(UnityEngine.Object).IsAssignableFrom(type)) return Activator.CreateInstance(type, true);
            if (type.IsClass && type != typeof(string) && type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object instance = Activator.CreateInstance(type);
                if (depth < MaxDepth) Fill(instance, owner, depth + 1);
                return instance;
            }
            return null;
        }
    }
}
