/*
 * Deactivates its game object in Awake, ahead of most scripts because of its strongly negative
 * execution order.
 */
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    [DefaultExecutionOrder(-20000000)]
    public class DisableOnAwake : MonoBehaviour
    {
        void Awake()
        {
            gameObject.SetActive(false);
        }
    }
}
