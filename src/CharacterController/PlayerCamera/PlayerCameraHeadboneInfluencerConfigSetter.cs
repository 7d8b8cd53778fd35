/*
 * Chooses which head-bone influence config the sibling PlayerCameraHeadboneInfluencer uses, based
 * on the local player's emote state and animator parameters. When the local player is assigned,
 * its emote ability is looked up and cached. Each LateUpdate then tests emote, airborne, sprinting
 * and walking in that priority order. The first match sets CustomConfig, and null is set when none
 * applies.
 */
using Fusion.Addons.KCC;
using Bralezo.Scripts.CharacterController.Abilities.Emote;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.PlayerCamera
{
    [RequireComponent(typeof(PlayerCameraHeadboneInfluencer))]
    public class PlayerCameraHeadboneInfluencerConfigSetter : MonoBehaviour
    {
        private const string ForwardMovementParam = "ForwardMovement";
        private const string HorizontalMovementParam = "HorizontalMovement";
        private const string GroundedStateParam = "GroundedState";

        [SerializeField] private float _sprintThreshold = 1.0f;
        [SerializeField] private PlayerCameraHeadboneInfluenceConfig _emoteConfig;
        [SerializeField] private PlayerCameraHeadboneInfluenceConfig _sprintingConfig;
        [SerializeField] private PlayerCameraHeadboneInfluenceConfig _walkingConfig;
        [SerializeField] private PlayerCameraHeadboneInfluenceConfig _inAirConfig;

        private ActorEmoteAbility _emoteAbility;
        private PlayerCameraHeadboneInfluencer _headboneInfluencer;

        private void Awake()
        {
            // Subscribing in Awake means the emote ability is only cached if the local player is
            // assigned after this component wakes.
            GameManager.Players.LocalPlayerAssigned += Players_LocalPlayerAssigned;
            _headboneInfluencer = GetComponent<PlayerCameraHeadboneInfluencer>();
        }

        private void OnDestroy()
        {
            // The handler is removed only while a GameManager instance still exists, so no
            // GameManager is touched during teardown once it is gone.
            if (GameManager.HasInstance == true)
            {
                GameManager.Players.LocalPlayerAssigned -= Players_LocalPlayerAssigned;
            }
        }

        private void Players_LocalPlayerAssigned(PlayerActor player)
        {
            // If the player has no emote ability, the field is left unset and the emote branch in
            // LateUpdate is skipped.
            player.TryGetAbility(out _emoteAbility);
        }

        private void LateUpdate()
        {
            if (GameManager.HasInstance == false
                || GameManager.LocalPlayer == null)
            {
                return;
            }

            // Absolute values make backward and leftward movement count the same as forward and
            // rightward when compared with the sprint threshold.
            float forwardMovement = Mathf.Abs(GameManager.LocalPlayer.Animator.GetFloat(ForwardMovementParam));
            float horizontalMovement = Mathf.Abs(GameManager.LocalPlayer.Animator.GetFloat(HorizontalMovementParam));
            int groundedState = GameManager.LocalPlayer.Animator.GetInteger(GroundedStateParam);

            // Emote takes priority over every movement state, so the emote config holds even while
            // moving or airborne.
            if (_emoteAbility != null)
            {
                if (_emoteAbility.IsAbilityActive == true)
                {
                    _headboneInfluencer.CustomConfig = _emoteConfig;
                    return;
                }
            }

            // Any grounded state other than 0 is treated as airborne, and it outranks sprinting
            // and walking.
            if (groundedState != 0)
            {
                _headboneInfluencer.CustomConfig = _inAirConfig;
                return;
            }

            // Either axis alone can reach the threshold: with the default of 1.0, forward 0.2 and
            // horizontal 1.0 still selects sprinting.
            if (forwardMovement >= _sprintThreshold
                || horizontalMovement >= _sprintThreshold)
            {
                _headboneInfluencer.CustomConfig = _sprintingConfig;
                return;
            }

            // Movement under 0.01 on both axes counts as standing still, so small animator residue
            // does not select walking.
            if (forwardMovement.IsAlmostZero(0.01f) == false
                || horizontalMovement.IsAlmostZero(0.01f) == false)
            {
                _headboneInfluencer.CustomConfig = _walkingConfig;
                return;
            }

            // Null means no custom config when the player is idle, grounded and not emoting.
            _headboneInfluencer.CustomConfig = null;
        }
    }
}
