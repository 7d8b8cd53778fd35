// Stand-in for Opsive.Shared.Game's GameObject extensions and object pool (plain: the cached lookup is a
// component lookup; nothing is pooled, so the pool destroys what it is given).
using UnityEngine;

namespace Opsive.Shared.Game
{
    public static class GameObjectExtensions
    {
        public static T GetCachedComponent<T>(this GameObject gameObject) => gameObject.GetComponent<T>();
    }

    public abstract class ObjectPoolBase : MonoBehaviour
    {
        // No object is instantiated through the pool here.
        public static bool InstantiatedWithPool(GameObject instantiatedObject) => false;

        public static void Destroy(GameObject instantiatedObject) => UnityEngine.Object.Destroy(instantiatedObject);
    }
}
