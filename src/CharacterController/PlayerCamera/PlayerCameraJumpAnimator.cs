/*
 * Plays a camera jump-up or landing animation sequence when the local player's animator grounded
 * state changes, but only while the head-bob setting is enabled.
 */
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using GodspearP.TweeningAnimations;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.PlayerCamera
{
    public class PlayerCameraJumpAnimator : MonoBehaviour
    {
        private const string GroundedStateParam = "GroundedState";

        [SerializeField] private AnimationSequence _jumpUpSequence;
        [SerializeField] private AnimationSequence _landedSequence;

        private int _currentGroundedState;
        private int _previousGroundedState;

        /// <summary>
        /// This is read every frame, so toggling the setting takes effect on the next LateUpdate.
        /// </summary>
        private bool CanAnimate => LocalGameSettings.RuntimeSettings.HeadBobEnabled.Value;

        private void Awake()
        {
            _jumpUpSequence.InitialSetup(gameObject, this);
            _landedSequence.InitialSetup(gameObject, this);
        }

        private void LateUpdate()
        {
            if (GameManager.HasInstance == false
                || GameManager.LocalPlayer == null
                || CanAnimate == false)
            {
                return;
            }

            _currentGroundedState = GameManager.LocalPlayer.Animator.GetInteger(GroundedStateParam);
            // Only a change of state triggers anything. While head bob is off or there is no local
            // player, the stored state is not updated, so the first frame back compares against
            // the older value.
            if (_currentGroundedState == _previousGroundedState)
            {
                _previousGroundedState = _currentGroundedState;
                return;
            }

            // State 1 starts the jump-up sequence and state 3 the landing one. Both sequences are
            // cancelled first so they never play together, and any other change is only recorded.
            if (_currentGroundedState == 1)
            {
                _jumpUpSequence.Cancel();
                _landedSequence.Cancel();
                _jumpUpSequence.Animate(null, false);
            }
            else if (_currentGroundedState == 3)
            {
                _jumpUpSequence.Cancel();
                _landedSequence.Cancel();
                _landedSequence.Animate(null, false);
            }

            _previousGroundedState = _currentGroundedState;
        }
    }
}
