// Stand-in for UnityEngine.GameObject (the engine cannot be had here): components, hierarchy, active state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool dontDestroyOnLoad;
        [NonSerialized] internal bool isPrefabAsset;
        internal bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        /// <summary>The cloner makes objects without a transform of their own and adds the copied one.</summary>
        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            if (withTransform) AddComponentCore(new Transform(), false);
            Engine.Register(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here, while Unity throws for a tag that is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => active;

        /// <summary>Active itself and all its parents, and part of the scene (not a prefab asset).</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (!active || destroyed) return false;
                Transform parent = transform.parent;
                return parent == null ? !isPrefabAsset : parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            bool before = activeInHierarchy;
            active = value;
            bool after = activeInHierarchy;
            if (before != after) Engine.OnHierarchyActiveChanged(this, after);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (componentType.IsSubclassOf(typeof(Transform)))
                return Engine.ReplaceTransform(this, componentType);
            var component = (Component)Activator.CreateInstance(componentType, true);
            return AddComponentCore(component, true);
        }

        internal Component AddComponentCore(Component component, bool runLifeCycle)
        {
            component.gameObject = this;
            components.Add(component);
            if (runLifeCycle) Engine.OnComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        /// <summary>Depth first, this object first; inactive objects (and what is under them) only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeSelf) return;
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children.ToArray()) CollectInChildren(child.gameObject, includeInactive, result);
        }

        /// <summary>
        /// Objects on the way up are searched even when inactive, while Unity's overload without
        /// includeInactive returns only components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null && !(c is Object o && o == null)) return c;
            }
            return default;
        }

        /// <summary>Finds an active GameObject by name, or by a path of names separated by '/'.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/', 2);
                foreach (GameObject root in Engine.RootGameObjects())
                {
                    if (root.name != parts[0] || !root.activeInHierarchy) continue;
                    Transform found = root.transform.Find(parts[1]);
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return Engine.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }
}
