// Stands in for UnityEngine.GameObject: a named node holding a Transform and components, active flags,
// tags, and the lookups (Find, FindWithTag, GetComponent...) over the stand-in's live objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// CreatePrimitive here only gives the object a MeshFilter with a new empty Mesh named after
    /// the type and a MeshRenderer. Unity also adds a matching collider and uses a shared built-in
    /// mesh.
    /// </summary>
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool selfActive = true;
        internal bool isAsset, dying;
        internal int sceneHandle;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            objName = name;
            isAsset = Engine.assetMode > 0;
            bool rect = components != null && components.Contains(typeof(RectTransform));
            var t = rect ? new RectTransform() : new Transform();
            t.go = this;
            comps.Add(t);
            Engine.Register(this);
            if (components != null)
                foreach (var c in components)
                    if (c != typeof(Transform) && c != typeof(RectTransform)) AddComponent(c);
        }

        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset) return false;
                for (var t = transform; t != null; t = t.parentT)
                    if (!t.go.selfActive) return false;
                return true;
            }
        }
        [Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }
        /// <summary>
        /// This setter accepts any string as a tag. Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get => tagValue; set => tagValue = value; }
        public int layer { get; set; }

        public void SetActive(bool value)
        {
            if (destroyed || value == selfActive) return;
            if (value) { selfActive = true; if (activeInHierarchy) Engine.Activate(this); }
            else { bool was = activeInHierarchy; selfActive = false; if (was) Engine.Deactivate(this); }
        }
        public bool CompareTag(string tag) => tagValue == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) { foreach (var c in comps) if (!c.destroyed && type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => comps.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => Engine.InChildren(this, type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Engine.InChildren(this, typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Engine.InChildren(this, type, includeInactive).ToArray();
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type) => Engine.InParent(this, type, false).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Engine.InParent(this, typeof(T), includeInactive).Cast<T>().ToArray();


        /// <summary>
        /// A tag that is not defined only finds no object here, so the result is null. Unity throws
        /// instead.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Engine.Live().FirstOrDefault(g => g.tagValue == tag && g.activeInHierarchy);
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/');
                int i = parts.IndexOf('/');
                string first = parts.Substring(0, i);
                foreach (var r in Engine.Roots())
                    if (r.name == first && r.activeInHierarchy)
                    {
                        var t = r.transform.Find(parts.Substring(i + 1));
                        if (t != null && t.go.activeInHierarchy) return t.go;
                    }
                return null;
            }
            return Engine.Live().FirstOrDefault(g => g.objName == name && g.activeInHierarchy);
        }
        public static GameObject CreatePrimitive(PrimitiveType type) { var g = new GameObject(type.ToString()); g.AddComponent<MeshFilter>().mesh = new Mesh { name = type.ToString() }; g.AddComponent<MeshRenderer>(); return g; }
    }
}
