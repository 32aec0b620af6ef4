// Stand-in for the engine's object copying behind Object.Instantiate (the engine cannot be had here): a deep copy of a
// GameObject with its children and components, with references inside the copied hierarchy pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly object Skip = new object();
        const int MaxDepth = 10;

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? placement)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)NewInstance(original.GetType());
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) { Engine.CallMessage(so, "Awake"); Engine.CallMessage(so, "OnEnable"); }
                return copy;
            }

            GameObject clone = CreateHierarchy(source, map);
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, pair.Value, map, 0);
            clone.name = source.name + "(Clone)";

            Transform ct = clone.transform, st = source.transform;
            if (parent != null) Engine.Reparent(ct, parent);
            if (placement.HasValue)
            {
                ct.position = placement.Value.position;
                ct.rotation = placement.Value.rotation;
            }
            else if (parent == null || worldPositionStays)
            {
                ct.position = st.position;
                ct.rotation = st.rotation;
            }

            var added = new List<MonoBehaviour>();
            CollectBehaviours(clone, added);
            foreach (MonoBehaviour mb in added) Engine.OnComponentAdded(mb);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CreateHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, false) { tag = source.tag, layer = source.layer, isStatic = source.isStatic };
            clone.active = source.activeSelf;
            map[source] = clone;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                var copy = (Component)NewInstance(c.GetType());
                clone.AddComponentCore(copy, false);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CreateHierarchy(child.gameObject, map);
                Engine.Reparent(childClone.transform, clone.transform);
            }
            return clone;
        }

        static void CollectBehaviours(GameObject go, List<MonoBehaviour> result)
        {
            foreach (Component c in go.components) if (c is MonoBehaviour mb) result.Add(mb);
            foreach (Transform child in go.transform.children) CollectBehaviours(child.gameObject, result);
        }

        static object NewInstance(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        static bool IsStub(Type t) => t.Assembly == typeof(Object).Assembly;

        /// <summary>Copies what the engine serializes: for the game's types public and [SerializeField] fields, for the
        /// stand-in's own types every field not marked [NonSerialized].</summary>
        static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                bool stub = IsStub(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!stub && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && f.GetCustomAttribute<SerializeReference>() == null) continue;
                    object value = CopyValue(f.GetValue(source), map, depth);
                    if (value != Skip) f.SetValue(target, value);
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            // A copied animator's controller gets its own state scripts (the engine makes them per animator).
            if (value is StateMachineBehaviour smb)
            {
                object own = NewInstance(smb.GetType());
                CopyFields(smb, own, map, depth + 1);
                return own;
            }
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || (type.IsValueType && IsStub(type))) return value;
            if (value is Delegate || depth >= MaxDepth) return Skip;
            // Arrays of arrays and lists of lists are copied element by element here. Unity's
            // serializer does not support such nested containers and does not carry them into the
            // copy.
            if (type.IsArray)
            {
                var source = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object element = CopyValue(source.GetValue(i), map, depth + 1);
                    if (element != Skip) copy.SetValue(element, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object element = CopyValue(item, map, depth + 1);
                    if (element == Skip) return Skip;
                    copy.Add(element);
                }
                return copy;
            }
            // Fields whose type is a generic class other than List are skipped here, although
            // Unity's serializer can copy fields of a [Serializable] generic class type.
            if (type.IsGenericType || !(IsStub(type) || (type.IsSerializable && type.Assembly != typeof(object).Assembly))) return Skip;
            object result = type.IsValueType ? value : NewInstance(type);
            CopyFields(value, result, map, depth + 1);
            return result;
        }
    }
}
