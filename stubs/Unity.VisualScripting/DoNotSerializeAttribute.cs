// Stand-in for Unity.VisualScripting's DoNotSerialize attribute (Unity.VisualScripting.Core); a marker only.
using System;

namespace Unity.VisualScripting
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
    public sealed class DoNotSerializeAttribute : Attribute
    {
    }
}
