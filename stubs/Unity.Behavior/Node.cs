// Stand-in for Unity.Behavior's Node, Action, Composite, Modifier and Condition (com.unity.behavior).
// A node's life: OnStart when it is entered (its Status), OnUpdate each frame while Running, OnEnd when it
// leaves (Success, Failure or aborted). Waiting keeps the node active without updating it until its parent
// ends it. A node that throws is logged and fails.
// Stand-in only: TickNode/EndNode let composites written in code run their children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Unity.Behavior
{
    [Serializable]
    public abstract class Node
    {
        public enum Status
        {
            Uninitialized,
            Running,
            Success,
            Failure,
            Waiting
        }

        [NonSerialized] private bool _active;

        public Status CurrentStatus { get; private set; }

        /// <summary>The agent's GameObject.</summary>
        public GameObject GameObject { get; internal set; }

        internal bool IsActive => _active;

        protected virtual Status OnStart() => Status.Running;

        protected virtual Status OnUpdate() => Status.Success;

        protected virtual void OnEnd()
        {
        }

        protected virtual void OnDeserialize()
        {
        }

        protected void LogFailure(string message, bool isWarning = false)
        {
            string text = $"[{GetType().Name}] {message}";
            if (isWarning)
            {
                Debug.LogWarning(text);
            }
            else
            {
                Debug.LogError(text);
            }
        }

        /// <summary>Stand-in: starts the node if it is not active, else updates it; returns its status.</summary>
        protected static Status TickNode(Node node) => node.Execute();

        protected static bool IsDone(Status status) => status == Status.Success || status == Status.Failure;

        internal Status Execute()
        {
            try
            {
                if (!_active)
                {
                    _active = true;
                    CurrentStatus = Status.Failure;
                    CurrentStatus = OnStart();
                }
                else if (CurrentStatus == Status.Running)
                {
                    CurrentStatus = OnUpdate();
                }
                if (CurrentStatus == Status.Uninitialized)
                {
                    CurrentStatus = Status.Running;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[{GetType().Name}] {e}");
                CurrentStatus = Status.Failure;
            }
            if (IsDone(CurrentStatus))
            {
                Finish();
            }
            return CurrentStatus;
        }

        internal void Abort()
        {
            if (_active)
            {
                Finish();
                CurrentStatus = Status.Failure;
            }
        }

        private void Finish()
        {
            _active = false;
            foreach (object part in GraphParts.Of(this))
            {
                if (part is Node child)
                {
                    child.Abort();
                }
            }
            try
            {
                OnEnd();
            }
            catch (Exception e)
            {
                Debug.LogError($"[{GetType().Name}] {e}");
            }
        }

        internal Node CloneRaw()
        {
            var copy = (Node)MemberwiseClone();
            copy._active = false;
            copy.CurrentStatus = Status.Uninitialized;
            return copy;
        }
    }

    [Serializable]
    public abstract class Action : Node
    {
    }

    [Serializable]
    public abstract class Composite : Node
    {
        public List<Node> Children = new List<Node>();
    }

    [Serializable]
    public abstract class Modifier : Node
    {
        public Node Child;
    }

    [Serializable]
    public abstract class Condition
    {
        /// <summary>The agent's GameObject.</summary>
        public GameObject GameObject { get; internal set; }

        public abstract bool IsTrue();

        public virtual void OnStart()
        {
        }

        public virtual void OnEnd()
        {
        }

        internal Condition CloneRaw() => (Condition)MemberwiseClone();
    }

    // Finds by reflection what a node holds in its serialized fields: child nodes and conditions (single, arrays,
    // lists) and blackboard variables; clones a tree and links its variables to a blackboard by name.
    internal static class GraphParts
    {
        private enum Kind { Part, Parts, Var, Vars }

        private static readonly Dictionary<Type, List<(FieldInfo Field, Kind Kind)>> s_fields = new();

        private static bool IsPart(Type t) => typeof(Node).IsAssignableFrom(t) || typeof(Condition).IsAssignableFrom(t);

        private static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        private static List<(FieldInfo, Kind)> Fields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var list))
                {
                    return list;
                }
                list = new List<(FieldInfo, Kind)>();
                for (Type t = type; t != null && t != typeof(Node) && t != typeof(Condition) && t != typeof(object); t = t.BaseType)
                {
                    // Private fields count even without SerializeField, and only NonSerialized
                    // excludes one, so a node or variable in a private unmarked field is cloned
                    // and linked here, though Unity's serializer would skip that field.
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            continue;
                        }
                        Type element = ElementType(f.FieldType);
                        if (IsPart(f.FieldType))
                        {
                            list.Add((f, Kind.Part));
                        }
                        else if (typeof(BlackboardVariable).IsAssignableFrom(f.FieldType))
                        {
                            list.Add((f, Kind.Var));
                        }
                        else if (element != null && IsPart(element))
                        {
                            list.Add((f, Kind.Parts));
                        }
                        else if (element != null && typeof(BlackboardVariable).IsAssignableFrom(element))
                        {
                            list.Add((f, Kind.Vars));
                        }
                    }
                }
                s_fields[type] = list;
                return list;
            }
        }

        public static IEnumerable<object> Of(object owner)
        {
            foreach (var (field, kind) in Fields(owner.GetType()))
            {
                object value = field.GetValue(owner);
                if (kind == Kind.Part && value != null)
                {
                    yield return value;
                }
                else if (kind == Kind.Parts && value is IList items)
                {
                    foreach (object item in items)
                    {
                        if (item != null)
                        {
                            yield return item;
                        }
                    }
                }
            }
        }

        public static object Clone(object part)
        {
            object copy = part is Node node ? node.CloneRaw() : ((Condition)part).CloneRaw();
            foreach (var (field, kind) in Fields(copy.GetType()))
            {
                object value = field.GetValue(copy);
                if (value == null)
                {
                    continue;
                }
                switch (kind)
                {
                    case Kind.Part:
                        field.SetValue(copy, Clone(value));
                        break;
                    case Kind.Var:
                        field.SetValue(copy, ((BlackboardVariable)value).Duplicate());
                        break;
                    default:
                        field.SetValue(copy, MapList((IList)value, item => item == null ? null : item is BlackboardVariable v ? v.Duplicate() : Clone(item)));
                        break;
                }
            }
            return copy;
        }

        public static void Link(object part, Blackboard blackboard, GameObject self)
        {
            if (part is Node node)
            {
                node.GameObject = self;
            }
            else
            {
                ((Condition)part).GameObject = self;
            }
            foreach (var (field, kind) in Fields(part.GetType()))
            {
                object value = field.GetValue(part);
                switch (kind)
                {
                    case Kind.Part:
                        if (value != null)
                        {
                            Link(value, blackboard, self);
                        }
                        break;
                    case Kind.Parts:
                        foreach (object item in (IList)value ?? Array.Empty<object>())
                        {
                            if (item != null)
                            {
                                Link(item, blackboard, self);
                            }
                        }
                        break;
                    case Kind.Var:
                        field.SetValue(part, LinkVariable((BlackboardVariable)value, field.FieldType, field.Name, blackboard, part));
                        break;
                    case Kind.Vars:
                        if (value != null)
                        {
                            field.SetValue(part, MapList((IList)value, item => item == null ? null :
                                LinkVariable((BlackboardVariable)item, item.GetType(), ((BlackboardVariable)item).Name, blackboard, part)));
                        }
                        break;
                }
            }
        }

        private static BlackboardVariable LinkVariable(BlackboardVariable current, Type fieldType, string fieldName, Blackboard blackboard, object owner)
        {
            if (current != null && current.IsLocal)
            {
                return current;
            }
            // Matches the blackboard by name, or by the field's own name when the variable has
            // none, where Unity Behavior links a field to a blackboard variable by the id set in
            // the graph editor; a field with no usable match keeps its variable or gets a new one
            // of the field's type.
            string name = string.IsNullOrEmpty(current?.Name) ? fieldName : current.Name;
            BlackboardVariable source = blackboard.Find(name);
            Type variableType = current?.GetType() ?? fieldType;
            if (source != null)
            {
                if (fieldType.IsInstanceOfType(source))
                {
                    return source;
                }
                if (variableType.IsGenericType && !variableType.IsAbstract &&
                    BlackboardVariable.CanCast(source.Type, variableType.GetGenericArguments()[0]))
                {
                    var proxy = (BlackboardVariable)Activator.CreateInstance(variableType);
                    proxy.Name = name;
                    proxy.LinkTo(source);
                    return proxy;
                }
                Debug.LogWarning($"[{owner.GetType().Name}] field '{fieldName}' ({variableType.Name}) can't link to blackboard variable '{name}' of type {source.Type.Name}");
            }
            if (current == null && !fieldType.IsAbstract)
            {
                current = (BlackboardVariable)Activator.CreateInstance(fieldType);
                current.Name = fieldName;
            }
            return current;
        }

        private static IList MapList(IList list, Func<object, object> map)
        {
            IList copy = list is Array array ? Array.CreateInstance(array.GetType().GetElementType(), array.Length) : (IList)Activator.CreateInstance(list.GetType());
            for (int i = 0; i < list.Count; i++)
            {
                if (copy is Array)
                {
                    copy[i] = map(list[i]);
                }
                else
                {
                    copy.Add(map(list[i]));
                }
            }
            return copy;
        }
    }
}
