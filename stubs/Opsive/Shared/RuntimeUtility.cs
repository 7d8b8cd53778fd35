// Stand-in for the Opsive.Shared.Runtime.Utility namespace, which a caller imports without using any of it.
namespace Opsive.Shared.Runtime.Utility
{
    // Gives the namespace a type, so that the import resolves.
    internal static class NamespaceMarker
    {
    }
}
