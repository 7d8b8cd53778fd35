// Stand-in for two namespaces src imports but takes nothing from (Fusion's SimpleKCC addon and the Fusion samples'
// FusionHelpers): each holds an internal marker so that the using directive resolves.
namespace Fusion.Addons.SimpleKCC
{
    internal static class NamespaceMarker
    {
    }
}

namespace FusionHelpers
{
    internal static class NamespaceMarker
    {
    }
}
