/*
 * Runs a drinkable vial item whose use, after a delay, forces the actor's chant ability on and
 * then removes the vial. StartUse starts _busyTimer for _delayBeforeChanting seconds, and while it
 * runs IsBusy is true and IsPossible and IsStoppable are false. When UpdateUseStatus sees the
 * timer expired, it clears the timer, forces ActorChantAbility on for _chantDuration on peers with
 * input or state authority over the actor, and the item's state authority despawns the item.
 */
using Fusion;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities.Chant;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Items
{
    public class ChantVial : ItemNetworkComponent, IItemUseAction
    {
        [SerializeField]
        private ItemActionContextInfoSettings _actionInfoSettings;

        [SerializeField]
        private float _delayBeforeChanting = 2f;

        [SerializeField]
        private float _chantDuration = 30f;

        [SerializeField]
        private BaseSoundEvent _drinkSound;

        private TickTimer _busyTimer = TickTimer.None;

        private int _tweenId;

        public NetworkBehaviourId NetworkBehaviourId => Id;

        public bool IsPossible => !IsBusy;

        public bool IsStoppable => !IsBusy;

        public bool IsBusy => _busyTimer.IsRunning;

        public void StartUse(ActorController actor)
        {
            _busyTimer = TickTimer.CreateFromSeconds(Runner, _delayBeforeChanting);
        }

        public void UpdateUseStatus(ActorController actor)
        {
            if (_busyTimer.Expired(Runner))
            {
                // Resetting to None makes Expired false from then on, so later UpdateUseStatus
                // calls don't activate the chant or despawn the item a second time.
                _busyTimer = TickTimer.None;
                if (actor.HasInputAuthority || actor.HasStateAuthority)
                {
                    if (actor.TryGetAbility<ActorChantAbility>(out var chantAbility))
                    {
                        chantAbility.ForceActive(_chantDuration);
                    }
                }

                if (HasStateAuthority)
                {
                    Item.Despawn();
                }
            }
        }

        public void StartUseRender(ActorController actor)
        {
            _drinkSound.Play();
        }

        public void UpdateActionContextInfo(PlayerActionContextInfo primary, PlayerActionContextInfo secondary)
        {
            _actionInfoSettings.Apply(primary, secondary);
        }
    }
}
