/*
 * Declares an empty class with no members and no base type.
 */
namespace Bralezo.Scripts.Utils
{
    public class NetworkedSingletonMonoBehaviour
    {
    }
}
