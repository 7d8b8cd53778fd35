/*
 * Makes a KCC-driven character jump from a networked button and reports the jump to the UI.
 * WriteInput copies the local action's held state into the input struct. ReadInput compares
 * current and previous input, applies the impulse on a new press while grounded, and tracks
 * whether a jump is still in flight. That busy flag, together with the grounded state, picks the
 * style of the UI entry.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Fusion;
using Fusion.Addons.KCC;
using Bralezo.Scripts.Input;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Abilities.Jump
{
    public class JumpProcessor : MonoBehaviour, IActorNetworkInputReader, IActorNetworkInputWriter, IPlayerActionContextInfoProvider
    {
        [SerializeField] 
        [Tooltip("Impulse force to apply when jumping.")]
        private Vector3 _impulse = new Vector3(0f, 6f, 0f);

        [SerializeField] 
        private InputActionConfig _inputActionConfig;
        
        [SerializeField] 
        [Space] 
        private PlayerActionContextInfoSettings _actionInfoSettings = new();
        [Space] 
        private readonly PlayerActionContextInfo _actionInfo = new();
        
        public int JumpButtonId => _inputActionConfig.NetworkButtonId;
        
        private KCC _kcc;
        private bool _jumpBusy;
        private float _startOfJumpY;

        private void Awake()
        {
            // Searched on parents, including inactive objects; ReadInput and the style lookup both
            // read it.
            _kcc = GetComponentInParent<KCC>(true);
        }

        public void WriteInput(ref ActorNetworkInput input)
        {
            // The held state is sent every tick, and ReadInput turns it into a single press by
            // comparing it with the previous input.
            if (_inputActionConfig.InputActionRef.action.IsPressed())
            {
                // Executed on both the client and server
                input.Actions.Set(_inputActionConfig.NetworkButtonId, true);  // Action works for client, host, server
            }
        }

        public void ReadInput(ActorNetworkInput current, ActorNetworkInput previous)
        {
            if (_jumpBusy)
            {
                // Detect when jump ends, this should work regardless stage of execution to make KCC logic consistent
                // Better, more accurate option would be to track KCC.OnInterrupt callbacks for jumps.
                if (_kcc.Data.IsGrounded || _kcc.Transform.position.y <= _startOfJumpY)
                {
                    _jumpBusy = false;
                }
            }
            
            // KCC is able to accumulate multiple jumps that were not yet processed during OnGrounded state.
            if (current.Actions.WasPressed(previous.Actions, _inputActionConfig.NetworkButtonId) && _kcc.Data.IsGrounded == true)
            {
                _kcc.Jump(_impulse);

                _jumpBusy = true;
                
                // Takeoff height, used as the lower bound for the end check above.
                _startOfJumpY = _kcc.Transform.position.y;
            }
        }
        
        public void RegisterActionContextInfo(List<PlayerActionContextInfo> contextInfoList)
        {
            _actionInfoSettings.InitializeMissingLabels();
            
            _actionInfo.Provider = this;
            _actionInfo.InputActionConfig = _inputActionConfig;
            
            if (_actionInfoSettings.ShowContextInfo)
            {
                contextInfoList.Add(_actionInfo);
            }
        }
        
        public void UpdateActionContextInfo()
        {
            _actionInfoSettings.Apply(_actionInfo, GetContextInfoStyle());
        }

        private PlayerActionContextInfoStyle GetContextInfoStyle()
        {
            // Order matters. Grounded shows Possible; airborne without a tracked jump, for example
            // after walking off a ledge, shows Impossible; airborne mid-jump shows Active.
            if (!_kcc.IsActive)
            {
                return PlayerActionContextInfoStyle.Hidden;
            }

            if (_kcc.Data.IsGrounded)
            {
                return PlayerActionContextInfoStyle.Possible;
            }
            
            if (!_jumpBusy)
            {
                return PlayerActionContextInfoStyle.Impossible;
            }

            return PlayerActionContextInfoStyle.Active;
        }
    }
}
