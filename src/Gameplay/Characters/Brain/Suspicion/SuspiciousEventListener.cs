/*
 * Makes an NPC react to global game events. When another actor stops being alive and the NPC can
 * see it, the NPC is flagged Hunting if it has the hunter trait and Panicked otherwise. Hypnotized
 * NPCs and peers without state authority ignore these changes. When a living hunter NPC sees a
 * player hit with a weapon item, its state authority shoots at once, and the hitting player's own
 * client shows a warning popup.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Brain.Common;
using Bralezo.Scripts.Gameplay.Characters.Ragdoll;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting.Base;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    public class SuspiciousEventListener : ActorComponent<NpcActor>
    {
        [SerializeField] private PopupMessage _weaponNearPoliceMessage;

        private void OnEnable()
        {
            GameEvent.AddListener<LifeStateChangedEvent>(OnLifeStateChanged);
            GameEvent.AddListener<ItemUseHitEvent>(OnItemUseHitEvent);
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<LifeStateChangedEvent>(OnLifeStateChanged);
            GameEvent.RemoveListener<ItemUseHitEvent>(OnItemUseHitEvent);
        }

        private void OnLifeStateChanged(LifeStateChangedEvent lifeStateChanged)
        {
            if (!Actor.HasStateAuthority)
            {
                return;
            }

            if (Actor.HasFlag(NpcBehaviourFlags.Hypnotized))
            {
                return;
            }

            // Ignores the NPC's own change and any change back to alive; every other life state
            // change is handled.
            if (lifeStateChanged.Actor == Actor || lifeStateChanged.LifeState == LifeState.Alive)
            {
                return;
            }

            ActorRagdoll ragdoll = lifeStateChanged.Actor.GetComponentInChildren<ActorRagdoll>();
            // Looks 0.4 above an active ragdoll's body, and otherwise 1.4 above the actor's
            // transform.
            Vector3 lookPoint = ragdoll != null && ragdoll.IsActive
                ? ragdoll.RagdollTransform.position + Vector3.up * 0.4f
                : lifeStateChanged.Actor.transform.position + Vector3.up * 1.4f;
            
            // The filter accepts a hit only if it belongs to the changed actor, so another actor
            // standing in front of the body blocks the reaction.
            if (Actor.FieldOfView.Query(lookPoint, NpcFieldOfView.QueryType.CanSee, true, hit => hit.GetComponentInParent<ActorController>() == lifeStateChanged.Actor))
            {
                if (Actor.CustomerData.HasTrait<HunterTrait>())
                {
                    Actor.SetFlag(NpcBehaviourFlags.Hunting);
                }
                else
                {
                    Actor.SetFlag(NpcBehaviourFlags.Panicked);
                }
            }
        }

        private void OnItemUseHitEvent(ItemUseHitEvent itemUseHit)
        {
            if (Actor.LifeStatus.LifeState != LifeState.Alive || !Actor.CustomerData.HasTrait<HunterTrait>())
            {
                return;
            }
            
            if (itemUseHit.Actor is not PlayerActor playerActor)
            {
                return;
            }

            // Unlike OnLifeStateChanged, this runs on every peer. Only the state authority shoots,
            // while the popup is shown only where the hitting player is the local player.
            if (itemUseHit.Item.Data.HasTag(ItemTag.Weapon) && Actor.FieldOfView.Query(playerActor.LookTarget, NpcFieldOfView.QueryType.CanSee, true)) 
            {
                if (Actor.HasStateAuthority)
                {
                    Actor.Debug.Log($"I can see {playerActor} using a weapon!");
                    Actor.GetComponentInChildren<HuntingNpcBehaviour>().ShootImmediately(playerActor);
                }

                if (itemUseHit.Actor == GameManager.LocalPlayer)
                {
                    _weaponNearPoliceMessage.Show();
                }
            }
        }
    }
}
