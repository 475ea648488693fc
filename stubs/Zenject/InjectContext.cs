// Stand-in for Zenject's InjectContext, LazyInject<T> and the reflection of injectable members (Extenject).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    /// <summary>What is being resolved, and for whom. FromMethod callbacks get one.</summary>
    public class InjectContext
    {
        /// <summary>
        /// This context carries only these members; Zenject's InjectContext also holds
        /// ParentContext, SourceType and FallBackValue, among others.
        /// </summary>
        public InjectContext(DiContainer container, Type memberType)
        {
            Container = container;
            MemberType = memberType;
        }

        public DiContainer Container { get; }

        public Type MemberType { get; }

        public object Identifier { get; set; }

        public bool Optional { get; set; }

        public Type ObjectType { get; set; }

        public object ObjectInstance { get; set; }

        public string MemberName { get; set; }
    }

    /// <summary>Resolves T on first access of Value, so two services can reach each other without a constructor cycle.</summary>
    public class LazyInject<T>
    {
        private readonly DiContainer _container;
        private readonly InjectContext _context;
        private bool _resolved;
        private T _value;

        public LazyInject(DiContainer container, InjectContext context)
        {
            _container = container;
            _context = context;
        }

        public T Value
        {
            get
            {
                if (!_resolved)
                {
                    _value = (T)_container.Resolve(_context);
                    _resolved = true;
                }

                return _value;
            }
        }
    }

    /// <summary>
    /// The constructor ([Inject] one, else the public one with most parameters) and the [Inject]
    /// fields, properties and methods of a type, base classes first.
    /// </summary>
    internal sealed class InjectTypeInfo
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly ConcurrentDictionary<Type, InjectTypeInfo> s_cache = new();

        public ConstructorInfo Constructor;
        public readonly List<(FieldInfo Member, InjectAttribute Attribute)> Fields = new();
        public readonly List<(PropertyInfo Member, InjectAttribute Attribute)> Properties = new();
        public readonly List<MethodInfo> Methods = new();

        public static InjectTypeInfo Get(Type type) => s_cache.GetOrAdd(type, Build);

        public static void SetProperty(PropertyInfo property, object instance, object value)
        {
            var setter = property.GetSetMethod(true);
            if (setter != null)
            {
                setter.Invoke(instance, new[] { value });
                return;
            }

            var backing = property.DeclaringType.GetField($"<{property.Name}>k__BackingField", Members);
            if (backing == null)
            {
                throw new ZenjectException($"[Inject] property '{property.DeclaringType.Name}.{property.Name}' has no setter.");
            }

            backing.SetValue(instance, value);
        }

        private static InjectTypeInfo Build(Type type)
        {
            var info = new InjectTypeInfo();
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            info.Constructor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), true))
                               ?? ctors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                               ?? ctors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();

            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }

            var seenMethods = new HashSet<MethodInfo>();
            foreach (var t in chain)
            {
                foreach (var field in t.GetFields(Members))
                {
                    if (field.GetCustomAttribute<InjectAttribute>(true) is { } attribute)
                    {
                        info.Fields.Add((field, attribute));
                    }
                }

                foreach (var property in t.GetProperties(Members))
                {
                    if (property.GetCustomAttribute<InjectAttribute>(true) is { } attribute)
                    {
                        info.Properties.Add((property, attribute));
                    }
                }

                foreach (var method in t.GetMethods(Members))
                {
                    if (method.IsDefined(typeof(InjectAttribute), true) && seenMethods.Add(method.GetBaseDefinition()))
                    {
                        info.Methods.Add(method);
                    }
                }
            }

            return info;
        }
    }
}
