/*
 * Offers a detectable prompt while the grill's opener is closed, always with the same name and
 * message. The Grill is looked up among the parents in Awake on every peer, because detection also
 * runs on clients.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain
{
    internal class GrillInfoTrigger : NetworkBehaviour, IDetectableObject
    {
        public bool IsSpawned => IsValid;

        public NetworkBehaviourId NetworkBehaviourId => Id;

        private Grill _grill;

        // needed on the client side as well
        private void Awake()
        {
            _grill = GetComponentInParent<Grill>();
        }

        public bool CanBeDetectedBy(ActorController actor)
        {
            // Detectable only while the opener reports closed, so this prompt goes away as soon as
            // the grill opens.
            return !_grill.Opener.IsOpen;
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            contextInfo.IsVisible = true;
            contextInfo.DisplayName = "Demonic Furnace";
            contextInfo.HighlightMode = DetectableHighlightMode.Neutral;
            // Adds one context message each time this is called, with no check on the grill's
            // actual state.
            contextInfo.ContextMessages.Add("Not burning right now");
        }
    }
}
