// Stand-in for UnityEngine.Object (UnityEngine.CoreModule): identity, destroy, instantiate, find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Identity rests on a counter-assigned instance ID and a destroyed flag: == and the bool
    /// conversion treat destroyed objects as null, a component's name reads and writes its
    /// GameObject's, Destroy defers to EngineLoop, Instantiate to Cloner, and the Find methods walk
    /// EngineLoop.SceneObjects, yielding each matching GameObject and then its live matching
    /// components.
    /// </summary>
    public enum FindObjectsSortMode { None }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        private static int s_nextId;
        private int _instanceId = ++s_nextId;
        private string _name = string.Empty;
        internal bool _destroyed;

        public string name
        {
            get => this is Component c && c._gameObject != null ? c._gameObject._name : _name;
            set
            {
                if (this is Component c && c._gameObject != null)
                {
                    c._gameObject._name = value;
                }
                else
                {
                    _name = value;
                }
            }
        }

        internal string _nameRaw { get => _name; set => _name = value; }

        public int GetInstanceID() => _instanceId;

        public override int GetHashCode() => _instanceId;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        public override string ToString() => IsAlive(this) ? $"{name} ({GetType().FullName})" : "null";

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o._destroyed;

        public static implicit operator bool(Object o) => IsAlive(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null);
            bool bNull = ReferenceEquals(b, null);
            if (aNull || bNull)
            {
                return aNull ? !IsAlive(b) : !IsAlive(a);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        // ---- destroy ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// The body is empty, so the call has no effect here, whereas Unity keeps the target alive
        /// when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // ---- instantiate ----

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, (position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, (position, rotation));

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy._instanceId = ++s_nextId;
            return copy;
        }

        // ---- find ----

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in EngineLoop.SceneObjects.ToArray())
            {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go._components.ToArray())
                {
                    if (!c._destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => FindAll(type, includeInactive).ToArray();

        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T), false).Cast<T>().ToArray();

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindAll(typeof(T), includeInactive).Cast<T>().ToArray();

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);

        public static T FindObjectOfType<T>() where T : Object => (T)FindAll(typeof(T), false).FirstOrDefault();

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();

        public static Object FindAnyObjectByType(Type type) => FindAll(type, false).FirstOrDefault();
    }
}
