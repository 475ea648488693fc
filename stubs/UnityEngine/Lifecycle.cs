// Stand-in for Unity's native message dispatch (Awake/OnEnable/Start/... found by reflection) and activation rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string), Func<object, object>> s_messages = new Dictionary<(Type, string), Func<object, object>>();
        private static readonly List<Component> s_held = new List<Component>();
        internal static int s_holdDepth;

        internal static bool Held => s_holdDepth > 0;

        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            for (Type t = type; t != null && !UnityJson.IsStubBase(t); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        private static Func<object, object> GetMessage(Type type, string name)
        {
            if (s_messages.TryGetValue((type, name), out Func<object, object> f))
            {
                return f;
            }
            MethodInfo m = FindMethod(type, name, 0);
            if (m != null)
            {
                ParameterExpression p = Expression.Parameter(typeof(object));
                Expression call = Expression.Call(Expression.Convert(p, m.DeclaringType), m);
                Expression body = m.ReturnType == typeof(void)
                    ? Expression.Block(call, Expression.Constant(null))
                    : Expression.Convert(call, typeof(object));
                f = Expression.Lambda<Func<object, object>>(body, p).Compile();
            }
            s_messages[(type, name)] = f;
            return f;
        }

        // Calls a parameterless message; exceptions are logged as Unity does. Returns what the method returned.
        internal static object Call(object target, string name)
        {
            Func<object, object> f = GetMessage(target.GetType(), name);
            if (f == null)
            {
                return null;
            }
            try
            {
                return f(target);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal static void CallWithArg(object target, string name, object arg)
        {
            // Only a method with exactly one parameter is found, so a handler declared without its
            // argument is never called here, whereas Unity also calls the parameterless form of
            // messages such as OnCollisionEnter.
            MethodInfo m = FindMethod(target.GetType(), name, 1);
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(target, new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        // ---- activation ----

        internal static void Activate(Component c)
        {
            GameObject go = c._gameObject;
            if (c._destroyed || go == null || !go.IsLive)
            {
                return;
            }
            if (!c._awoken)
            {
                c._awoken = true;
                c.EngineAwake();
                if (c is MonoBehaviour mb)
                {
                    EngineLoop.Behaviours.Add(mb);
                    Call(mb, "Awake");
                }
            }
            if (c is Behaviour b && b._enabled && !b._enableCalled && !b._destroyed && go.IsLive)
            {
                Enable(b);
            }
        }

        internal static void HoldActivate(Component c) => s_held.Add(c);

        internal static void ReleaseHeld()
        {
            while (s_holdDepth == 0 && s_held.Count > 0)
            {
                Component[] held = s_held.ToArray();
                s_held.Clear();
                foreach (Component c in held)
                {
                    Activate(c);
                }
            }
        }

        internal static void Enable(Behaviour b)
        {
            if (b._enableCalled)
            {
                return;
            }
            b._enableCalled = true;
            if (b is MonoBehaviour mb)
            {
                Call(mb, "OnEnable");
                if (!mb._started && !mb._startQueued)
                {
                    mb._startQueued = true;
                    EngineLoop.PendingStart.Add(mb);
                }
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b._enableCalled)
            {
                return;
            }
            b._enableCalled = false;
            if (b is MonoBehaviour mb)
            {
                Call(mb, "OnDisable");
            }
        }

        internal static List<(GameObject go, bool wasLive)> CaptureActive(Transform root)
        {
            var list = new List<(GameObject, bool)>();
            if (root._gameObject._inScene)
            {
                Collect(root, list);
            }
            return list;
        }

        private static void Collect(Transform t, List<(GameObject, bool)> list)
        {
            list.Add((t._gameObject, t._gameObject.IsLive));
            foreach (Transform child in t._children)
            {
                Collect(child, list);
            }
        }

        internal static void ApplyActiveChange(List<(GameObject go, bool wasLive)> before)
        {
            foreach ((GameObject go, bool wasLive) in before)
            {
                bool now = go.IsLive;
                if (wasLive && !now)
                {
                    foreach (Component c in go._components.ToArray())
                    {
                        if (c is Behaviour b)
                        {
                            Disable(b);
                        }
                        if (c is MonoBehaviour mb)
                        {
                            Coroutines.StopAll(mb);
                        }
                    }
                }
                else if (!wasLive && now)
                {
                    foreach (Component c in go._components.ToArray())
                    {
                        if (Held)
                        {
                            HoldActivate(c);
                        }
                        else
                        {
                            Activate(c);
                        }
                    }
                }
            }
        }

        // Awake/OnEnable for every component of a freshly built hierarchy (instantiate).
        internal static void ActivateTree(Transform root)
        {
            var list = new List<(GameObject, bool)>();
            Collect(root, list);
            foreach ((GameObject go, bool _) in list)
            {
                if (!go.IsLive)
                {
                    continue;
                }
                foreach (Component c in go._components.ToArray())
                {
                    if (Held)
                    {
                        HoldActivate(c);
                    }
                    else
                    {
                        Activate(c);
                    }
                }
            }
        }

        // ---- destroy ----

        internal static void DestroyGameObject(GameObject go)
        {
            if (go._destroyed)
            {
                return;
            }
            var list = new List<(GameObject, bool)>();
            Collect(go.transform, list);
            foreach ((GameObject g, bool _) in list)
            {
                foreach (Component c in g._components.ToArray())
                {
                    if (c is Behaviour b)
                    {
                        Disable(b);
                    }
                    if (c is MonoBehaviour mb)
                    {
                        Coroutines.StopAll(mb);
                    }
                }
            }
            foreach ((GameObject g, bool _) in list)
            {
                foreach (Component c in g._components.ToArray())
                {
                    DestroyComponentCore(c);
                }
                g._destroyed = true;
                EngineLoop.SceneObjects.Remove(g);
            }
            go.transform._parent?._children.Remove(go.transform);
            go.transform._parent = null;
        }

        internal static void DestroyComponent(Component c)
        {
            if (c._destroyed)
            {
                return;
            }
            if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted.");
                return;
            }
            if (c is Behaviour b)
            {
                Disable(b);
            }
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
            }
            DestroyComponentCore(c);
            c._gameObject?._components.Remove(c);
        }

        private static void DestroyComponentCore(Component c)
        {
            if (c._destroyed)
            {
                return;
            }
            if (c._awoken && c is MonoBehaviour mb)
            {
                Call(mb, "OnDestroy");
            }
            try
            {
                c.EngineDestroy();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            c._destroyed = true;
        }
    }
}
