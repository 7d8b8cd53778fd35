/*
 * Hooks run as an instance is taken from and returned to a pool.
 */
namespace Bralezo.Scripts.Utils.Pool
{
    public interface IPooledMonoBehaviour
    {
        void OnGetFromPool();
        void OnReleaseToPool();
    }
}
