// Stand-in for Zenject's DiContainer (Extenject): bindings, resolution, injection, instantiation, sub-containers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    /// <summary>
    /// Resolution looks in this container, then its parents; the nearest container with a matching
    /// binding answers a single Resolve, while ResolveAll (and List/array/IEnumerable members)
    /// gathers every match from the root down. Objects built for a binding are built by the
    /// container that owns the binding.
    /// </summary>
    public class DiContainer
    {
        [ThreadStatic] private static List<Binding> s_building;

        private readonly List<Binding> _bindings = new();
        private readonly Dictionary<Type, List<Binding>> _byContract = new();
        private readonly Dictionary<Type, object> _singles = new();
        private readonly InjectQueue _queue;

        internal readonly Dictionary<Type, SignalDeclaration> Signals = new();

        public DiContainer() : this(null)
        {
        }

        public DiContainer(DiContainer parent)
        {
            Parent = parent;
            _queue = parent?._queue ?? new InjectQueue();
            if (parent != null)
            {
                foreach (var binding in parent._bindings.Where(b => b.CopyIntoSubContainers))
                {
                    Add(binding.CloneFor(this));
                }
            }
        }

        public DiContainer Parent { get; }

        public DiContainer CreateSubContainer() => new DiContainer(this);

        // ---- binding ----

        public ConcreteIdBinder<TContract> Bind<TContract>() => new(NewBinding(new List<Type> { typeof(TContract) }, null));

        public FromBinder BindInterfacesTo<T>() => BindInterfacesTo(typeof(T));

        public FromBinder BindInterfacesTo(Type type) => new(NewBinding(type.GetInterfaces().ToList(), type));

        public FromBinder BindInterfacesAndSelfTo<T>() => BindInterfacesAndSelfTo(typeof(T));

        public FromBinder BindInterfacesAndSelfTo(Type type) => new(NewBinding(type.GetInterfaces().Append(type).ToList(), type));

        public bool HasBinding(Type contractType)
        {
            for (var c = this; c != null; c = c.Parent)
            {
                if (c._byContract.TryGetValue(contractType, out var list) && list.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public void Install<TInstaller>(params object[] extraArgs) where TInstaller : InstallerBase =>
            Instantiate<TInstaller>(extraArgs).InstallBindings();

        // ---- resolving ----

        public TContract Resolve<TContract>() => (TContract)Resolve(typeof(TContract));

        public object Resolve(Type contractType) => Resolve(new InjectContext(this, contractType));

        public List<TContract> ResolveAll<TContract>() => ResolveAll(typeof(TContract)).Cast<TContract>().ToList();

        public IList ResolveAll(Type contractType) => (IList)MakeCollection(typeof(List<>).MakeGenericType(contractType), contractType, ResolveAllInternal(new InjectContext(this, contractType), false));

        public object Resolve(InjectContext context)
        {
            if (TryResolve(context, out var value))
            {
                return value;
            }

            if (context.Optional)
            {
                return DefaultOf(context.MemberType);
            }

            throw new ZenjectException($"Unable to resolve '{Pretty(context.MemberType)}'{IdText(context.Identifier)}{WhileBuilding(context.ObjectType)}{Empty(context.MemberType)}.{Chain()}");
        }

        /// <summary>Stand-in helper: the instances of every binding of T in this container only, in binding order.</summary>
        internal List<T> ResolveAllLocal<T>() => ResolveAllInternal(new InjectContext(this, typeof(T)), true).Cast<T>().ToList();

        private bool TryResolve(InjectContext context, out object value)
        {
            var type = context.MemberType;
            for (var c = this; c != null; c = c.Parent)
            {
                var matches = c.Matches(context);
                if (matches.Count == 0)
                {
                    continue;
                }

                var instances = matches.SelectMany(b => c.GetInstances(b, context)).ToList();
                if (instances.Count > 1)
                {
                    throw new ZenjectException($"Found multiple matches ({instances.Count}) when only one was expected for type '{Pretty(type)}'{IdText(context.Identifier)}{WhileBuilding(context.ObjectType)}.{Chain()}");
                }

                value = instances.FirstOrDefault();
                return instances.Count == 1;
            }

            // When no container binds DiContainer, the requesting container answers for itself.
            // Zenject instead binds DiContainer to each container as it is created. So
            // HasBinding(typeof(DiContainer)) is false in this stub, and ResolveAll<DiContainer>()
            // or a List<DiContainer> member gives an empty list here, where Zenject finds
            // container bindings.
            if (type == typeof(DiContainer))
            {
                value = this;
                return true;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(LazyInject<>))
            {
                var inner = new InjectContext(this, type.GetGenericArguments()[0])
                {
                    Identifier = context.Identifier,
                    Optional = context.Optional,
                    ObjectType = context.ObjectType,
                    ObjectInstance = context.ObjectInstance,
                    MemberName = context.MemberName
                };
                value = Activator.CreateInstance(type, this, inner);
                return true;
            }

            var element = ElementType(type);
            if (element != null)
            {
                var all = ResolveAllInternal(new InjectContext(this, element) { Identifier = context.Identifier, ObjectType = context.ObjectType }, false);
                value = MakeCollection(type, element, all);
                return true;
            }

            value = null;
            return false;
        }

        private List<object> ResolveAllInternal(InjectContext context, bool localOnly)
        {
            var chain = new List<DiContainer>();
            for (var c = this; c != null && (!localOnly || c == this); c = c.Parent)
            {
                chain.Insert(0, c);
            }

            var result = new List<object>();
            foreach (var c in chain)
            {
                foreach (var binding in c.Matches(context))
                {
                    result.AddRange(c.GetInstances(binding, context));
                }
            }

            return result;
        }

        private List<Binding> Matches(InjectContext context)
        {
            if (!_byContract.TryGetValue(context.MemberType, out var list))
            {
                return new List<Binding>();
            }

            return list.Where(b => Equals(b.Id, context.Identifier) && (b.Condition == null || b.Condition(context))).ToList();
        }

        private List<object> GetInstances(Binding binding, InjectContext request)
        {
            if (binding.Scope != Scope.Transient && binding.Cache != null)
            {
                return binding.Cache;
            }

            if (binding.Source == Source.New)
            {
                return CreateNew(binding);
            }

            var context = new InjectContext(this, request.MemberType)
            {
                Identifier = request.Identifier,
                ObjectType = request.ObjectType,
                ObjectInstance = request.ObjectInstance,
                MemberName = request.MemberName
            };
            var result = new List<object>();
            Enter(binding);
            try
            {
                switch (binding.Source)
                {
                    case Source.Instance:
                        InjectUnlessConstructing(binding.Instance);
                        result.Add(binding.Instance);
                        break;
                    case Source.Method:
                        result.AddRange(binding.Method(context));
                        break;
                    case Source.Resolve:
                        result.AddRange(binding.Targets.Select(t => Resolve(new InjectContext(this, t) { ObjectType = request.ObjectType })));
                        break;
                    case Source.ResolveAll:
                        foreach (var t in binding.Targets)
                        {
                            result.AddRange(ResolveAllInternal(new InjectContext(this, t), false));
                        }

                        break;
                    case Source.ComponentsInHierarchy:
                    case Source.ComponentInHierarchy:
                        foreach (var t in binding.Targets)
                        {
                            var found = FindInScene(t);
                            result.AddRange(binding.Source == Source.ComponentInHierarchy ? found.Take(1) : found);
                        }

                        if (binding.Source == Source.ComponentInHierarchy && result.Count > 1)
                        {
                            result.RemoveRange(1, result.Count - 1);
                        }

                        foreach (var component in result)
                        {
                            InjectUnlessConstructing(component);
                        }

                        break;
                }
            }
            finally
            {
                Exit(binding);
            }

            if (binding.Scope != Scope.Transient)
            {
                binding.Cache = result;
            }

            return result;
        }

        /// <summary>
        /// FromNew: constructors run under the cycle check; the instances are cached before their
        /// fields and [Inject] methods are filled, so field-level cycles between singletons work.
        /// </summary>
        private List<object> CreateNew(Binding binding)
        {
            var result = new List<object>();
            var created = new List<(object Instance, ArgList Args)>();
            Enter(binding);
            try
            {
                foreach (var type in binding.Targets)
                {
                    if (binding.Scope == Scope.Single && _singles.TryGetValue(type, out var single))
                    {
                        result.Add(single);
                        continue;
                    }

                    var args = new ArgList(binding.Arguments);
                    var instance = Construct(type, args);
                    if (binding.Scope == Scope.Single)
                    {
                        _singles[type] = instance;
                    }

                    result.Add(instance);
                    created.Add((instance, args));
                }
            }
            finally
            {
                Exit(binding);
            }

            if (binding.Scope != Scope.Transient)
            {
                binding.Cache = result;
            }

            foreach (var (instance, args) in created)
            {
                InjectMembers(instance, args);
                args.CheckAllUsed(instance.GetType());
            }

            return result;
        }

        private static IEnumerable<object> FindInScene(Type type) =>
            Object.FindObjectsOfType(typeof(Component), true).Where(type.IsInstanceOfType);

        // ---- injection ----

        public void Inject(object injectable) => Inject(injectable, Array.Empty<object>());

        /// <summary>Fills [Inject] fields, properties and methods; extra arguments are matched by type and must all be used.</summary>
        public void Inject(object injectable, IEnumerable<object> extraArgs)
        {
            _queue.Forget(injectable);
            var args = new ArgList(extraArgs);
            InjectMembers(injectable, args);
            args.CheckAllUsed(injectable.GetType());
        }

        /// <summary>Injects the object when the roots are resolved, or earlier when a binding hands it out.</summary>
        public void QueueForInject(object instance)
        {
            if (instance != null)
            {
                _queue.Add(instance, this);
            }
        }

        public void FlushInjectQueue() => _queue.Flush(this);

        /// <summary>Injects the queued objects, then builds every NonLazy binding in binding order.</summary>
        public void ResolveRoots()
        {
            FlushInjectQueue();
            foreach (var binding in _bindings.Where(b => b.NonLazy).ToList())
            {
                GetInstances(binding, new InjectContext(this, binding.Contracts.FirstOrDefault() ?? typeof(object)));
            }

            FlushInjectQueue();
        }

        internal void InjectMembers(object instance, ArgList args)
        {
            var type = instance.GetType();
            var info = InjectTypeInfo.Get(type);
            foreach (var field in info.Fields)
            {
                if (TryResolveMember(field.Member.FieldType, field.Member.Name, field.Attribute, false, null, instance, type, args, out var value))
                {
                    field.Member.SetValue(instance, value);
                }
            }

            foreach (var property in info.Properties)
            {
                if (TryResolveMember(property.Member.PropertyType, property.Member.Name, property.Attribute, false, null, instance, type, args, out var value))
                {
                    InjectTypeInfo.SetProperty(property.Member, instance, value);
                }
            }

            foreach (var method in info.Methods)
            {
                Invoke(() => method.Invoke(instance, ResolveParameters(method.GetParameters(), instance, type, args)));
            }
        }

        private object Construct(Type type, ArgList args)
        {
            if (type.IsAbstract || type.IsInterface)
            {
                throw new ZenjectException($"Cannot instantiate abstract type or interface '{Pretty(type)}'; bind it To a concrete type.{Chain()}");
            }

            if (typeof(Component).IsAssignableFrom(type))
            {
                throw new ZenjectException($"'{Pretty(type)}' is a component: use FromComponentsInHierarchy, InstantiateComponent or InstantiatePrefab.{Chain()}");
            }

            var ctor = InjectTypeInfo.Get(type).Constructor;
            if (ctor == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : throw new ZenjectException($"No constructor found for '{Pretty(type)}'.");
            }

            var parameters = ResolveParameters(ctor.GetParameters(), null, type, args);
            return Invoke(() => ctor.Invoke(parameters));
        }

        private object[] ResolveParameters(System.Reflection.ParameterInfo[] parameters, object instance, Type objectType, ArgList args)
        {
            var values = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                var attribute = (InjectAttribute)Attribute.GetCustomAttribute(p, typeof(InjectAttribute));
                if (TryResolveMember(p.ParameterType, p.Name, attribute, p.HasDefaultValue, p.HasDefaultValue ? p.DefaultValue : null, instance, objectType, args, out var value))
                {
                    values[i] = value;
                }
                else
                {
                    values[i] = p.HasDefaultValue ? p.DefaultValue : DefaultOf(p.ParameterType);
                }
            }

            return values;
        }

        private bool TryResolveMember(Type type, string name, InjectAttribute attribute, bool hasDefault, object defaultValue, object instance, Type objectType, ArgList args, out object value)
        {
            if (args.TryTake(type, out value))
            {
                return true;
            }

            var context = new InjectContext(this, type)
            {
                Identifier = attribute?.Id,
                Optional = attribute?.Optional == true || hasDefault,
                ObjectType = objectType,
                ObjectInstance = instance,
                MemberName = name
            };
            if (TryResolve(context, out value))
            {
                return true;
            }

            if (context.Optional)
            {
                return false;
            }

            throw new ZenjectException($"Unable to resolve '{Pretty(type)}'{IdText(context.Identifier)} for '{name}' while building '{Pretty(objectType)}'{Empty(type)}.{Chain()}");
        }

        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // ---- instantiating ----

        public T Instantiate<T>(IEnumerable<object> extraArgs) => (T)Instantiate(typeof(T), extraArgs);

        /// <summary>Builds a plain class with injection; extra arguments are matched to parameters/members by type.</summary>
        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs)
        {
            var args = new ArgList(extraArgs);
            var instance = Construct(concreteType, args);
            InjectMembers(instance, args);
            args.CheckAllUsed(concreteType);
            return instance;
        }

        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform) => InstantiatePrefab(prefab, o => Object.Instantiate(o, parentTransform));

        public GameObject InstantiatePrefab(Object prefab, Vector3 position, Quaternion rotation, Transform parentTransform) =>
            InstantiatePrefab(prefab, o => Object.Instantiate(o, position, rotation, parentTransform));

        /// <summary>
        /// Clones the prefab inactive (so no Awake/OnEnable runs first), injects every MonoBehaviour
        /// in the clone, then activates the clone if the prefab was active.
        /// </summary>
        private GameObject InstantiatePrefab(Object prefab, Func<GameObject, GameObject> clone)
        {
            var source = prefab as GameObject ?? (prefab as Component)?.gameObject;
            if (source == null)
            {
                throw new ZenjectException($"InstantiatePrefab expects a GameObject or component prefab, got '{prefab}'.");
            }

            var wasActive = source.activeSelf;
            GameObject instance;
            if (wasActive)
            {
                source.SetActive(false);
            }

            try
            {
                instance = clone(source);
            }
            finally
            {
                if (wasActive)
                {
                    source.SetActive(true);
                }
            }

            foreach (var behaviour in instance.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Inject(behaviour);
            }

            if (wasActive)
            {
                instance.SetActive(true);
            }

            return instance;
        }

        // ---- internals ----

        private Binding NewBinding(List<Type> contracts, Type concrete)
        {
            var binding = new Binding
            {
                Owner = this,
                Contracts = contracts,
                Concretes = concrete == null ? null : new List<Type> { concrete }
            };
            Add(binding);
            return binding;
        }

        private void Add(Binding binding)
        {
            _bindings.Add(binding);
            foreach (var contract in binding.Contracts.Distinct())
            {
                if (!_byContract.TryGetValue(contract, out var list))
                {
                    _byContract[contract] = list = new List<Binding>();
                }

                list.Add(binding);
            }
        }

        private static void Enter(Binding binding)
        {
            s_building ??= new List<Binding>();
            if (s_building.Contains(binding))
            {
                var cycle = s_building.SkipWhile(b => b != binding).Append(binding).Select(b => b.ToString());
                throw new ZenjectException($"Circular dependency: {string.Join(" -> ", cycle)}.");
            }

            s_building.Add(binding);
        }

        private static void Exit(Binding binding) => s_building.Remove(binding);

        /// <summary>
        /// A queued object handed to a constructor stays queued and is injected at the flush, so a
        /// view and the controller it injects may depend on each other.
        /// </summary>
        private void InjectUnlessConstructing(object instance)
        {
            if (!s_building.Any(b => b.Source == Source.New))
            {
                _queue.InjectNow(instance);
            }
        }

        private static string Chain() => s_building == null || s_building.Count == 0 ? "" : $" Object graph: {string.Join(" -> ", s_building.Select(b => b.ToString()))}";

        private string Empty(Type type) => HasBinding(type) ? " (it is bound, but its binding gave no instance, e.g. no such component in the scene)" : "";

        private static string IdText(object id) => id == null ? "" : $" with ID '{id}'";

        private static string WhileBuilding(Type type) => type == null ? "" : $" while building '{Pretty(type)}'";

        private static object DefaultOf(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

        private static Type ElementType(Type type)
        {
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                return type.GetElementType();
            }

            if (!type.IsGenericType)
            {
                return null;
            }

            var definition = type.GetGenericTypeDefinition();
            return definition == typeof(List<>) || definition == typeof(IEnumerable<>) || definition == typeof(IList<>) ||
                   definition == typeof(IReadOnlyList<>) || definition == typeof(ICollection<>) || definition == typeof(IReadOnlyCollection<>)
                ? type.GetGenericArguments()[0]
                : null;
        }

        private static object MakeCollection(Type collectionType, Type element, List<object> items)
        {
            if (collectionType.IsArray)
            {
                var array = Array.CreateInstance(element, items.Count);
                for (var i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }

                return array;
            }

            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            foreach (var item in items)
            {
                list.Add(item);
            }

            return list;
        }

        internal static string Pretty(Type type)
        {
            if (type == null)
            {
                return "?";
            }

            if (type.IsArray)
            {
                return Pretty(type.GetElementType()) + "[]";
            }

            if (!type.IsGenericType)
            {
                return type.Name;
            }

            var name = type.Name;
            var tick = name.IndexOf('`');
            return $"{(tick > 0 ? name[..tick] : name)}<{string.Join(", ", type.GetGenericArguments().Select(Pretty))}>";
        }

        /// <summary>Objects waiting for injection, shared by a container and its sub-containers.</summary>
        private sealed class InjectQueue
        {
            private readonly List<object> _order = new();
            private readonly Dictionary<object, DiContainer> _pending = new(ReferenceEqualityComparer.Instance);

            public void Add(object instance, DiContainer container)
            {
                if (_pending.TryAdd(instance, container))
                {
                    _order.Add(instance);
                }
            }

            public void Forget(object instance) => _pending.Remove(instance);

            public void InjectNow(object instance)
            {
                if (instance != null && _pending.Remove(instance, out var container))
                {
                    container.InjectMembers(instance, new ArgList(null));
                }
            }

            public void Flush(DiContainer container)
            {
                foreach (var instance in _order.ToList())
                {
                    if (_pending.TryGetValue(instance, out var owner) && owner == container)
                    {
                        InjectNow(instance);
                    }
                }

                _order.RemoveAll(o => !_pending.ContainsKey(o));
            }
        }
    }

    /// <summary>Extra arguments, each used once, matched to members by type.</summary>
    internal sealed class ArgList
    {
        private readonly List<object> _items;
        private readonly bool[] _used;

        public ArgList(IEnumerable<object> items)
        {
            _items = items?.Where(i => i != null).ToList() ?? new List<object>();
            _used = new bool[_items.Count];
        }

        public bool TryTake(Type type, out object value)
        {
            for (var i = 0; i < _items.Count; i++)
            {
                if (!_used[i] && type.IsInstanceOfType(_items[i]))
                {
                    _used[i] = true;
                    value = _items[i];
                    return true;
                }
            }

            value = null;
            return false;
        }

        public void CheckAllUsed(Type type)
        {
            var unused = _items.Where((_, i) => !_used[i]).ToList();
            if (unused.Count > 0)
            {
                throw new ZenjectException($"Passed unnecessary arguments when building '{DiContainer.Pretty(type)}': {string.Join(", ", unused.Select(u => DiContainer.Pretty(u.GetType())))}.");
            }
        }
    }
}
