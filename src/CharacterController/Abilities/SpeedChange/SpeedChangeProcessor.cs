/*
 * Scales a KCC character's kinematic speed by a networked multiplier chosen from a prioritized
 * list of speed-change inputs. WriteInput encodes the first busy input as a one-based id.
 * ReadInput decodes it into the active index and multiplier, and Execute applies the multiplier
 * during the kinematic-speed stage. The same active index sets the style of one UI context entry
 * per list item.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Fusion;
using Fusion.Addons.KCC;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Abilities.SpeedChange
{
    public class SpeedChangeProcessor : KCCProcessor, ISetKinematicSpeed, IActorNetworkInputReader, IActorNetworkInputWriter, IPlayerActionContextInfoProvider
    {
        [SerializeField] 
        [Tooltip("What input action causes what type of speed change. Top interactions will get priority over the bottom ones.")]
        private SpeedChangeInputData[] _speedChangeInputData;
        
        [SerializeField] 
        private float _defaultSpeedMultiplier = 1;

        [HideInInspector]
        [Networked]
        public float MovementSpeedMultiplier { get; private set; } = 1;

        private KCC _kcc;
        /// <summary>
        /// -1 means no entry is active; otherwise this is an index into _speedChangeInputData.
        /// </summary>
        private int _activeSpeedIndex = -1;
        private readonly List<PlayerActionContextInfo> _actionInfoList = new ();
        
        // Lifecycle

        private void Awake()
        {
            foreach (var speedChangeInputData in _speedChangeInputData)
            {
                speedChangeInputData.ResetRuntimeStatus();
            }
        }

        public override void OnEnter(KCC kcc, KCCData data)
        {
            // Captured here for GetContextInfoStyle.
            _kcc = kcc;
        }

        public void WriteInput(ref ActorNetworkInput input)
        {
            // The first busy entry wins, so lower indices take priority. Entries 0 and 1 both busy
            // send 1, entry 1 alone sends 2, and none sends 0.
            for (int i = 0; i < _speedChangeInputData.Length; i++)
            {
                var speedChangeData = _speedChangeInputData[i];
                var speedChangeInput = speedChangeData.SpeedChangeInput;
                
                if (speedChangeInput == null)
                {
                    continue;
                }
                
                // Executed on both the client and server
                if (speedChangeInput.IsActionBusy)
                {
                    // It is inverted from index: 0 = 1, 1 = 2, etc.
                    input.SpeedChangeId = (ushort)(i + 1);
                    return;
                }
            }
            
            input.SpeedChangeId = 0;
        }
        
        public void ReadInput(ActorNetworkInput current, ActorNetworkInput previous)
        {
            // Zero, or an id past the end of the list such as 3 with two entries, falls back to
            // the default multiplier.
            if (current.SpeedChangeId != 0 && current.SpeedChangeId <= _speedChangeInputData.Length)
            {
                // It is inverted from index: 0 = 1, 1 = 2, etc.
                _activeSpeedIndex = current.SpeedChangeId - 1;
                MovementSpeedMultiplier = _speedChangeInputData[_activeSpeedIndex].Multiplier;
            }
            else
            {
                _activeSpeedIndex = -1;
                MovementSpeedMultiplier = _defaultSpeedMultiplier;
            }
        }
        
        internal void SetMovementSpeedMultiplier(float value)
        {
            MovementSpeedMultiplier = value;
        }

        // Processor

        public void Execute(ISetKinematicSpeed stage, KCC kcc, KCCData data)
        {
            // Applied each time the stage runs, so speed 4 with multiplier 1.5 becomes 6.
            data.KinematicSpeed *= MovementSpeedMultiplier;
        }

        // Context info
        
        public void RegisterActionContextInfo(List<PlayerActionContextInfo> contextInfoList)
        {
            // One entry per list item is kept whether shown or not, so _actionInfoList stays
            // index-aligned with _speedChangeInputData for UpdateActionContextInfo.
            _actionInfoList.Clear();
            
            foreach (var inputData in _speedChangeInputData)
            {
                inputData.ActionInfoSettings.InitializeMissingLabels();

                var actionInfo = new PlayerActionContextInfo
                {
                    Provider = this,
                    InputActionConfig = inputData.SpeedChangeInput
                };
                
                _actionInfoList.Add(actionInfo);

                if (inputData.ActionInfoSettings.ShowContextInfo)
                {
                    contextInfoList.Add(actionInfo);
                }
            }
        }
        
        public void UpdateActionContextInfo()
        {
            for (int i = 0; i < _speedChangeInputData.Length; i++) {
                SpeedChangeInputData item = _speedChangeInputData[i];
                // Relies on RegisterActionContextInfo having filled the list with one entry per
                // item.
                PlayerActionContextInfo info = _actionInfoList[i];

                item.ActionInfoSettings.Apply(info, GetContextInfoStyle(i == _activeSpeedIndex, _activeSpeedIndex >= 0));
            }
        }

        /// <summary>
        /// The active entry shows Active, and while another entry is active the rest show
        /// Impossible. With none active, all show Possible on the ground and Impossible in the air.
        /// </summary>
        private PlayerActionContextInfoStyle GetContextInfoStyle(bool isActive, bool hasActive)
        {
            if (!_kcc.IsActive)
            {
                return PlayerActionContextInfoStyle.Hidden;
            }

            if (isActive)
            {
                return PlayerActionContextInfoStyle.Active;
            }
            
            if (hasActive)
            {
                return PlayerActionContextInfoStyle.Impossible;
            }

            if (!_kcc.Data.IsGrounded)
            {
                return PlayerActionContextInfoStyle.Impossible;
            }

            return PlayerActionContextInfoStyle.Possible;
        }
    }
}
