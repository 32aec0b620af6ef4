using System;
using System.Collections;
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

        public static T Fill<T>(T component) where T : Component
        {
            Fill(component, component.gameObject, 0);
            return component;
        }

        /// <summary>Fills every component on the object and under it.</summary>
        public static GameObject FillAll(GameObject root)
        {
            foreach (Component c in root.GetComponentsInChildren<Component>(true)) Fill(c, c.gameObject, 0);
            return root;
        }

        static void Fill(object target, GameObject owner, int depth)
        {
            for (Type t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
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
            if (type == typeof(GameObject))
            {
                if (depth >= MaxDepth) return null;
                var go = new GameObject(name);
                go.transform.SetParent(owner.transform, false);
                return go;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (depth >= MaxDepth) return null;
                // Made inactive, filled, then activated, so its Awake sees its own references.
                var go = new GameObject(name);
                go.SetActive(false);
                go.transform.SetParent(owner.transform, false);
                Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                Fill(c, go, depth + 1);
                go.SetActive(true);
                return c;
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
