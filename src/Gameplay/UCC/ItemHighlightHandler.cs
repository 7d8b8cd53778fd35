/*
 * Keeps the most recently detected object from the character's detection event as CurrentTarget.
 */
using Opsive.Shared.Events;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.UCC
{
    [System.Obsolete]
    public class ItemHighlightHandler : MonoBehaviour
    {
        public GameObject CurrentTarget { get; private set; }

        private void OnEnable()
        {
            EventHandler.RegisterEvent<GameObject, bool>(gameObject, "OnObjectDetected", OnObjectDetected);
        }

        private void OnDisable()
        {
            EventHandler.UnregisterEvent<GameObject, bool>(gameObject, "OnObjectDetected", OnObjectDetected);
        }

        private void OnObjectDetected(GameObject target, bool detected)
        {
            // A new detection always replaces the target, while a lost detection clears it only if
            // it is the current one. For example, with current A, losing B keeps A, and losing A
            // gives null.
            CurrentTarget = detected ? target : (CurrentTarget == target ? null : CurrentTarget);
        }
    }
}
