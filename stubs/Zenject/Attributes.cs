// Stand-in for Zenject's injection attributes and ZenjectException (Extenject, Zenject namespace).
using System;

namespace Zenject
{
    /// <summary>Marks a constructor, field, property, method or parameter for injection.</summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
        public bool Optional { get; set; }

        public object Id { get; set; }
    }

    /// <summary>Same as [Inject(Optional = true)].</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class InjectOptionalAttribute : InjectAttribute
    {
        public InjectOptionalAttribute()
        {
            Optional = true;
        }
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }

        public ZenjectException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
