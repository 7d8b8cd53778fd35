/*
 * Turns the character event system's health damage and death events on this game object into
 * argument-free UnityEvents that can be wired up in the inspector. The position, force, attacker
 * and collider data of those events are dropped.
 */
using Opsive.Shared.Events;
using Opsive.Shared.Runtime.Utility;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.UCC
{
    public class HealthEventHandler : MonoBehaviour
    {
        public UnityEvent OnDamaged = new UnityEvent();
        public UnityEvent OnDeath = new UnityEvent();

        private void Start()
        {
            // Hooked up in Start, so damage or death sent before this component's first frame is
            // not relayed.
            EventHandler.RegisterEvent<float, Vector3, Vector3, GameObject, Collider>(gameObject, "OnHealthDamage", OnDamagedInternal);
            EventHandler.RegisterEvent<Vector3, Vector3, GameObject>(gameObject, "OnDeath", OnDeathInternal);
        }

        private void OnDestroy()
        {
            // The type arguments, event name and method must match the registration exactly for
            // the handler to be removed.
            EventHandler.UnregisterEvent<float, Vector3, Vector3, GameObject, Collider>(gameObject, "OnHealthDamage", OnDamagedInternal);
            EventHandler.UnregisterEvent<Vector3, Vector3, GameObject>(gameObject, "OnDeath", OnDeathInternal);
        }

        private void OnDamagedInternal(float amount, Vector3 position, Vector3 force, GameObject attacker, Collider hitCollider)
        {
            OnDamaged.Invoke();
        }

        private void OnDeathInternal(Vector3 position, Vector3 force, GameObject attacker)
        {
            OnDeath.Invoke();
        }
    }
}
