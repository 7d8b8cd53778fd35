// Stand-in for the Opsive.UltimateCharacterController.Game namespace, which a caller imports without using
// any of it.
namespace Opsive.UltimateCharacterController.Game
{
    // Gives the namespace a type, so that the import resolves.
    internal static class NamespaceMarker
    {
    }
}
