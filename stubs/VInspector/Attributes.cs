// Stand-in for VInspector's inspector attributes (plain: they only mark fields).
using System;

namespace VInspector
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowInInspectorAttribute : Attribute
    {
    }
}
