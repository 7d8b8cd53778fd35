/*
 * Runs a networked two-input press. Players put one item on each deposit and pull both levers.
 * After a two-second charge, the pair is either converted by the first child ingredient source
 * that accepts it, or rejected and thrown back out. FixedUpdateNetwork drives a state machine that
 * re-reads the deposits through CheckDeposits and changes state only through StartPressState,
 * which records the start tick. Processing and Error are played by prebuilt timelines keyed to the
 * seconds elapsed since that tick. The networked state and light properties update visuals through
 * their change callbacks.
 */
using System;
using System.Linq;
using FMODUnity;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain.PressMachine
{
    public class ItemPressMachine : NetworkBehaviour, IDetectableObject, IUnityObject, ISpawnAware
    {
        /// <summary>
        /// Stored as a byte in networked state. WaitingForItems is 0, which is the default
        /// PressState.
        /// </summary>
        public enum ItemPressState : byte
        {
            WaitingForItems,
            Ready,
            Charging,
            Error,
            Processing,
            OutputAreaBlocked,
        }

        /// <summary>
        /// Valid means the deposit returned an item and no other item is in its drop area. Invalid
        /// means something is there, but not that. Empty means the area is empty.
        /// </summary>
        public enum DepositState : byte
        {
            Empty,
            Invalid,
            Valid,
        }

        /// <summary>
        /// These are bit flags, so several hatches can be open together. For example, LeftOpen |
        /// RightOpen is 5.
        /// </summary>
        [Flags]
        public enum HatchStatus : byte
        {
            AllClosed = 0,
            LeftOpen = 1 << 0,
            MiddleOpen = 1 << 1,
            RightOpen = 1 << 2,
        }

        [SerializeField] private ItemDropArea _outputArea;
        [SerializeField] private ItemPressLever _leftLever;
        [SerializeField] private ItemPutDownLocation _leftDeposit;
        [SerializeField] private ItemPressLever _rightLever;
        [SerializeField] private ItemPutDownLocation _rightDeposit;
        [SerializeField] private ItemPressAnimation _animations;
        [SerializeField] private Transform _leftItemSocket;
        [SerializeField] private Transform _rightItemSocket;
        [SerializeField] private float _shootForce = 4;
        [SerializeField] private IndicatorLight _leftIndicatorLight;
        [SerializeField] private IndicatorLight _middleIndicatorLight;
        [SerializeField] private IndicatorLight _rightIndicatorLight;
        /// <summary>
        /// Its forward axis gives the throw direction, and its position and rotation are where a
        /// converted item spawns.
        /// </summary>
        [SerializeField] private Transform _shootDirection;

        [Networked]
        private DepositState LeftDepositState { get; set; }

        [Networked]
        private DepositState RightDepositState { get; set; }

        [Networked, OnChangedRender(nameof(OnPressStateChangedRender))]
        public ItemPressState PressState { get; private set; }

        [Networked, OnChangedRender(nameof(OnIndicatorLightChangedRender))]
        private IndicatorLight.LightStatus LeftIndicatorLight { get; set; }

        [Networked, OnChangedRender(nameof(OnIndicatorLightChangedRender))]
        private IndicatorLight.LightStatus MiddleIndicatorLight { get; set; }

        [Networked, OnChangedRender(nameof(OnIndicatorLightChangedRender))]
        private IndicatorLight.LightStatus RightIndicatorLight { get; set; }

        [Networked]
        private int StateStartedTick { get; set; }

        /// <summary>
        /// The initial value opens both deposit hatches. Spawned applies it, and each
        /// StartPressState overwrites it with the hatch state the animations report.
        /// </summary>
        [Networked]
        private HatchStatus HatchesStatus { get; set; } = HatchStatus.LeftOpen | HatchStatus.RightOpen;

        /// <summary>
        /// Filled in Awake from this object and its children. They are searched in that order, so
        /// the first source accepting the inputs wins.
        /// </summary>
        private IConditionalIngredientSource[] _ingredientConverters;
        /// <summary>
        /// Used only for the Charging countdown.
        /// </summary>
        private NetworkTimer StateTimer { get; set; }
        /// <summary>
        /// Seconds since the current state began. For example, start tick 100, current tick 190 and
        /// DeltaTime 0.02 give 1.8 s.
        /// </summary>
        private float TimeInState => (Runner.Tick - StateStartedTick) * Runner.DeltaTime;
        /// <summary>
        /// Set by CheckDeposits. It is null unless both deposits are Valid and some source accepts
        /// the pair.
        /// </summary>
        private IConditionalIngredientSource _currentConversion;
        /// <summary>
        /// _leftItem and _rightItem hold the deposits as of the last CheckDeposits. Processing and
        /// Error never call it, so they keep the items captured when Charging ended.
        /// </summary>
        private Item _leftItem, _rightItem, _outputItem;
        /// <summary>
        /// _activeTimeline is the timeline the current state plays, or null.
        /// </summary>
        private NetworkActionTimeline _activeTimeline, _processingTimeline, _errorTimeline;

        public NetworkBehaviourId NetworkBehaviourId => Id;
        public bool IsSpawned { get; private set; }

        private void Awake()
        {
            _ingredientConverters = GetComponentsInChildren<IConditionalIngredientSource>();
        }


        public bool CanBeDetectedBy(ActorController actor)
        {
            return true;
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            contextInfo.IsVisible = true;
            contextInfo.DisplayName = "The Oppressor";
            contextInfo.ContextMessages.Add("Convert two identical ingredients into a new one.");
        }

        public override void Spawned()
        {
            // Both timelines are built once and reused by every Processing or Error run.
            _processingTimeline = CreateProcessingTimeline();
            _errorTimeline = CreateErrorTimeline();
            // Brings the hatch visuals in line with the replicated status when this object spawns.
            _animations.SetHatches(HatchesStatus);
            IsSpawned = true;
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            IsSpawned = false;
        }

        /// <summary>
        /// Step times are seconds since Processing began, as passed in through TimeInState.
        /// </summary>
        private NetworkActionTimeline CreateProcessingTimeline()
        {
            var timeline = new NetworkActionTimeline();
            timeline.OnUpdate(0, true, () =>
            {
                ToggleDeposits(active: false);
                // The items become kinematic, collision-free and unpickable for the length of the
                // press.
                LockDepositItems();
                LeftIndicatorLight = IndicatorLight.LightStatus.ValidBlinking;
                MiddleIndicatorLight = IndicatorLight.LightStatus.ValidBlinking;
                RightIndicatorLight = IndicatorLight.LightStatus.ValidBlinking;
            }).OnRender(0.1f, 2.4f, () =>
            {
                _animations.CloseDepositHatches();
                _animations.CloseOutputHatch();
            }).OnUpdateRepeat(0, 1.5f, () =>
            {
                // Pins both items to their sockets from 0 to 1.5 s. That window ends before the 2
                // s step despawns and nulls them.
                _leftItem.SetPositionAndRotation(_leftItemSocket.position, _leftItemSocket.rotation);
                _rightItem.SetPositionAndRotation(_rightItemSocket.position, _rightItemSocket.rotation);
            }).OnRender(1, _animations.ExecutePress).OnUpdate(2, () =>
            {
                // The result created at 2 s stays in _outputItem until it is shot at 2.6 s.
                _outputItem = ConvertInputsToOutputItem();
                LeftIndicatorLight = IndicatorLight.LightStatus.Valid;
                MiddleIndicatorLight = IndicatorLight.LightStatus.Valid;
                RightIndicatorLight = IndicatorLight.LightStatus.Valid;
            }).OnRender(2.5f, _animations.OpenOutputHatch).OnUpdate(2.6f, () =>
            {
                // Passes a vector of length _shootForce (4 by default) along the shoot direction.
                _outputItem.Shoot((_shootDirection.forward.normalized * _shootForce));
                _outputItem = null;
            }).OnRender(3.3f, _animations.OpenDepositHatches).OnUpdate(3.5f, () =>
            {
                // Final step at 3.5 s. Deposits and levers are re-armed, and WaitingForItems
                // clears the active timeline.
                ToggleDeposits(active: true);
                _leftLever.ResetLeverState();
                _rightLever.ResetLeverState();
                StartPressState(ItemPressState.WaitingForItems);
            });

            return timeline;
        }

        private Item ConvertInputsToOutputItem()
        {
            // Both inputs are handed to the converter before they are despawned.
            var both = new[] { _leftItem, _rightItem };
            var resultItem =
                _currentConversion.CreateOutput(both, Runner, _shootDirection.transform.position,
                    _shootDirection.transform.rotation);

            _leftItem.Despawn();
            _rightItem.Despawn();
            // Clearing the fields keeps later steps off the despawned items until CheckDeposits
            // fills them again.
            _leftItem = null;
            _rightItem = null;

            return resultItem;
        }

        /// <summary>
        /// Opens like Processing, but the pair is never converted. Lights switch to error blinking
        /// at 0.5 s and the items stay pinned until 2.2 s. Then both are shot back out, and the
        /// machine re-arms at 2.4 s.
        /// </summary>
        private NetworkActionTimeline CreateErrorTimeline()
        {
            var timeline = new NetworkActionTimeline();
            timeline.OnUpdate(0, true, () =>
            {
                ToggleDeposits(active: false);
                LockDepositItems();
                LeftIndicatorLight = IndicatorLight.LightStatus.ValidBlinking;
                MiddleIndicatorLight = IndicatorLight.LightStatus.ValidBlinking;
                RightIndicatorLight = IndicatorLight.LightStatus.ValidBlinking;
            }).OnRender(0.1f, 2.4f, () =>
            {
                _animations.CloseDepositHatches();
                _animations.CloseOutputHatch();
            }).OnUpdate(0.5f, () =>
            {
                LeftIndicatorLight = IndicatorLight.LightStatus.ErrorBlinking;
                MiddleIndicatorLight = IndicatorLight.LightStatus.ErrorBlinking;
                RightIndicatorLight = IndicatorLight.LightStatus.ErrorBlinking;
            }).OnRender(0.6f, _animations.StartBreakdownShake).OnUpdateRepeat(0f, 2.2f, () =>
            {
                _leftItem.SetPositionAndRotation(_leftItemSocket.position, _leftItemSocket.rotation);
                _rightItem.SetPositionAndRotation(_rightItemSocket.position, _rightItemSocket.rotation);
            }).OnUpdate(2, () =>
            {
                LeftIndicatorLight = IndicatorLight.LightStatus.Error;
                MiddleIndicatorLight = IndicatorLight.LightStatus.Error;
                RightIndicatorLight = IndicatorLight.LightStatus.Error;
            }).OnRender(2, () =>
            {
                _animations.OpenDepositHatches();
                _animations.DeflatePump();
            }).OnUpdate(2.2f, () =>
            {
                // Both rejected items leave with the same direction and force a converted item
                // would get.
                _leftItem.Shoot(_shootDirection.forward.normalized * _shootForce);
                _rightItem.Shoot(_shootDirection.forward.normalized * _shootForce);
            }).OnUpdate(2.4f, () =>
            {
                ToggleDeposits(active: true);
                _leftLever.ResetLeverState();
                _rightLever.ResetLeverState();
                StartPressState(ItemPressState.WaitingForItems);
            });

            return timeline;
        }

        private void ToggleDeposits(bool active)
        {
            _leftDeposit.enabled = active;
            _rightDeposit.enabled = active;
        }

        private void LockDepositItems()
        {
            // Expects both items to be set. It is called only at a timeline's start, after
            // Charging found both deposits Valid.
            _leftItem.IsKinematicWhenDropped = true;
            _leftItem.HasPhysicsCollision = false;
            _leftItem.CanBePickedUp = false;

            _rightItem.IsKinematicWhenDropped = true;
            _rightItem.HasPhysicsCollision = false;
            _rightItem.CanBePickedUp = false;
        }

        public override void FixedUpdateNetwork()
        {
            // Processing and Error have no case here. They advance only through their timelines,
            // whose last step calls StartPressState.
            switch (PressState)
            {
                case ItemPressState.OutputAreaBlocked:
                {
                    // Stays blocked until the output area is empty.
                    if (!_outputArea.HasItems)
                        StartPressState(ItemPressState.WaitingForItems);

                    break;
                }
                case ItemPressState.WaitingForItems:
                {
                    CheckDeposits();

                    // An item in the output area blocks the press even when both deposits are
                    // valid.
                    if (_outputArea.HasItems)
                    {
                        StartPressState(ItemPressState.OutputAreaBlocked);
                        break;
                    }

                    var allDepositsValid = LeftDepositState == DepositState.Valid &&
                                           RightDepositState == DepositState.Valid;

                    if (allDepositsValid)
                        StartPressState(ItemPressState.Ready);

                    break;
                }
                case ItemPressState.Ready:
                {
                    CheckDeposits();

                    if (_outputArea.HasItems)
                    {
                        StartPressState(ItemPressState.OutputAreaBlocked);
                        break;
                    }

                    if (LeftDepositState != DepositState.Valid || RightDepositState != DepositState.Valid)
                    {
                        StartPressState(ItemPressState.WaitingForItems);
                        break;
                    }

                    // Both levers must be pulled at the same time.
                    if (_leftLever.IsPulled && _rightLever.IsPulled)
                        StartPressState(ItemPressState.Charging);

                    break;
                }
                case ItemPressState.Charging:
                {
                    CheckDeposits();

                    // Charging checks only the deposits and levers, not the output area.
                    if (LeftDepositState != DepositState.Valid || RightDepositState != DepositState.Valid)
                    {
                        StartPressState(ItemPressState.WaitingForItems);
                        break;
                    }

                    // Releasing either lever drops back to Ready. The next charge gets a fresh 2 s
                    // timer.
                    if (!_leftLever.IsPulled || !_rightLever.IsPulled)
                    {
                        StartPressState(ItemPressState.Ready);
                        break;
                    }

                    if (StateTimer.Expired(Runner))
                    {
                        // Requires identical item data and an accepting source. Two different
                        // items, or two equal items that no source accepts, both end in Error.
                        var newPressState = _leftItem.Data != _rightItem.Data || _currentConversion == null
                            ? ItemPressState.Error
                            : ItemPressState.Processing;

                        StartPressState(newPressState);
                    }
                    
                    break;
                }
            }
            // Runs after the switch, so a timeline entered this tick gets its first update at
            // TimeInState 0.
            if (_activeTimeline != null)
                _activeTimeline.Update(TimeInState);
        }

        private void StartPressState(ItemPressState state)
        {
            PressState = state;
            StateStartedTick = Runner.Tick;
            // Saves the animations' current hatch state for OnPressStateChangedRender to reapply.
            HatchesStatus = _animations.HatchesStatus;
            switch (state)
            {
                case ItemPressState.Charging:
                    StateTimer = NetworkTimer.CreateFromSeconds(Runner, 2);
                    LeftIndicatorLight = IndicatorLight.LightStatus.ValidBlinking;
                    MiddleIndicatorLight = IndicatorLight.LightStatus.Off;
                    RightIndicatorLight = IndicatorLight.LightStatus.ValidBlinking;
                    break;
                case ItemPressState.Error:
                    // For Error and Processing, the lights are set by each timeline's first step.
                    _activeTimeline = _errorTimeline;
                    break;
                case ItemPressState.Processing:
                    _activeTimeline = _processingTimeline;
                    break;
                // Only the middle light changes. This state is entered only from WaitingForItems
                // or Ready, whose entry already cleared the timeline and the lights.
                case ItemPressState.OutputAreaBlocked:
                {
                    MiddleIndicatorLight = IndicatorLight.LightStatus.Error;
                    break;
                }
                // Covers WaitingForItems and Ready: no timeline, and all lights off.
                default:
                    _activeTimeline = null;
                    LeftIndicatorLight = IndicatorLight.LightStatus.Off;
                    RightIndicatorLight = IndicatorLight.LightStatus.Off;
                    MiddleIndicatorLight = IndicatorLight.LightStatus.Off;
                    break;
            }
        }

        private void CheckDeposits()
        {
            // The out parameters refresh both item fields on every call, setting them to whatever
            // TryGetItem returned.
            LeftDepositState = GetDepositState(_leftDeposit, out _leftItem);
            RightDepositState = GetDepositState(_rightDeposit, out _rightItem);

            if (LeftDepositState == DepositState.Valid && RightDepositState == DepositState.Valid)
            {
                var inputItems = new[] { _leftItem, _rightItem };
                _currentConversion =
                    _ingredientConverters.FirstOrDefault(converter => converter.IsValidInput(inputItems));
            }
            else
            {
                _currentConversion = null;
            }
        }

        private DepositState GetDepositState(ItemPutDownLocation deposit, out Item item)
        {
            // Something in the drop area that TryGetItem does not return counts as Invalid, not
            // Empty.
            if (!deposit.TryGetItem(out item))
            {
                return deposit.DropArea.HasItems ? DepositState.Invalid : DepositState.Empty;
            }

            // A second item in the area makes the deposit Invalid. For example, a count of 2 gives
            // Invalid and 1 gives Valid.
            if (deposit.DropArea.ItemsInArea.Count > 1)
                return DepositState.Invalid;

            return DepositState.Valid;
        }

        /// <summary>
        /// Runs when PressState changes. For Processing and Error it also sets _activeTimeline
        /// locally, so Render has a timeline to play.
        /// </summary>
        private void OnPressStateChangedRender()
        {
            switch (PressState)
            {
                case ItemPressState.Charging:
                    _animations.SetHatches(HatchesStatus);
                    _animations.ChargePump();
                    _animations.CloseOutputHatch();
                    break;
                case ItemPressState.Error:
                    _activeTimeline = _errorTimeline;
                    // Sets the timeline to the time already spent in the state rather than to
                    // zero.
                    _activeTimeline.ResetToTime(TimeInState);
                    break;
                case ItemPressState.Processing:
                    _activeTimeline = _processingTimeline;
                    _activeTimeline.ResetToTime(TimeInState);
                    break;
                default:
                    _activeTimeline = null;
                    _animations.SetHatches(HatchesStatus);
                    // Deflates only when a charge was cancelled, that is, when Charging fell back
                    // to Ready or WaitingForItems.
                    if (_lastRenderState == ItemPressState.Charging)
                        _animations.DeflatePump();
                    break;
            }

            _lastRenderState = PressState;
        }

        private void OnIndicatorLightChangedRender()
        {
            _leftIndicatorLight.SetStatus(LeftIndicatorLight);
            _middleIndicatorLight.SetStatus(MiddleIndicatorLight);
            _rightIndicatorLight.SetStatus(RightIndicatorLight);
        }

        /// <summary>
        /// The PressState last handled by the render callback. It starts at WaitingForItems.
        /// </summary>
        private ItemPressState _lastRenderState;

        public override void Render()
        {
            // Plays the active timeline's render steps at the same elapsed time the simulation
            // uses.
            if (_activeTimeline != null)
                _activeTimeline.Render(TimeInState);
        }
    }
}
