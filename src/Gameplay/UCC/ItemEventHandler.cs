/*
 * Relays the character's object detection event into UnityEvents. First a start or stop event is
 * raised, chosen by the detection flag, then one combined event carries both the target and the
 * flag.
 */
using Opsive.Shared.Events;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.UCC
{
    public class ItemEventHandler : MonoBehaviour
    {
        public UnityEvent<GameObject> OnItemDetectedStart = new UnityEvent<GameObject>();
        public UnityEvent<GameObject> OnItemDetectedStop = new UnityEvent<GameObject>();

        public UnityEvent<GameObject, bool> OnItemDetected = new UnityEvent<GameObject, bool>();


        private void OnEnable()
        {
            EventHandler.RegisterEvent<GameObject, bool>(gameObject, "OnObjectDetected", OnObjectDetected);
        }

        private void OnDisable()
        {
            EventHandler.UnregisterEvent<GameObject, bool>(gameObject, "OnObjectDetected", OnObjectDetected);
            // Disabling reports a stop with a null target so listeners can clear their state.
            // Their handlers must accept null, and the combined event is not raised here.
            OnItemDetectedStop.Invoke(null);
        }
        
        private void OnObjectDetected(GameObject target, bool detected)
        {
            if (detected)
            {
                OnItemDetectedStart.Invoke(target);
            }
            else
            {
                OnItemDetectedStop.Invoke(target);
            }
            // Raised after the start or stop event, for every detection change.
            OnItemDetected.Invoke(target, detected);
        }
    }
}
