using Fusion;
using GodspearP.GTween;
using Bralezo.Scripts.CharacterController;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemSpoiling
{
    /// <summary>
    /// Despawns the item, or the actor holding it, a delay after spoil is requested, optionally
    /// leaving a replacement item.
    /// </summary>
    [RequireComponent(typeof(Item))]
    public class SpoilableItem : ItemNetworkComponent
    {
        [Tooltip("Time in seconds before the item can spoil after it has spawned. This is to prevent items from spoiling immediately upon spawn.")]
        [SerializeField] private float _spawnNonSpoilableTime = 1;
        [SerializeField] private float _spoilDelay = 5;
        [SerializeField] private ItemData _spawnItemOnSpoil;
        
        private int _spoilDelayTweenId;
        public bool BlockSpoiling { get; set; }
        private bool ShouldSpoil => !BlockSpoiling && Item.Data.HasTag(ItemTag.Spoilable);

        public override void Spawned()
        {
            if (!HasStateAuthority)
                return;
            
            // Reusing the same tween id means the spawn guard and the spoil delay share a single
            // slot.
            LeanTween.cancel(_spoilDelayTweenId);
            // The empty callback exists only so isTweening reports true for the first seconds
            // after spawn, making Spoil ignore requests then.
            _spoilDelayTweenId = LeanTween.delayedCall(gameObject, _spawnNonSpoilableTime, () =>
            {
                // While this delay is running, spoiling is blocked.
            }).id;
        }

        /// <summary>
        /// Called by the ItemSpoiler at the end of a ritual, or from the server by command.
        /// Isn't purely local.
        /// </summary>
        public void Spoil()
        {
            if (!HasStateAuthority)
                return;
            
            if (!ShouldSpoil)
                return;

            // Covers both the spawn grace period and a spoil already pending, so a second request
            // is dropped.
            if (LeanTween.isTweening(_spoilDelayTweenId)) // Prevents double spoiling
                return;

            // Release the item from whoever holds it.
            Item.CurrentItemHolder?.RequestDropItem();
            
            // If the item belongs to an actor, we want to despawn the actor instead of just the item.
            ActorController actor = GetComponentInParent<ActorController>(true);
            // Chosen before the delay, so the actor is despawned even if the item leaves it during
            // the wait.
            NetworkObject objectToDespawn = actor != null ? actor.Object : Object;
            
            _spoilDelayTweenId = LeanTween.delayedCall(gameObject, _spoilDelay, () =>
            {
                // If spoiling got blocked during the spoil delay, we shouldn't spoil.
                if (!ShouldSpoil) 
                    return;
                
                // The replacement spawns at the item's rigidbody pose as it stands when the delay
                // ends.
                if (_spawnItemOnSpoil != null)
                {
                    Runner.Spawn(_spawnItemOnSpoil.ItemPrefab, Item.RigidBody.position, Item.RigidBody.rotation);
                }
                
                Runner.Despawn(objectToDespawn);
            }).id;
        }
    }
}
