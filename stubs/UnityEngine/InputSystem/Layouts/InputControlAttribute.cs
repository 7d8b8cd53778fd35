// Stand-in for the Input System's InputControlAttribute (plain): marks a string field as a control path picker.
using System;

namespace UnityEngine.InputSystem.Layouts
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class InputControlAttribute : PropertyAttribute
    {
    }
}
