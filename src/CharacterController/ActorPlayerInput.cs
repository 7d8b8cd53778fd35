/*
 * Turns the local player's device input into the networked ActorNetworkInput that is read each
 * tick. On the input authority, BeforeUpdate reads movement and look every frame into
 * _accumulatedInput, runs every input writer over it and feeds look deltas to an accumulator.
 * OnInput runs when Fusion polls input: it takes the tick-aligned look delta, advances the local
 * look rotation, sends the struct and flags it to be cleared next frame. BeforeTick keeps the
 * previous input and adopts the newest one from GetInput. Look overrides use a networked version
 * counter that the state authority bumps; input built against an older version is replaced by the
 * reset rotation.
 */
using System;
using System.Collections.Generic;
using Fusion;
using Fusion.Addons.KCC;
using Bralezo.Scripts.CharacterController.Abilities;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Input;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.CharacterController
{
    [RequireComponent(typeof(PlayerActor))]
    [DefaultExecutionOrder(-10)]
    public sealed class ActorPlayerInput : ActorNetworkComponent, IBeforeUpdate, IBeforeTick
    {
        [Tooltip("Mouse delta multiplier.")]
        [SerializeField] private Vector2 _lookSensitivity = Vector2.one;
        
        [FormerlySerializedAs("_moveHorizontal")]
        [SerializeField] private InputActionReference _moveSideways;
        [FormerlySerializedAs("_moveVertical")]
        [SerializeField] private InputActionReference _moveForward;
        [SerializeField] private InputActionReference _look;
        [SerializeField] private InputActionReference _jump;
        [SerializeField] private InputActionReference _crouch;
        [SerializeField] private InputActionReference _slowWalk;

        [SerializeField] private Transform _cameraHandle;
        
        [SerializeField] private SmoothedAxis _forwardAxis = new();
        [SerializeField] private SmoothedAxis _sideAxis = new();
        
        [Networked] public ActorNetworkInput CurrentInput { get; private set; }

        private readonly Vector2Accumulator _lookRotationAccumulator = new(0.02f, true);


        /// <summary>
        /// Look rotation as of the last sent input; render code adds the unsent accumulated delta
        /// on top of it.
        /// </summary>
        private Vector2 _localTickLookRotation;

        /// <summary>
        /// Bumped by the state authority on each override and paired with ResetLookRotation, the
        /// pose that stale input is reset to.
        /// </summary>
        [Networked]
        private int LookRotationVersion { get; set; }
        [Networked]
        private Vector2 ResetLookRotation { get; set; }

        // Last LookRotationVersion observed by this client/input authority.
        private int _localLookRotationVersion;
        
        public ILookRotationClamp LookRotationClamp { get; set; }

        /// <summary>
        /// Filled in Spawned with the child IActorNetworkInputWriter components first, then one
        /// writer for each distinct ability input config.
        /// </summary>
        private readonly List<IActorNetworkInputWriter> _inputWriters = new();
        public bool AllowInput { get; set; } = true;

        public ActorNetworkInput PreviousInput { get; private set; }
        
        /// <summary>
        /// Collects a frame's input until OnInput sends it; _resetAccumulatedInput then makes the
        /// next BeforeUpdate start again from default.
        /// </summary>
        private ActorNetworkInput _accumulatedInput;
        private bool _resetAccumulatedInput;

        public override void Spawned()
        {
            CurrentInput = default;
            PreviousInput = default;
            _accumulatedInput = default;
            _resetAccumulatedInput = false;
            _lookRotationAccumulator.Clear();
            // The look methods call LookRotationClamp without a null check, so an
            // ActorInputProcessor is expected on this object.
            LookRotationClamp = GetComponent<ActorInputProcessor>();
        
            // The starting look rotation is read from the KCC, so it is taken once the KCC has
            // spawned.
            Actor.KCC.InvokeOnSpawn(InitializeLookRotation);

            if (HasInputAuthority)
            {
                // Only the input authority registers OnInput, so only it sends ActorNetworkInput
                // for this actor.
                Runner.GetComponent<NetworkEvents>().OnInput.AddListener(OnInput);
                GameManager.Input.IsCursorLocked = true;
            }
            
            // Stops replicating this behaviour's state to all players and turns it on for the
            // input authority, so CurrentInput and the look version reach only the owning player
            // besides the state authority.
            ReplicateToAll(false);
            ReplicateTo(Object.InputAuthority, true);
            
            RefreshInputWriters();
        }

        private void RefreshInputWriters()
        {
            _inputWriters.Clear();
            _inputWriters.AddRange(GetComponentsInChildren<IActorNetworkInputWriter>());
            
            var actionRefs = new List<InputActionConfig>();

            foreach (var ability in Actor.Abilities)
            {
                if (ability is IInputActionActorAbility inputAbility)
                {
                    // Abilities that share one InputActionConfig get a single writer, so that
                    // button is written once.
                    if (actionRefs.Contains(inputAbility.InputActionConfig))
                        continue;
                    
                    actionRefs.Add(inputAbility.InputActionConfig);
                    _inputWriters.Add(new InputActionConfigActorInputWriter(inputAbility.InputActionConfig));
                }
            }
        }
        
        private void InitializeLookRotation(KCC kcc)
        {
            // The KCC's current look rotation, clamped, becomes the starting rotation.
            Vector2 lookRotation = LookRotationClamp.ClampLookRotation(kcc.GetLookRotation(pitch: true, yaw: true));

            if (HasStateAuthority)
            {
                ResetLookRotation = lookRotation;
            }

            var input = CurrentInput;
            input.LookRotation = lookRotation;
            input.LookRotationVersion = LookRotationVersion;
            CurrentInput = input;

            // Local, non-networked state is reset only outside resimulation; a replayed tick would
            // otherwise reset it again and discard look movement gathered since then.
            if (HasInputAuthority && !Actor.KCC.IsInResimulationUpdate)
            {
                ResetLocalLookRotation(lookRotation);
            }
        }

        /// <summary>
        /// Overrides the yaw / pitch of the KCC in such a way that the movement direction is maintained.
        /// Useful when attaching an object, for example.
        /// </summary>
        public void OverrideLookRotation(Vector2 lookRotation)
        {
            lookRotation = LookRotationClamp.ClampLookRotation(lookRotation);
            
            if (HasStateAuthority)
            {
                // Bumping the version marks every input built before this call as stale;
                // BeforeTick and SynchronizeLookRotationReset both compare against it.
                LookRotationVersion += 1;
                ResetLookRotation = lookRotation;
                
                var input = CurrentInput;
                input.LookRotation = lookRotation;
                input.LookRotationVersion = LookRotationVersion;
                // The delta is cleared so that look movement from the same tick does not offset
                // the override.
                input.LookRotationDelta = default;
                CurrentInput = input;
            }

            if (HasInputAuthority && !Actor.KCC.IsInResimulationUpdate)
            {
                ResetLocalLookRotation(lookRotation);
            }
        }

        private void ResetLocalLookRotation(Vector2 lookRotation)
        {
            // Discards the pending look delta and stamps the accumulated input with the new
            // version, so the next sent input starts from the reset pose.
            _localTickLookRotation = lookRotation;
            _localLookRotationVersion = LookRotationVersion;
            _lookRotationAccumulator.Clear();

            _accumulatedInput.LookRotation = lookRotation;
            _accumulatedInput.LookRotationVersion = _localLookRotationVersion;
            _accumulatedInput.LookRotationDelta = default;
        }
        
        private void SynchronizeLookRotationReset()
        {
            // A client learns of an override when the replicated version differs from the one it
            // last applied; the reset pose then replaces its local rotation.
            if (_localLookRotationVersion != LookRotationVersion)
            {
                ResetLocalLookRotation(ResetLookRotation);
            }
        }

        public Vector2 GetLocalRenderLookRotation()
        {
            SynchronizeLookRotationReset();
            // Adds the look delta not yet sent to the tick rotation so the view turns between
            // ticks; clamping keeps the sum in the same range as sent input.
            return LookRotationClamp.ClampLookRotation(_localTickLookRotation + _lookRotationAccumulator.AccumulatedValue);
        }
        
        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // Without a runner there is nothing to detach from; with one, the listener is removed
            // if NetworkEvents is still present.
            if (runner == null)
                return;

            var networkEvents = runner.GetComponent<NetworkEvents>();
            if (networkEvents != null)
            {
                networkEvents.OnInput.RemoveListener(OnInput);
            }
        }
        void IBeforeUpdate.BeforeUpdate()
        {
            if (!HasInputAuthority)
                return;

            SynchronizeLookRotationReset();
            
            // Clears the struct sent by the last OnInput, so movement and actions start fresh
            // after each send.
            if (_resetAccumulatedInput)
            {
                _resetAccumulatedInput = false;
                _accumulatedInput = default;
            }
            
            // On desktop and in the editor, frames without a locked cursor or without focus read
            // no device input, though the struct was still cleared above.
            if (!Application.isMobilePlatform || Application.isEditor)
            {
                if (Cursor.lockState != CursorLockMode.Locked || !Application.isFocused)
                    return;
            }
            
            if (AllowInput)
            {
                ProcessStandaloneInput();
            }
        }
        
        private void ProcessStandaloneInput()
        {
            var rawSide = _moveSideways.action.ReadValue<float>();
            // Axes are smoothed per frame with Time.deltaTime, not with tick time.
            var side = _sideAxis.Update(rawSide, Time.deltaTime);

            var rawForward = _moveForward.action.ReadValue<float>();
            var forward = _forwardAxis.Update(rawForward, Time.deltaTime);

            // Keeps diagonal input from going past unit length: a smoothed (1, 1) becomes about
            // (0.71, 0.71).
            var moveDirection = Vector2.ClampMagnitude(new Vector2(side, forward), 1f);

            _accumulatedInput.MoveDirection = moveDirection;
            
            // Look rotation and delta uses incremental accumulation. We therefore use = instead of +=. 
            var rawLook = _look.action.ReadValue<Vector2>();
            // Pitch comes from the negated vertical look and yaw from the horizontal; each is
            // scaled per axis and then by the device sensitivity. Example: raw (10, 4),
            // _lookSensitivity (1, 1), setting 0.5 and no inversion gives (-2, 5).
            _accumulatedInput.LookRotationDelta = new Vector2(-rawLook.y * (GameManager.Settings.LocalSettings.CameraInvertY ? -1f : 1f),  rawLook.x * (GameManager.Settings.LocalSettings.CameraInvertX ? -1f : 1f) ) * _lookSensitivity * GetSensitivity();
            
            // Ability writers only ever set buttons to true, so a press seen in any frame before
            // the next send is kept.
            foreach (var writer in _inputWriters)
            {
                writer.WriteInput(ref _accumulatedInput);
            }

            // Accumulated after the writers run, so any change a writer makes to LookRotationDelta
            // is included.
            _lookRotationAccumulator.Accumulate(_accumulatedInput.LookRotationDelta);
        }

        private float GetSensitivity()
        {
            return GameManager.Input.IsGamepadControlled
                ? GameManager.Settings.LocalSettings.GamepadSensitivity.Value
                : GameManager.Settings.LocalSettings.MouseSensitivity.Value;
        }

        void IBeforeTick.BeforeTick()
        {
            if (Object == null)
                return;
            
            // Taken before any change, so PreviousInput is exactly last tick's input.
            PreviousInput = CurrentInput;
            
            var input = CurrentInput;
            // The delta is zeroed first, so a tick without fresh input keeps the last movement and
            // rotation but does not apply last tick's look delta again.
            input.LookRotationDelta = default;
            CurrentInput = input;
            
            // GetInput succeeds only where input for this tick exists; otherwise the held-over
            // input stays.
            if (Object.InputAuthority != PlayerRef.None && GetInput(out ActorNetworkInput latestInput))
            {
                CurrentInput = latestInput;
            }
            
            input = CurrentInput;
            // Input built before the latest override carries an old version, so its rotation is
            // replaced by ResetLookRotation and its delta is dropped.
            if (input.LookRotationVersion != LookRotationVersion)
            {
                input.LookRotation = ResetLookRotation;
                input.LookRotationVersion = LookRotationVersion;
                input.LookRotationDelta = default;
                CurrentInput = input;
            }
        }
        
        private void OnInput(NetworkRunner runner, NetworkInput networkInput)
        {
            // Applies any pending override before the sent rotation is built.
            SynchronizeLookRotationReset();

            var lookRotationDelta = _lookRotationAccumulator.ConsumeTickAligned(runner);
            
            // Dodgy quick fix for math right after pausing (and unpausing), cursor lock, dragging window etc.
            bool isLookDeltaNaN = float.IsNaN(lookRotationDelta.x) || float.IsNaN(lookRotationDelta.y) ||
                                  float.IsInfinity(lookRotationDelta.x) || float.IsInfinity(lookRotationDelta.y);
            // Dropping the bad delta keeps NaN out of _localTickLookRotation, which would
            // otherwise stay NaN on every later tick, since NaN plus anything is NaN.
            if (isLookDeltaNaN)
            {
                Debug.LogError($"Invalid KCC look input: {lookRotationDelta}, " +
                              $"dt={Time.deltaTime}, udt={Time.unscaledDeltaTime}, " +
                              $"frame={Time.frameCount} - resetting accumulator");
                _lookRotationAccumulator.Clear();
                lookRotationDelta = Vector2.zero;
            }

            _accumulatedInput.LookRotationDelta = lookRotationDelta;

            // The sent rotation is the clamped running total, and the delta is sent alongside it.
            _localTickLookRotation = LookRotationClamp.ClampLookRotation(_localTickLookRotation + lookRotationDelta);
            _accumulatedInput.LookRotation = _localTickLookRotation;
            _accumulatedInput.LookRotationVersion = _localLookRotationVersion;

            networkInput.Set(_accumulatedInput);
            
            // The clear is deferred to the next BeforeUpdate, so every tick polled within one
            // frame sends the same movement and actions.
            _resetAccumulatedInput = true;
        }

        [Serializable]
        public class SmoothedAxis
        {
            public float AccelerationTime = 0.15f;
            public float DecelerationTime = 0.1f;

            private float _velocity;
            
            public float Value { get; private set; }

            public float Update(float targetValue, float deltaTime)
            {
                // A growing magnitude uses AccelerationTime and a shrinking one uses
                // DecelerationTime: going from 0 toward 1 smooths over 0.15 s, releasing back
                // toward 0 over 0.1 s, and going from 0.5 toward -1 counts as growth.
                float smoothTime = Mathf.Abs(targetValue) > Mathf.Abs(Value) ? AccelerationTime : DecelerationTime;
                // With an infinite max speed, only smoothTime limits the change.
                Value = Mathf.SmoothDamp(Value, targetValue, ref _velocity, smoothTime, float.PositiveInfinity, deltaTime);
                return Value;
            }
        }

        private class InputActionConfigActorInputWriter : IActorNetworkInputWriter
        {
            private readonly InputActionConfig _actionConfig;

            public InputActionConfigActorInputWriter(InputActionConfig actionConfig)
            {
                _actionConfig = actionConfig;
            }
        
            public void WriteInput(ref ActorNetworkInput input)
            {
                // Only presses set the button and it is never cleared here; release comes from the
                // struct reset after each send.
                if (_actionConfig.InputActionRef.action.IsPressed())
                {
                    input.Actions.Set(_actionConfig.NetworkButtonId, true);
                }
            }
        }
    }
}
