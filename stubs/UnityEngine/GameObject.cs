// Stand-in for Unity's GameObject: plain code so the game builds and runs without the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Engine.Objects.Add(this);
            AddNew(typeof(Transform));
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored as the layer here, while Unity only accepts 0 to 31 and logs an error
        /// for other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is kept as the tag here, whereas Unity throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) => this.tag == tag;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !IsDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            ChangeHierarchy(transform, () => active = value);
        }

        // Runs a change to activity or parenting, then sends Awake/OnEnable/OnDisable to the
        // behaviours whose active-in-hierarchy state it changed.
        internal static void ChangeHierarchy(Transform root, Action change)
        {
            var before = new List<(GameObject go, bool was)>();
            Collect(root, before);
            change();
            foreach (var (go, was) in before)
            {
                bool now = go.activeInHierarchy;
                if (was && !now) foreach (Component c in go.components.ToArray())
                    {
                        if (c is Behaviour b && b.enabledSelf) Engine.Send(b, "OnDisable");
                        if (c is MonoBehaviour m) m.StopAllCoroutines();
                    }
            }
            foreach (var (go, was) in before)
                if (!was && go.activeInHierarchy) foreach (Component c in go.components.ToArray()) Engine.Activate(c);
        }
        static void Collect(Transform t, List<(GameObject, bool)> into)
        {
            into.Add((t.gameObject, t.gameObject.activeInHierarchy));
            foreach (Transform child in t.children) Collect(child, into);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform existing) return existing;
                return transform.BecomeRect();
            }
            if (type.GetCustomAttribute<DisallowMultipleComponent>(true) != null && components.Any(c => type.IsInstanceOfType(c)))
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + name + " because such a component is already added.");
                return null;
            }
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
                if (!components.Any(c => require.m_Type0.IsInstanceOfType(c))) AddComponent(require.m_Type0);
            Component added = AddNew(type);
            if (activeInHierarchy) Engine.Activate(added);
            return added;
        }

        Component AddNew(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            component.name = name;
            components.Add(component);
            Engine.Components.Add(component);
            return component;
        }

        internal void ReplaceTransform(Transform replacement)
        {
            replacement.owner = this;
            replacement.name = name;
            Engine.Components[Engine.Components.IndexOf(components[0])] = replacement;
            components[0].IsDestroyed = true;
            components[0] = replacement;
        }

        internal void RemoveComponent(Component c)
        {
            if (c.IsDestroyed) return;
            if (activeInHierarchy && c is Behaviour b && b.enabledSelf) Engine.Send(b, "OnDisable");
            if (c is MonoBehaviour mb && mb.awoken) Engine.Send(mb, "OnDestroy");
            if (c is MonoBehaviour m) m.StopAllCoroutines();
            components.Remove(c);
            Engine.Components.Remove(c);
            c.IsDestroyed = true;
            c.OnDestroyedByEngine();
        }

        internal void DestroyNow()
        {
            if (IsDestroyed) return;
            if (activeInHierarchy) ChangeHierarchy(transform, () => active = false);
            DestroyTree();
            transform.SetParentRaw(null);
        }

        void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
            for (int i = components.Count - 1; i >= 1; i--)
                if (components[i] is MonoBehaviour mb && mb.awoken) Engine.Send(mb, "OnDestroy");
            foreach (Component c in components) { if (c is MonoBehaviour m) m.StopAllCoroutines(); Engine.Components.Remove(c); c.IsDestroyed = true; c.OnDestroyedByEngine(); }
            Engine.Objects.Remove(this);
            IsDestroyed = true;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) Gather(transform, includeInactive, found);
            return found.ToArray();
        }
        static void Gather<T>(Transform t, bool includeInactive, List<T> into)
        {
            if (!includeInactive && !t.gameObject.activeSelf) return;
            into.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children) Gather(child, includeInactive, into);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null) return found;
                }
            return default;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.CreatePrimitiveMesh(type);
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                // Plane and Quad get a BoxCollider here, 10 by 0 by 10 for Plane and 1 by 1 by 0
                // for Quad, while Unity gives both a MeshCollider.
                default: go.AddComponent<BoxCollider>().size = type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f) : new Vector3(1f, 1f, 0f); break;
            }
            return go;
        }
    }
}
