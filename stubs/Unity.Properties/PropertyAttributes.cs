// Stand-in for Unity.Properties' attributes (GeneratePropertyBag, CreateProperty, DontCreateProperty).
// They only mark types and members for Unity's property-bag code generation; here they carry no behaviour.
using System;

namespace Unity.Properties
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class GeneratePropertyBagAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class CreatePropertyAttribute : Attribute
    {
    }
}
