/*
 * Forwards the object's OnEnable and OnDisable to UnityEvents set in the inspector. The two Test
 * methods raise the same events without any state change.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Utils
{
    public class LifecycleEvents : MonoBehaviour
    {
        [SerializeField]
        UnityEvent onEnable;
        [SerializeField]
        UnityEvent onDisable;

        void OnEnable()
        {
            onEnable?.Invoke();
        }

        void OnDisable()
        {
            onDisable?.Invoke();
        }

        void TestEnable()
        {
            onEnable?.Invoke();
        }

        void TestDisable()
        {
            onDisable?.Invoke();
        }
    }
}
