// Stand-in for Sirenix Odin Inspector's attributes (plain: they only mark code for the editor).
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class FoldoutGroupAttribute : Attribute
    {
        public FoldoutGroupAttribute(string groupName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class HideLabelAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class TypeRegistryItemAttribute : Attribute
    {
        public TypeRegistryItemAttribute(string name)
        {
        }

        public string CategoryPath { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ValueDropdownAttribute : Attribute
    {
        public ValueDropdownAttribute(string valuesGetter)
        {
        }
    }

    public struct ValueDropdownItem<T>
    {
        /// <summary>
        /// The text and value are dropped here, while Odin's ValueDropdownItem keeps them in its
        /// Text and Value fields.
        /// </summary>
        public ValueDropdownItem(string text, T value)
        {
        }
    }
}
