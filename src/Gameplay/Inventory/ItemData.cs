/*
 * Holds the editor-authored settings for one kind of item. These cover its name, icon and prefab,
 * how it sits in a holder's socket, the suspicion profiles for the dropped item and for its
 * holder, input actions to force or disable while it is held, NPC investigation distances, and
 * movement and rotation multipliers. Tag membership stays private and is read only through HasTag.
 */
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Input;
using Bralezo.Scripts.Systems;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    [CreateAssetMenu(fileName = "New Item Data", menuName = "Bralezo/Gameplay/Item Data")]
    public class ItemData : IdentifiableScriptableObject
    {
        public string Name;
        public Sprite Icon;

        public GameObject ItemPrefab;
        
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name, so existing assets
        /// keep their tags after the rename to _tag.
        /// </summary>
        [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("Tag")]
        private ItemTag _tag;
        
        public int AnimatorId;
        [Range(0, 1)]
        public float LookatBodyWeight;

        [SerializeField]
        public ItemSocketType ItemSocket;

        [SerializeField]
        public Vector3 SocketOffset;
        [SerializeField]
        public Vector3 SocketRotation;

        [SerializeField]
        [Tooltip("Can this item be detected when the actor is holding another item?")]
        public bool DetectableWhileHoldingItem = false;

        [Tooltip("Suspicion profile for the dropped item.")]
        public SuspicionProfileSet ItemSuspicionProfile;
        [Tooltip("Suspicion profile for the actor holding this item.")]
        public SuspicionProfileSet HolderSuspicionProfile;

        [Tooltip("Id of the SpeedChange setting to apply, 0 for none.")]
        public ushort SpeedChangeId = 0;
        
        [Tooltip("Force input action button to be set.")]
        public InputActionConfig[] ForceInputActions;
        public InputActionConfig[] DisableInputActions;

        /// <summary>
        /// Bitwise test that is true when any flag in tag is also set on this item. Passing several
        /// combined flags checks for at least one of them, and passing zero always returns false.
        /// </summary>
        public bool HasTag(ItemTag tag) => (_tag & tag) != 0;

        private string SocketGroupName => $"ItemSocket: {ItemSocket}";

        public bool IsRitualIngredient = true;
        public int IngredientLevel = 1;
        
        [Tooltip("How close should NPCs get when trying to investigate this item.")]
        public float ApproachDistance = 1.5f;
        [Tooltip("From how far can this item be labelled as suspicious?")]
        public float MaxDetectionDistance = 10.0f;
        [Tooltip("Rotation speed multiplier when item is equipped.")]
        public float RotationSpeedMultiplier = 1f;
        public float ForwardMovementMultiplier = 1f;
        public float BackwardMovementMultiplier = 1f;
        public float StrafeMovementMultiplier = 1f;
    }
}
