/*
 * Uses a held item on whatever IItemInteractionTarget the holder is looking at. StartUseRender
 * starts the animation and, after _interactionEventDelay, invokes OnInteractionStarted and then
 * PerformInteraction. On the holder's state authority, that call lets an accepting target consume
 * the item and schedules the item's drop and despawn. UpdateActionContextInfo hides the primary
 * prompt unless the looked-at target fills it in.
 */
using System;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.MoneyThrow;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Utils.Network;
using GodspearP.GTween;
using GodspearP.TweeningAnimations;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.ItemInteraction
{
    [RequireComponent(typeof(Item))]
    public class ItemInteractionItemAction : ItemNetworkComponent, IItemUseAction
    {
        [SerializeField] public NetworkContextEventHandlers<Item> OnInteractionStarted = new();
        [SerializeField] private bool _destroyOnUse = true;
        [SerializeField] private AnimationSequence _interactionSequences;
        [SerializeField] private float _interactionEventDelay;
        [SerializeField] private float _dropItemDelay = 0.5f;
        [SerializeField] private float _destroyItemDelay = 1f;
        [Space] 
        [SerializeField] private ItemActionContextInfoSettings _actionInfoSettings;

        private int _interactionEventId;
        private int _meshScaleId;
        private float _currentScaleLerpValue;

        public NetworkBehaviourId NetworkBehaviourId => Id;

        /// <summary>
        /// Reports itself as not stoppable while the delayed interaction is pending.
        /// </summary>
        public bool IsStoppable => !IsBusy;
        public bool IsBusy { get; private set; }
        public bool IsPossible => true;
        
        protected override void OnAwake()
        {
            _interactionSequences.InitialSetup(gameObject, this);
        }

        public void StartUse(ActorController actor)
        {
            // Only marks the action busy; the actual work is scheduled from StartUseRender.
            IsBusy = true;
        }

        public void StartUseRender(ActorController actor)
        {
            // Skips a repeat while the delayed interaction is still pending.
            if (LeanTween.isTweening(_interactionEventId))
                return;
            
            IsBusy = true;
            _interactionEventId = LeanTween.delayedCall(_interactionEventDelay, () =>
            {
                OnInteractionStarted.Invoke(actor, Item);
                PerformInteraction();
                IsBusy = false;
            }).id;
            _interactionSequences.Animate(null, false);
        }

        private void PerformInteraction()
        {
            if (Item.CurrentItemHolder == null) return;
            var actor = Item.CurrentItemHolder.GetComponentInParent<ActorController>();
            // Only the holder actor's state authority goes on; on other peers the delayed call
            // ends here.
            if (!actor.HasStateAuthority) return;
            
            if (actor.LookAt.DetectedObject.Is(out IItemInteractionTarget interactable))
            {
                if (interactable.CanInteractWith(Item))
                {
                    // DestroyItem only schedules the delayed drop and despawn, so the target still
                    // receives a held, spawned item.
                    DestroyItem();
                    interactable.PerformInteraction(Item);
                }
            }
        }

        public void StopUseRender()
        {
            IsBusy = false;
        }

        private void DestroyItem()
        {
            if (!_destroyOnUse) return;
            
            // The drop comes first (default 0.5 s) so the item leaves the inventory before the
            // despawn (default 1 s).
            LeanTween.delayedCall(_dropItemDelay, () =>
            {
                if (Item.CurrentItemHolder == null) return;
                Item.CurrentItemHolder.RequestDropItem(true);
            });
            
            LeanTween.delayedCall(_destroyItemDelay, () =>
            {
                // Skips the despawn if the runner has shut down during the delay.
                if (Runner != null && Runner.IsRunning)
                {
                    Runner.Despawn(Object);
                }
            });
        }

        public void UpdateActionContextInfo(PlayerActionContextInfo primary, PlayerActionContextInfo secondary)
        {
            _actionInfoSettings.Apply(primary, secondary);

            // Hidden after the settings are applied; a looked-at target can show it again in its
            // own UpdateActionContextInfo.
            primary.DisplayStyle = PlayerActionContextInfoStyle.Hidden;
            
            var detected = GameManager.LocalPlayer.LookAt.DetectedObject;
            if (detected.Is(out IItemInteractionTarget interactable))
            {
                interactable.UpdateActionContextInfo(Item, primary, secondary);
            }
        }
    }
}
