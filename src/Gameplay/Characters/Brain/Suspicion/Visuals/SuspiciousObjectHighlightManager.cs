/*
 * Highlights a suspicious object while at least one NPC observes it, driven by the tracker's
 * OnObserversChanged event.
 */
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Visuals
{
    public class SuspiciousObjectHighlightManager : MonoBehaviour
    {
        private void OnEnable()
        {
            GameManager.SuspiciousObjects.OnObserversChanged += OnObserversChanged;

            // Covers objects already observed before this component was enabled, since the event
            // reports only later changes.
            foreach (var observedObject in GameManager.SuspiciousObjects.ObservedObjects)
            {
                ToggleHighlight(observedObject, true);
            }
        }

        private void OnDisable()
        {
            GameManager.SuspiciousObjects.OnObserversChanged -= OnObserversChanged;
        }

        private void OnObserversChanged(SuspiciousObjectTracker.ObserverData changeData)
        {
            ToggleHighlight(changeData.SuspiciousObject, changeData.IsBeingObserved);
        }

        private void ToggleHighlight(ISuspiciousObject suspiciousObject, bool highlightOn)
        {
            // Objects that are not valid network objects are skipped.
            if (!suspiciousObject.IsValidNetworkObject())
                return;

            // Only objects with a SuspiciousObjectHighlight on their transform are affected.
            if (suspiciousObject.Transform.GetComponent<SuspiciousObjectHighlight>() is { } highlight && highlight.IsValidUnityObject())
            {
                highlight.ToggleHighlight(highlightOn);
            }
        }
    }
}
