// Stand-in for UnityEngine.ScriptableObject (UnityEngine.CoreModule).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = CreateRaw(type);
            WakeUp(so);
            return so;
        }

        // Instance without Awake/OnEnable (the loader fills the fields first).
        internal static ScriptableObject CreateRaw(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);

        internal static void WakeUp(ScriptableObject so)
        {
            Lifecycle.Call(so, "Awake");
            Lifecycle.Call(so, "OnEnable");
        }
    }
}
