// Stand-in for Unity.Behavior's BlackboardVariable and BlackboardVariable<T> (com.unity.behavior):
// a named, typed value shared by the nodes of a graph and the agent's blackboard.
// Stand-in only: IsLocal (never linked to the blackboard), BlackboardVariable.Link<T>(name) and
// BlackboardVariable.Local<T>(value) for hosts that build graphs in code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Behavior
{
    [Serializable]
    public abstract class BlackboardVariable
    {
        /// <summary>The blackboard variable this one is linked to; empty means the field's own name.</summary>
        public string Name;

        /// <summary>Stand-in: a local variable keeps its own value and is never linked by name.</summary>
        public bool IsLocal;

        public event System.Action OnValueChanged;

        public abstract Type Type { get; }

        public abstract object ObjectValue { get; set; }

        protected void InvokeValueChanged() => OnValueChanged?.Invoke();

        /// <summary>Stand-in: a variable that links to the blackboard variable named <paramref name="name"/>.</summary>
        public static BlackboardVariable<T> Link<T>(string name) => new BlackboardVariable<T> { Name = name };

        /// <summary>Stand-in: a constant of the node, never linked.</summary>
        public static BlackboardVariable<T> Local<T>(T value) => new BlackboardVariable<T>(value) { IsLocal = true };

        internal abstract BlackboardVariable Duplicate();

        internal abstract void LinkTo(BlackboardVariable source);

        internal static bool IsObjectType(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);

        internal static bool CanCast(Type from, Type to) => to.IsAssignableFrom(from) || (IsObjectType(from) && IsObjectType(to));

        // Casts a value for a variable of type target: same type, GameObject <-> Component, enum/number conversions.
        internal static bool TryCast(object value, Type target, out object result)
        {
            result = null;
            if (value == null || (value is UnityEngine.Object uo && !uo))
            {
                result = target.IsValueType ? Activator.CreateInstance(target) : null;
                return true;
            }
            if (target.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }
            if (target == typeof(GameObject) && value is Component component)
            {
                result = component.gameObject;
                return true;
            }
            if (typeof(Component).IsAssignableFrom(target) && (value is GameObject || value is Component))
            {
                result = value is GameObject go ? go.GetComponent(target) : ((Component)value).GetComponent(target);
                return true;
            }
            try
            {
                if (target.IsEnum && (value is Enum || value.GetType().IsPrimitive))
                {
                    result = Enum.ToObject(target, Convert.ToInt64(value));
                    return true;
                }
                if (target.IsPrimitive && value is IConvertible)
                {
                    result = Convert.ChangeType(value, target);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public override string ToString() => $"{Name}: {ObjectValue}";
    }

    [Serializable]
    public class BlackboardVariable<T> : BlackboardVariable
    {
        [SerializeField] private T m_Value;

        // Set when this variable stands for a blackboard variable of another (GameObject/Component) type.
        [NonSerialized] private BlackboardVariable _source;

        public BlackboardVariable()
        {
        }

        public BlackboardVariable(T value)
        {
            m_Value = value;
        }

        public T Value
        {
            get
            {
                if (_source == null)
                {
                    return m_Value;
                }
                return TryCast(_source.ObjectValue, typeof(T), out object v) && v != null ? (T)v : default;
            }
            set
            {
                if (_source != null)
                {
                    if (TryCast(value, _source.Type, out object v))
                    {
                        _source.ObjectValue = v;
                    }
                    return;
                }
                if (EqualityComparer<T>.Default.Equals(m_Value, value))
                {
                    return;
                }
                m_Value = value;
                InvokeValueChanged();
            }
        }

        public override Type Type => typeof(T);

        public override object ObjectValue
        {
            get => Value;
            set
            {
                if (!TryCast(value, typeof(T), out object v))
                {
                    throw new InvalidCastException($"Cannot assign {value?.GetType().Name} to blackboard variable '{Name}' of type {typeof(T).Name}");
                }
                Value = v == null ? default : (T)v;
            }
        }

        public static implicit operator T(BlackboardVariable<T> variable) => variable.Value;

        internal override BlackboardVariable Duplicate() => new BlackboardVariable<T>(m_Value) { Name = Name, IsLocal = IsLocal };

        internal override void LinkTo(BlackboardVariable source)
        {
            _source = source;
            source.OnValueChanged += InvokeValueChanged;
        }
    }
}
