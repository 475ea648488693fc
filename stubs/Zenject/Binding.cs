// Stand-in for Zenject's binding model and fluent bind syntax (Extenject: BindInfo, ConcreteIdBinder, FromBinder, ScopeBinder ...).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    internal enum Scope
    {
        Transient,
        Single,
        Cached
    }

    internal enum Source
    {
        New,
        Instance,
        Method,
        Resolve,
        ResolveAll,
        ComponentsInHierarchy,
        ComponentInHierarchy
    }

    /// <summary>One Bind statement: its contract types and how it makes its instances.</summary>
    internal sealed class Binding
    {
        public DiContainer Owner;
        public List<Type> Contracts;
        public List<Type> Concretes;
        public object Id;
        public Source Source;
        public Scope Scope;
        public bool NonLazy;
        public bool CopyIntoSubContainers;
        public object Instance;
        public Func<InjectContext, IEnumerable<object>> Method;
        public List<object> Arguments;
        public Func<InjectContext, bool> Condition;
        public List<object> Cache;

        public IEnumerable<Type> Targets => Concretes ?? Contracts;

        public Binding CloneFor(DiContainer owner)
        {
            var copy = (Binding)MemberwiseClone();
            copy.Owner = owner;
            copy.Cache = null;
            return copy;
        }

        public override string ToString() => string.Join(", ", (Concretes ?? Contracts).Select(DiContainer.Pretty));
    }

    /// <summary>
    /// The fluent binder returned by Bind*: pick the concrete type (To), the source (From*), the
    /// scope (As*), and NonLazy. Every call returns the binder.
    /// </summary>
    public class FromBinder
    {
        internal readonly Binding Binding;

        internal FromBinder(Binding binding)
        {
            Binding = binding;
        }

        public FromBinder To(params Type[] concreteTypes)
        {
            Binding.Concretes = concreteTypes.ToList();
            return this;
        }

        public FromBinder FromInstance(object instance)
        {
            Binding.Instance = instance;
            Binding.Owner.QueueForInject(instance);
            return From(Source.Instance);
        }

        public FromBinder FromResolveAll() => From(Source.ResolveAll);

        /// <summary>Every component of the type in the loaded scene, inactive ones included.</summary>
        public FromBinder FromComponentsInHierarchy() => From(Source.ComponentsInHierarchy);

        public FromBinder AsSingle() => As(Scope.Single);

        public FromBinder AsCached() => As(Scope.Cached);

        public FromBinder NonLazy()
        {
            Binding.NonLazy = true;
            return this;
        }

        /// <summary>Each sub-container created later gets its own copy of this binding.</summary>
        public FromBinder CopyIntoAllSubContainers()
        {
            Binding.CopyIntoSubContainers = true;
            return this;
        }

        internal FromBinder From(Source source)
        {
            Binding.Source = source;
            return this;
        }

        private FromBinder As(Scope scope)
        {
            Binding.Scope = scope;
            return this;
        }
    }

    /// <summary>The binder of Bind&lt;TContract&gt;(): adds the typed To/FromMethod/FromInstance.</summary>
    public sealed class ConcreteIdBinder<TContract> : FromBinder
    {
        internal ConcreteIdBinder(Binding binding) : base(binding)
        {
        }

        public FromBinder To<TConcrete>() where TConcrete : TContract => To(typeof(TConcrete));

        public FromBinder FromInstance(TContract instance) => base.FromInstance(instance);

        public FromBinder FromMethod(Func<InjectContext, TContract> method)
        {
            Binding.Method = context => new object[] { method(context) };
            return From(Source.Method);
        }

        /// <summary>One binding that yields every instance the method returns.</summary>
        public FromBinder FromMethodMultiple(Func<InjectContext, IEnumerable<TContract>> method)
        {
            Binding.Method = context => method(context).Cast<object>();
            return From(Source.Method);
        }
    }
}
