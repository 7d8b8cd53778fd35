/*
 * Suspicion state for an NPC while the Hypnotized behaviour flag is set: the state can be entered
 * only with the flag and left only once it is cleared. Each simulation tick drains the suspicion
 * level toward zero. On the render side it keeps the NPC looking at a chanting player, staying
 * with the current one and choosing the closest living chanter only when that one stops. Leaving
 * the state forgets the player and clears the look target.
 */
using System;
using Fusion.Addons.FSM;
using GodspearP.SceneTransitions;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities;
using Bralezo.Scripts.CharacterController.Abilities.Chant;
using Bralezo.Scripts.CharacterController.StatusEffects;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Brain
{
    [Serializable]
    public class HypnotizedState : SuspicionState
    {
        [SerializeField] private StatusEffectConfiguration _hypnotizedStatusEffect;
        /// <summary>
        /// Base drain per second; it is scaled by the shared CustomerSuspicionDecreaseRate setting
        /// and by the tick's DeltaTime.
        /// </summary>
        [SerializeField] private float _suspicionDecreaseRate;

        private PlayerActor _chantingPlayer;

        private float SuspicionDecreaseRateMultiplier => GameManager.Settings.SharedGameValues.CustomerSuspicionDecreaseRate;
        
        protected override bool CanEnterState()
        {
            return Actor.HasFlag(NpcBehaviourFlags.Hypnotized);
        }

        protected override bool CanExitState(IState nextState)
        {
            return !Actor.HasFlag(NpcBehaviourFlags.Hypnotized);
        }

        protected override void OnFixedUpdate()
        {
            // Remove suspicion level
            if (CurrentSuspicionLevel.Value > 0f)
            {
                // Example: rate 0.5, multiplier 1 and DeltaTime 1/60 remove about 0.0083 per tick,
                // so a full level of 1 reaches 0 in two seconds; Clamp01 stops the level at 0
                // instead of letting it go negative.
                SetSuspicionLevel(Mathf.Clamp01(CurrentSuspicionLevel.Value - _suspicionDecreaseRate * SuspicionDecreaseRateMultiplier * Runner.DeltaTime));
            }
        }

        protected override void OnRender()
        {
            // A new search runs only when the remembered player is no longer chanting, alive or
            // valid, so the gaze does not jump between chanters at similar distances.
            if (!IsChanting(_chantingPlayer))
            {
                _chantingPlayer = FindClosestChantingPlayer();
            }

            if (_chantingPlayer == null)
            {
                LookAt.Clear();
            }
            else
            {
                LookAt.SetTarget(_chantingPlayer.LookTarget.PrimaryLookTarget);
            }
        }

        protected override void OnExitStateRender()
        {
            _chantingPlayer = null;
            LookAt.Clear();
        }

        private PlayerActor FindClosestChantingPlayer()
        {
            // The strict less-than test means that, of equally distant chanters, the first in
            // Players order wins; null is returned when nobody is chanting.
            float distance = float.MaxValue;
            PlayerActor foundActor = null;

            foreach (var player in GameManager.Players.Players)
            {
                if (IsChanting(player))
                {
                    var playerDistance = Vector3.Distance(Actor.KCC.Transform.position, player.KCC.Transform.position);
                    if (playerDistance < distance)
                    {
                        distance = playerDistance;
                        foundActor = player;
                    }
                }
            }

            return foundActor;
        }

        private bool IsChanting(PlayerActor player)
        {
            return player.IsValidNetworkObject() && player.LifeStatus.LifeState == LifeState.Alive
                                                 && player.TryGetAbility(out ActorChantAbility chantAbility)
                                                 && chantAbility.IsAbilityActive;
        }
    }
}
