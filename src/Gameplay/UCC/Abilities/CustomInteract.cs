/*
 * An interact ability that remembers the last object the base ability reported as detected. That
 * memory is updated whenever the start check is polled and forgotten when the ability stops. The
 * start decision itself is always the base result.
 */
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Opsive.UltimateCharacterController.Character.Abilities;
using System;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UCC.Abilities
{
    [Obsolete]
    [Serializable]
    public class CustomInteract : Interact
    {
        /// <summary>
        /// The detected object seen at the previous start check; null until something is detected,
        /// and null again after the ability stops.
        /// </summary>
        private GameObject _lastDetected;

        public override bool CanStartAbility()
        {
            var canStart = base.CanStartAbility();

            // Only a change of detected object is handled, so repeated polls on the same target do
            // nothing here.
            if (_lastDetected != m_DetectedObject)
            {
                if (_lastDetected != null)
                {
                    _lastDetected.TryGetComponent(out DetectableTargetHighlightHolder lastHighlight);
                }

                _lastDetected = m_DetectedObject;
                
                if (_lastDetected != null)
                {
                    _lastDetected.TryGetComponent(out DetectableTargetHighlightHolder detectableHighlight);
                }
            }
            
            return canStart;
        }

        protected override void AbilityStopped(bool force)
        {
            base.AbilityStopped(force);

            if (_lastDetected != null)
            {
                _lastDetected.TryGetComponent(out DetectableTargetHighlightHolder highlight);
                // Cleared so the next start check treats whatever is detected then as a new
                // object.
                _lastDetected = null;
            }
        }
    }
}
