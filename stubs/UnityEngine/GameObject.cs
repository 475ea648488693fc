// Stand-in for UnityEngine.GameObject (UnityEngine.CoreModule): components, activation, tags, layers, find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        // New GameObjects are prefab templates (not in the scene, never ticked) while this is > 0.
        internal static int s_templateDepth;

        internal readonly List<Component> _components = new List<Component>();
        internal readonly bool _inScene;
        internal bool _activeSelf = true;
        private Transform _transform;
        private string _tag = "Untagged";

        public GameObject(string name)
        {
            _nameRaw = name;
            _inScene = s_templateDepth == 0;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (_inScene)
            {
                EngineLoop.SceneObjects.Add(this);
            }
        }

        public GameObject gameObject => this;

        public Transform transform => _transform;

        /// <summary>
        /// Any integer is stored as the layer here, whereas Unity accepts only layers 0 to 31 and
        /// logs an error for anything else.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        public string tag
        {
            get => _tag;
            // Any non-empty string is accepted as a tag here, and null or empty falls back to
            // Untagged, whereas Unity throws when the tag is not defined in the tag manager.
            set => _tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public bool CompareTag(string tag) => _tag == tag;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t._parent)
                {
                    if (!t._gameObject._activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // A scene object that is active in hierarchy takes part in the player loop.
        internal bool IsLive => _inScene && !_destroyed && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            var before = Lifecycle.CaptureActive(_transform);
            _activeSelf = value;
            Lifecycle.ApplyActiveChange(before);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (!componentType.IsInstanceOfType(_transform))
                {
                    UseTransform(componentType);
                }
                return _transform;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && !t.IsInterface && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            // Only RequireComponent is honoured here; DisallowMultipleComponent is not checked,
            // whereas Unity refuses a second instance of such a component, logs an error and
            // returns null.
            Component c = AddComponentRaw(componentType);
            if (IsLive && !Lifecycle.Held)
            {
                Lifecycle.Activate(c);
            }
            else if (IsLive)
            {
                Lifecycle.HoldActivate(c);
            }
            return c;
        }

        // Swaps the Transform for a subclass (RectTransform), keeping place, values and children.
        internal void UseTransform(Type type)
        {
            var t = (Transform)Activator.CreateInstance(type, true);
            Transform old = _transform;
            t._gameObject = this;
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            t._parent = old._parent;
            if (old._parent != null)
            {
                old._parent._children[old._parent._children.IndexOf(old)] = t;
            }
            foreach (Transform child in old._children)
            {
                child._parent = t;
                t._children.Add(child);
            }
            old._children.Clear();
            old._destroyed = true;
            _components[_components.IndexOf(old)] = t;
            _transform = t;
        }

        // Creates and attaches a component without any message (loader and cloner).
        internal Component AddComponentRaw(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            _components.Add(c);
            return c;
        }

        private IEnumerable<Component> Live => _components.Where(c => !ReferenceEquals(c, null) && !c._destroyed);

        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>() => (T)(object)Live.FirstOrDefault(c => c is T);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();

        internal IEnumerable<Component> InChildren(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            foreach (Component c in Live.ToArray())
            {
                yield return c;
            }
            foreach (Transform child in _transform._children.ToArray())
            {
                foreach (Component c in child._gameObject.InChildren(includeInactive))
                {
                    yield return c;
                }
            }
        }

        internal IEnumerable<Component> InParent(bool includeInactive)
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                if (!includeInactive && !t._gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in t._gameObject.Live.ToArray())
                {
                    yield return c;
                }
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)InChildren(includeInactive).FirstOrDefault(c => c is T);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(includeInactive).OfType<T>().ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(InChildren(includeInactive).OfType<T>());
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)InParent(includeInactive).FirstOrDefault(c => c is T);

        // ---- find ----

        public static GameObject Find(string name)
        {
            if (name != null && name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/', 2);
                foreach (GameObject root in EngineLoop.SceneObjects.Where(g => g.IsLive && g.transform.parent == null && g.name == parts[0]))
                {
                    Transform found = root.transform.Find(parts[1]);
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
                return null;
            }
            return EngineLoop.SceneObjects.FirstOrDefault(g => g.IsLive && g.name == name);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// A tag that is not defined just yields null in this stub, unlike Unity, which throws for
        /// a tag missing from the tag manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => EngineLoop.SceneObjects.FirstOrDefault(g => g.IsLive && g._tag == tag);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                    go.AddComponent<CapsuleCollider>();
                    break;
                case PrimitiveType.Plane:
                case PrimitiveType.Quad:
                    go.AddComponent<MeshCollider>();
                    break;
                // Cylinder also lands here and gets a BoxCollider, whereas Unity gives its
                // cylinder primitive a CapsuleCollider.
                default:
                    go.AddComponent<BoxCollider>();
                    break;
            }
            return go;
        }
    }
}
