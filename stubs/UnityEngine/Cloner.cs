// Stand-in for Unity's Instantiate: copies a GameObject hierarchy with its components and serialized fields,
// re-pointing references to objects inside the copied hierarchy to their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static readonly Assembly StubAssembly = typeof(Cloner).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? pose)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            switch (original)
            {
                case GameObject go:
                    return CloneHierarchy(go, parent, worldStays, pose, map);
                case Component c:
                    CloneHierarchy(c.gameObject, parent, worldStays, pose, map);
                    return (Object)map[c];
                case ScriptableObject so:
                    ScriptableObject copy = ScriptableObject.CreateRaw(so.GetType());
                    map[so] = copy;
                    CopyFields(so, copy, map);
                    copy.name = so.name + "(Clone)";
                    ScriptableObject.WakeUp(copy);
                    return copy;
                default:
                    Object shallow = original.ShallowCopy();
                    shallow.name = original.name + "(Clone)";
                    return shallow;
            }
        }

        private static GameObject CloneHierarchy(GameObject original, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? pose, Dictionary<object, object> map)
        {
            var pairs = new List<(Component, Component)>();
            GameObject root = Build(original, null, map, pairs);
            root.name = original.name + "(Clone)";
            foreach ((Component src, Component dst) in pairs)
            {
                CopyFields(src, dst, map);
                if (src is Behaviour sb && dst is Behaviour db)
                {
                    db._enabled = sb._enabled;
                }
            }
            Transform t = root.transform;
            Transform ot = original.transform;
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
            }
            if (pose.HasValue)
            {
                t.position = pose.Value.pos;
                t.rotation = pose.Value.rot;
            }
            else if (ot._parent != null && (parent == null || worldStays))
            {
                t.position = ot.position;
                t.rotation = ot.rotation;
            }
            Lifecycle.ActivateTree(t);
            return root;
        }

        private static GameObject Build(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name);
            if (src.transform.GetType() != typeof(Transform))
            {
                dst.UseTransform(src.transform.GetType());
                pairs.Add((src.transform, dst.transform));
            }
            dst._activeSelf = src._activeSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.isStatic = src.isStatic;
            Transform t = dst.transform;
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
            }
            map[src] = dst;
            map[src.transform] = t;
            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed)
                {
                    continue;
                }
                Component copy = dst.AddComponentRaw(c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in src.transform._children)
            {
                Build(child.gameObject, t, map, pairs);
            }
            return dst;
        }

        private static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);

        // Fields Unity would serialize: public or [SerializeField]/[SerializeReference], not static, readonly or [NonSerialized].
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral)
            {
                return false;
            }
            bool reference = f.IsDefined(typeof(SerializeReference), false);
            if (!f.IsPublic && !reference && !f.IsDefined(typeof(SerializeField), false))
            {
                return false;
            }
            return reference || CanSerialize(f.FieldType, 0);
        }

        private static bool CanSerialize(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (depth > 1)
            {
                return false;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && CanSerialize(t.GetElementType(), depth + 1);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                // Unity does not serialize nested collections such as List<List<int>>, but here
                // the element check at depth 1 still accepts primitive elements, so such a field
                // counts as serialized and gets copied.
                return CanSerialize(t.GetGenericArguments()[0], depth + 1);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract)
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Assembly == StubAssembly);
        }

        // Copies what Unity serializes; stand-in components also copy their public settable properties (collider size ...)
        // where the copy's value differs, so runtime state such as an agent's destination is not set on the copy.
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            bool stubComponent = src is Component && src.GetType().Assembly == StubAssembly;
            for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f))
                    {
                        f.SetValue(dst, CopyValue(f.GetValue(src), map));
                    }
                }
                if (!stubComponent)
                {
                    continue;
                }
                foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (p.SetMethod?.IsPublic == true && p.GetMethod?.IsPublic == true && p.GetIndexParameters().Length == 0)
                    {
                        try
                        {
                            object value = CopyValue(p.GetValue(src), map);
                            if (!Equals(value, p.GetValue(dst)))
                            {
                                p.SetValue(dst, value);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            Type t = value.GetType();
            if (value is Object o)
            {
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            }
            if (t.IsValueType || value is string || value is Delegate || value is Type)
            {
                return value;
            }
            // Shared instances of plain serializable classes map to one copy, so two fields that
            // pointed at one object still share one after cloning; Unity serializes such fields
            // inline unless they are marked [SerializeReference], which gives each field its own
            // copy.
            if (map.TryGetValue(value, out object seen))
            {
                return seen;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[value] = list;
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map));
                }
                return list;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != StubAssembly && t.Assembly != typeof(object).Assembly)
            {
                object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(t, true)
                    : RuntimeHelpers.GetUninitializedObject(t);
                map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
