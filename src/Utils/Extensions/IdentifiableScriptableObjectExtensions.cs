/*
 * Maps an identifiable scriptable object to its ushort network id through the game manager's
 * resource bank singleton.
 */
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Systems;

namespace Bralezo.Scripts.Utils.Extensions
{
    public static class IdentifiableScriptableObjectExtensions
    {
        public static ushort ToNetworkResourceId(this IdentifiableScriptableObject so)
        {
            return GameManager.Instance.ResourceBank.GetNetworkResourceId(so);
        }
    }
}
