using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.CharacterController.Interactables
{
    /// <summary>
    /// Asset compared by reference to tell interaction kinds apart, for example hold versus button
    /// on a lever.
    /// </summary>
    [CreateAssetMenu(menuName = "Bralezo/Gameplay/Interactable Type")]
    public class InteractableType : ScriptableObject
    {
        /// <summary>
        /// Store a unique id for each animator parameter we have.
        /// </summary>
        public int AnimatorParameterId;

        /// <summary>
        /// The former name is kept so that assets serialized with the old field still load their
        /// value.
        /// </summary>
        [FormerlySerializedAs("InteractEventDelay"),
         Tooltip("After how much time should the interaction stop automatically?")]
        public float InteractionDuration;
    }
}
