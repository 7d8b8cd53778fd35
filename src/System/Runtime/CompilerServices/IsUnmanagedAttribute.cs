// ReSharper disable once CheckNamespace

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Internal marker attribute declared locally in the compiler services namespace.
    /// </summary>
    internal sealed class IsUnmanagedAttribute : Attribute
    {
    }
}
