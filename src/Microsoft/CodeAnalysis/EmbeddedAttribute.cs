// ReSharper disable once CheckNamespace

namespace Microsoft.CodeAnalysis
{
    using System;
    
    /// <summary>
    /// Internal marker attribute declared locally in the compiler's namespace.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
