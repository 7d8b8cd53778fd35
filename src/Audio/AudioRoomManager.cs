/*
 * Keeps one scene-wide registry of audio rooms, portals and wall connections, answers how strongly
 * sound is blocked between a source and the listener, and routes FMOD event instances into shared
 * reverb returns. Rooms, portals and connections found in Awake are registered, and more can be
 * added or removed later; the listener is taken from the main camera's StudioListener once the
 * local player is assigned, unless SetListener pins one. Occlusion queries map positions to their
 * highest-priority containing room, then search the portal graph either for the best product of
 * portal transmissions or for the shortest distance through portal positions. Reverb routing
 * builds one channel group per ReverbDefinition, attaches a send DSP to each event's channel
 * group, and Update releases sends whose events have stopped.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Audio
{
    /// <summary>
    /// The negative execution order runs this component's callbacks ahead of scripts with the
    /// default order, so Instance and the registries are filled before those scripts' Awake or
    /// Update can look them up.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    [DisallowMultipleComponent]
    public class AudioRoomManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first manager to run Awake; a second manager disables itself and leaves this
        /// untouched. OnDestroy clears it only while it still points at that manager.
        /// </summary>
        public static AudioRoomManager Instance { get; private set; }

        /// <summary>
        /// GetRoomAtPosition returns this only when no registered, active room contains the
        /// position and this room is itself active and enabled.
        /// </summary>
        [Header("Rooms")]
        [SerializeField]
        [Tooltip("Room used when a position is not inside any room volume. For example, a collider-free Outside room.")]
        private AudioRoom _fallbackRoom;

        /// <summary>
        /// Every GetOcclusion overload returns this value when the rooms are known but no portal
        /// path joins them, after passing it through AudioPortal.ClampFinite01 with 1f as the
        /// second argument.
        /// </summary>
        [Header("Occlusion")]
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Occlusion used when two known rooms have no portal path between them.")]
        private float _unconnectedRoomOcclusion = 1f;

        /// <summary>
        /// From here to the reverb routing header, the values are only exposed through the
        /// read-only properties below; none of this class's own calculations read them.
        /// </summary>
        [Header("Global Propagation")]
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Maximum gain of portal clarity copies.")]
        private float _portalClarityVolume = 0.3f;
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Scales the Occlusion parameter on portal clarity copies.")]
        private float _portalClarityOcclusionScale = 0.4f;
        [SerializeField]
        [Min(0)]
        [Tooltip("Distance from a portal before clarity starts moving away from the real source.")]
        private float _portalPullStartDistance;
        [SerializeField]
        [Min(0.1f)]
        [Tooltip("Distance at which clarity has fully moved to the portal.")]
        private float _portalPullEndDistance = 10f;
        [SerializeField]
        [Min(0)]
        [Tooltip("Distance where door openness starts having less influence.")]
        private float _doorInfluenceStartDistance = 5f;
        [SerializeField]
        [Min(0.1f)]
        [Tooltip("Distance where a door no longer adds a clear signal.")]
        private float _doorInfluenceEndDistance = 25f;
        [SerializeField]
        [Min(0.05f)]
        [Tooltip("Smoothing time for portal-source movement.")]
        private float _portalPositionBlendTime = 0.25f;
        [SerializeField]
        [Min(0.05f)]
        [Tooltip("Crossfade time used when the listener changes rooms.")]
        private float _roomTransitionTime = 1f;
        [SerializeField]
        [Range(0.1f, 1f)]
        [Tooltip("Shapes source-to-listener transmission for reverb sends. One matches direct gain; lower values let diffuse reverb travel slightly more easily.")]
        private float _reverbTransmissionPower = 0.75f;
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Combined path openness below which portal clarity is silent.")]
        private float _minimumPortalClarityOpenness = 0.1f;
        [SerializeField]
        [Min(0.02f)]
        [Tooltip("How often room and portal paths are recalculated.")]
        private float _occlusionUpdateInterval = 0.1f;
        /// <summary>
        /// Read only when a new shared return is created, so changing it at runtime affects returns
        /// made afterwards, never existing ones. A blank or whitespace value falls back to the
        /// master bus path.
        /// </summary>
        [Header("Central Reverb Routing")]
        [SerializeField]
        [Tooltip("FMOD Studio bus that receives the shared wet reverb returns. The master bus is used by default.")]
        private string _reverbOutputBus = "bus:/";
        /// <summary>
        /// While null, every occlusion query returns 0 and TryGetPortalPropagationPath returns
        /// false.
        /// </summary>
        private Transform _listener;
        /// <summary>
        /// Stays true until SetListener receives a non-null transform; while true, Update re-reads
        /// Camera.main every frame once the local player is assigned.
        /// </summary>
        private bool _autoAssignListener = true;
        private readonly HashSet<AudioRoom> _rooms = new();
        private readonly HashSet<AudioPortal> _portals = new();
        private readonly HashSet<AudioWallConnection> _wallConnections = new();
        /// <summary>
        /// One shared return per definition asset, created on first use and kept until
        /// ReleaseReverbRouting.
        /// </summary>
        private readonly Dictionary<ReverbDefinition, SharedReverbReturn> _sharedReverbReturns = new();
        /// <summary>
        /// Keyed by the event instance handle, so each event instance owns at most one send DSP no
        /// matter how often its reverb definition changes.
        /// </summary>
        private readonly Dictionary<IntPtr, EventReverbSend> _eventReverbSends = new();
        /// <summary>
        /// Scratch list reused every frame: stopped keys are collected first and removed
        /// afterwards, because removing from the dictionary while enumerating it would throw.
        /// </summary>
        private readonly List<IntPtr> _stoppedReverbSends = new();
        /// <summary>
        /// Holds operation:result:context keys so each distinct failure warns once instead of every
        /// frame.
        /// </summary>
        private readonly HashSet<string> _reportedReverbErrors = new();

        /// <summary>
        /// A channel group whose return DSP receives the event sends and whose SFX reverb shapes
        /// that signal; ReturnId is the return DSP's ID parameter, which the send DSPs target.
        /// </summary>
        private sealed class SharedReverbReturn
        {
            public FMOD.ChannelGroup ChannelGroup;
            public FMOD.DSP ReturnDsp;
            public FMOD.DSP ReverbDsp;
            public int ReturnId;
        }

        /// <summary>
        /// Ties one event instance to the send DSP attached to its channel group. ReturnId starts
        /// at -1 to mark a send that has not yet been pointed at any return.
        /// </summary>
        private sealed class EventReverbSend
        {
            public FMOD.Studio.EventInstance EventInstance;
            public FMOD.DSP SendDsp;
            public int ReturnId = -1;
        }

        /// <summary>
        /// Kept so OnDestroy can unsubscribe; while null, Update keeps trying to subscribe each
        /// frame until GameManager exists.
        /// </summary>
        private PlayerRegistry _playerRegistry;
        /// <summary>
        /// Listener auto-assignment in Update only starts after this becomes true.
        /// </summary>
        private bool _localPlayerAssigned;

        /// <summary>
        /// A duplicate manager disables itself before registering anything. Its later OnDestroy
        /// still runs, but it leaves Instance alone and only releases its own empty reverb tables.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.LogError("Multiple AudioRoomManagers exist in the scene.", this);
                enabled = false;
                return;
            }

            Instance = this;

            // Components present at load are collected here; a later Register call for the same
            // component is harmless because the registries are hash sets.
            foreach (var room in FindObjectsByType<AudioRoom>())
            {
                RegisterRoom(room);
            }

            foreach (var portal in FindObjectsByType<AudioPortal>())
            {
                RegisterPortal(portal);
            }

            foreach (var wallConnection in FindObjectsByType<AudioWallConnection>())
            {
                RegisterWallConnection(wallConnection);
            }
        }

        /// <summary>
        /// If GameManager is not available yet, this does nothing and Update retries every frame.
        /// </summary>
        private void Start()
        {
            TrySubscribeToLocalPlayer();
        }

        private void Update()
        {
            // Stopped events are cleaned up first each frame, before the listener is refreshed.
            ReleaseStoppedReverbSends();
            if (_playerRegistry == null)
            {
                TrySubscribeToLocalPlayer();
            }

            // Reassigning every frame picks up a camera switch or a disabled StudioListener; when
            // none is usable, _listener becomes null and occlusion falls back to 0.
            if (_localPlayerAssigned && _autoAssignListener)
            {
                TryAssignListener();
            }
        }

        /// <summary>
        /// Subscribes at most once. If the local player was assigned before the subscription, the
        /// handler is called directly so that assignment is not missed.
        /// </summary>
        private void TrySubscribeToLocalPlayer()
        {
            if (_playerRegistry != null || !GameManager.HasInstance) return;

            _playerRegistry = GameManager.Players;
            _playerRegistry.LocalPlayerAssigned += OnLocalPlayerAssigned;

            if (_playerRegistry.LocalPlayer != null)
            {
                OnLocalPlayerAssigned(_playerRegistry.LocalPlayer);
            }
        }

        private void OnDestroy()
        {
            if (_playerRegistry != null)
            {
                _playerRegistry.LocalPlayerAssigned -= OnLocalPlayerAssigned;
            }

            if (Instance == this)
            {
                Instance = null;
            }

            // Releases every send and shared return this manager created, whether or not FMOD is
            // still running.
            ReleaseReverbRouting();
        }

        private void OnLocalPlayerAssigned(PlayerActor actor)
        {
            _localPlayerAssigned = true;
            if (_autoAssignListener)
            {
                TryAssignListener();
            }
        }

        /// <summary>
        /// Clears the listener and returns false when there is no main camera or its StudioListener
        /// is missing or inactive; otherwise stores the listener's transform.
        /// </summary>
        private bool TryAssignListener()
        {
            var mainCamera = Camera.main;
            if (mainCamera == null)
            {
                _listener = null;
                return false;
            }

            var listener = mainCamera.GetComponent<FMODUnity.StudioListener>();
            if (listener == null || !listener.isActiveAndEnabled)
            {
                _listener = null;
                return false;
            }

            _listener = listener.transform;
            return true;
        }

        /// <summary>
        /// A non-null transform pins the listener and turns off auto-assignment; passing null turns
        /// it back on, and the camera listener is picked up on the next Update once the local
        /// player is assigned.
        /// </summary>
        public void SetListener(Transform listener)
        {
            _listener = listener;
            _autoAssignListener = listener == null;
        }

        public Transform Listener => _listener;
        /// <summary>
        /// Room returned when a position is not inside any active room volume.
        /// </summary>
        public AudioRoom FallbackRoom => _fallbackRoom;
        public float PortalClarityVolume => _portalClarityVolume;
        public float PortalClarityOcclusionScale => _portalClarityOcclusionScale;
        public float PortalPullStartDistance => _portalPullStartDistance;
        public float PortalPullEndDistance => _portalPullEndDistance;
        public float DoorInfluenceStartDistance => _doorInfluenceStartDistance;
        public float DoorInfluenceEndDistance => _doorInfluenceEndDistance;
        public float PortalPositionBlendTime => _portalPositionBlendTime;
        public float RoomTransitionTime => _roomTransitionTime;
        public float ReverbTransmissionPower => _reverbTransmissionPower;
        public float MinimumPortalClarityOpenness => _minimumPortalClarityOpenness;
        public float OcclusionUpdateInterval => _occlusionUpdateInterval;

        /// <summary>
        /// These register and unregister methods ignore null. Adding an item already present or
        /// removing one that is absent changes nothing.
        /// </summary>
        public void RegisterRoom(AudioRoom room)
        {
            if (room != null)
            {
                _rooms.Add(room);
            }
        }

        public void UnregisterRoom(AudioRoom room)
        {
            if (room != null)
            {
                _rooms.Remove(room);
            }
        }

        public void RegisterPortal(AudioPortal portal)
        {
            if (portal != null)
            {
                _portals.Add(portal);
            }
        }

        public void UnregisterPortal(AudioPortal portal)
        {
            if (portal != null)
            {
                _portals.Remove(portal);
            }
        }

        public void RegisterWallConnection(AudioWallConnection connection)
        {
            if (connection != null)
            {
                _wallConnections.Add(connection);
            }
        }

        public void UnregisterWallConnection(AudioWallConnection connection)
        {
            if (connection != null)
            {
                _wallConnections.Remove(connection);
            }
        }

        /// <summary>
        /// Routes one event to a shared wet FMOD return. Passing a null definition silences the
        /// event's existing send; a zero amount sets its send level to zero.
        /// </summary>
        public void SetEventReverb(
            FMOD.Studio.EventInstance eventInstance,
            ReverbDefinition definition,
            float amount)
        {
            // Does nothing while FMOD is not initialized or the event instance is invalid, so
            // callers may call this before audio starts.
            if (!FMODUnity.RuntimeManager.IsInitialized || !eventInstance.isValid()) return;

            var eventKey = eventInstance.handle;
            // Amounts outside 0..1 are clamped, for example 1.4 becomes 1 and -0.2 becomes 0.
            var send = Mathf.Clamp01(amount);

            // A null definition neither creates nor releases anything; the send DSP stays attached
            // until Update sees the event stop.
            if (definition == null)
            {
                if (_eventReverbSends.TryGetValue(eventKey, out var existingSend))
                {
                    existingSend.SendDsp.setParameterFloat((int)FMOD.DSP_SEND.LEVEL, 0f);
                }

                return;
            }

            // The return is resolved before any send DSP is made, so a failure here leaves the
            // event untouched.
            if (!TryGetOrCreateReverbReturn(definition, out var reverbReturn)) return;

            if (!_eventReverbSends.TryGetValue(eventKey, out var eventSend))
            {
                // If FMOD cannot provide the event's channel group yet, the call returns without
                // logging and a later call can try again.
                var eventResult = eventInstance.getChannelGroup(out var eventChannelGroup);
                if (eventResult != FMOD.RESULT.OK) return;

                var sendResult = FMODUnity.RuntimeManager.CoreSystem.createDSPByType(
                    FMOD.DSP_TYPE.SEND,
                    out var sendDsp);
                if (sendResult != FMOD.RESULT.OK)
                {
                    LogReverbError($"create an event send DSP", sendResult, definition);
                    return;
                }

                // The send is added at the HEAD index of the event's own channel group.
                var connectResult = eventChannelGroup.addDSP(FMOD.CHANNELCONTROL_DSP_INDEX.HEAD, sendDsp);
                if (connectResult != FMOD.RESULT.OK)
                {
                    // The unattached DSP is released here because nothing else holds it.
                    sendDsp.release();
                    LogReverbError($"attach an event send DSP", connectResult, definition);
                    return;
                }

                eventSend = new EventReverbSend { EventInstance = eventInstance, SendDsp = sendDsp };
                _eventReverbSends.Add(eventKey, eventSend);
            }

            // Switching definitions retargets the same send DSP instead of adding a second one;
            // the ID is written only when it changes.
            if (eventSend.ReturnId != reverbReturn.ReturnId)
            {
                eventSend.SendDsp.setParameterInt((int)FMOD.DSP_SEND.RETURNID, reverbReturn.ReturnId);
                eventSend.ReturnId = reverbReturn.ReturnId;
            }

            // The level is written on every call, so the latest amount always wins.
            eventSend.SendDsp.setParameterFloat((int)FMOD.DSP_SEND.LEVEL, send);
        }

        private bool TryGetOrCreateReverbReturn(
            ReverbDefinition definition,
            out SharedReverbReturn reverbReturn)
        {
            // Later requests for the same definition reuse the cached return.
            if (_sharedReverbReturns.TryGetValue(definition, out reverbReturn)) return true;

            var coreSystem = FMODUnity.RuntimeManager.CoreSystem;

            var busResult = FMODUnity.RuntimeManager.StudioSystem.getBus(
                string.IsNullOrWhiteSpace(_reverbOutputBus) ? "bus:/" : _reverbOutputBus,
                out var outputBus);
            if (busResult != FMOD.RESULT.OK)
            {
                LogReverbError($"resolve the reverb output bus", busResult, definition);
                return false;
            }

            // Nothing has been created at this point, so a failure needs no cleanup.
            var groupResult = outputBus.getChannelGroup(out var outputGroup);
            if (groupResult != FMOD.RESULT.OK)
            {
                LogReverbError("resolve the reverb output channel group", groupResult, definition);
                return false;
            }

            // The definition's name is put into the group name to identify it in FMOD.
            var returnResult = coreSystem.createChannelGroup($"AudioRoom Reverb - {definition.name}", out var returnGroup);
            if (returnResult != FMOD.RESULT.OK)
            {
                LogReverbError($"create a shared reverb group", returnResult, definition);
                return false;
            }

            // Both DSPs are created before either result is checked; on failure, whichever has a
            // handle is released together with the new group.
            var returnDspResult = coreSystem.createDSPByType(FMOD.DSP_TYPE.RETURN, out var returnDsp);
            var reverbDspResult = coreSystem.createDSPByType(FMOD.DSP_TYPE.SFXREVERB, out var reverbDsp);
            if (returnDspResult != FMOD.RESULT.OK || reverbDspResult != FMOD.RESULT.OK)
            {
                if (returnDsp.hasHandle()) returnDsp.release();
                if (reverbDsp.hasHandle()) reverbDsp.release();
                returnGroup.release();
                LogReverbError(
                    "create shared return effects",
                    returnDspResult != FMOD.RESULT.OK ? returnDspResult : reverbDspResult,
                    definition);
                return false;
            }

            // The return DSP is added at the TAIL index and the reverb at the HEAD index, so
            // returned audio passes through the reverb before the group feeds the output bus's
            // channel group.
            var effectResult = returnGroup.addDSP(FMOD.CHANNELCONTROL_DSP_INDEX.TAIL, returnDsp);
            var reverbResult = returnGroup.addDSP(FMOD.CHANNELCONTROL_DSP_INDEX.HEAD, reverbDsp);
            var connectResult = outputGroup.addGroup(returnGroup);
            // Only the first failing result is logged: if the effect insert succeeded but the
            // reverb insert failed, the reverb's result is reported.
            if (effectResult != FMOD.RESULT.OK || reverbResult != FMOD.RESULT.OK || connectResult != FMOD.RESULT.OK)
            {
                ReleaseReverbReturn(new SharedReverbReturn
                {
                    ChannelGroup = returnGroup,
                    ReturnDsp = returnDsp,
                    ReverbDsp = reverbDsp
                });
                LogReverbError(
                    "connect a shared reverb return",
                    effectResult != FMOD.RESULT.OK ? effectResult : reverbResult != FMOD.RESULT.OK ? reverbResult : connectResult,
                    definition);
                return false;
            }

            // Configure the reverb before any event send can route audio to the return.
            definition.ApplyTo(reverbDsp);

            // The ID is read only after the return sits in the group; SetEventReverb writes it
            // into each send's RETURNID parameter.
            var returnIdResult = returnDsp.getParameterInt(
                (int)FMOD.DSP_RETURN.ID,
                out var returnId);
            if (returnIdResult != FMOD.RESULT.OK)
            {
                ReleaseReverbReturn(new SharedReverbReturn
                {
                    ChannelGroup = returnGroup,
                    ReturnDsp = returnDsp,
                    ReverbDsp = reverbDsp
                });
                LogReverbError($"read a shared reverb return ID", returnIdResult, definition);
                return false;
            }

            reverbReturn = new SharedReverbReturn
            {
                ChannelGroup = returnGroup,
                ReturnDsp = returnDsp,
                ReverbDsp = reverbDsp,
                ReturnId = returnId
            };
            _sharedReverbReturns.Add(definition, reverbReturn);
            return true;
        }

        private void ReleaseStoppedReverbSends()
        {
            // Without a running FMOD system the handles cannot be queried, so the entries are
            // dropped without release calls.
            if (!FMODUnity.RuntimeManager.IsInitialized)
            {
                _eventReverbSends.Clear();
                _stoppedReverbSends.Clear();
                return;
            }

            _stoppedReverbSends.Clear();
            foreach (var pair in _eventReverbSends)
            {
                var stateResult = pair.Value.EventInstance.getPlaybackState(out var state);
                // Any error while reading the state, such as a released instance, is treated the
                // same as a stopped event.
                if (stateResult != FMOD.RESULT.OK || state == FMOD.Studio.PLAYBACK_STATE.STOPPED)
                {
                    _stoppedReverbSends.Add(pair.Key);
                }
            }

            foreach (var eventKey in _stoppedReverbSends)
            {
                // Entries whose DSP could not be released yet stay in the table and are retried
                // next frame.
                if (ReleaseEventReverbSend(_eventReverbSends[eventKey]))
                {
                    _eventReverbSends.Remove(eventKey);
                }
            }
        }

        private void ReleaseReverbRouting()
        {
            // Same as above: with FMOD shut down the tables are emptied without touching handles.
            if (!FMODUnity.RuntimeManager.IsInitialized)
            {
                _eventReverbSends.Clear();
                _sharedReverbReturns.Clear();
                return;
            }

            // Unlike the per-frame cleanup, entries are cleared even when a send reports it could
            // not be released.
            foreach (var eventSend in _eventReverbSends.Values)
            {
                ReleaseEventReverbSend(eventSend);
            }
            _eventReverbSends.Clear();

            foreach (var reverbReturn in _sharedReverbReturns.Values)
            {
                ReleaseReverbReturn(reverbReturn);
            }
            _sharedReverbReturns.Clear();
        }

        /// <summary>
        /// Returns true when nothing is left to release, so the caller may forget the entry, and
        /// false when the DSP should be tried again later.
        /// </summary>
        private static bool ReleaseEventReverbSend(EventReverbSend eventSend)
        {
            if (!eventSend.SendDsp.hasHandle()) return true;

            var inputResult = eventSend.SendDsp.getNumInputs(out var inputs);
            var outputResult = eventSend.SendDsp.getNumOutputs(out var outputs);
            // An invalid handle means FMOD no longer knows this DSP, so the stored handle is just
            // cleared.
            if (inputResult == FMOD.RESULT.ERR_INVALID_HANDLE || outputResult == FMOD.RESULT.ERR_INVALID_HANDLE)
            {
                eventSend.SendDsp.clearHandle();
                return true;
            }

            // A send that still has connections, or whose connection counts could not be read, is
            // left alone for now.
            if (inputResult != FMOD.RESULT.OK
                || outputResult != FMOD.RESULT.OK
                || inputs > 0
                || outputs > 0)
            {
                return false;
            }

            var releaseResult = eventSend.SendDsp.release();
            // An invalid handle at release time counts as already released.
            if (releaseResult == FMOD.RESULT.OK || releaseResult == FMOD.RESULT.ERR_INVALID_HANDLE)
            {
                eventSend.SendDsp.clearHandle();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Also used on partly built returns, so every handle is checked before use. DSPs are
        /// removed from the group before they are released, and the group is released last; release
        /// results are not checked.
        /// </summary>
        private static void ReleaseReverbReturn(SharedReverbReturn reverbReturn)
        {
            if (reverbReturn.ChannelGroup.hasHandle())
            {
                if (reverbReturn.ReverbDsp.hasHandle())
                {
                    reverbReturn.ChannelGroup.removeDSP(reverbReturn.ReverbDsp);
                }

                if (reverbReturn.ReturnDsp.hasHandle())
                {
                    reverbReturn.ChannelGroup.removeDSP(reverbReturn.ReturnDsp);
                }
            }

            if (reverbReturn.ReverbDsp.hasHandle())
            {
                reverbReturn.ReverbDsp.release();
                reverbReturn.ReverbDsp.clearHandle();
            }

            if (reverbReturn.ReturnDsp.hasHandle())
            {
                reverbReturn.ReturnDsp.release();
                reverbReturn.ReturnDsp.clearHandle();
            }

            if (reverbReturn.ChannelGroup.hasHandle())
            {
                reverbReturn.ChannelGroup.release();
                reverbReturn.ChannelGroup.clearHandle();
            }
        }

        /// <summary>
        /// The key includes the context's name, so the same failure for two different definitions
        /// warns twice. The context must not be null.
        /// </summary>
        private void LogReverbError(string operation, FMOD.RESULT result, UnityEngine.Object context)
        {
            var key = $"{operation}:{result}:{context.name}";
            if (!_reportedReverbErrors.Add(key)) return;

            Debug.LogWarning($"FMOD could not {operation}: {result}.", context);
        }

        /// <summary>
        /// Picks, among active wall connections linking the two rooms, the one with strictly the
        /// highest Transmission, for example 0.5 over 0.2. Because the running best starts at 0,
        /// connections with zero or negative transmission are never chosen, and a tie keeps
        /// whichever the set enumerated first.
        /// </summary>
        public bool TryGetWallPropagation(
            AudioRoom roomA,
            AudioRoom roomB,
            out AudioWallPropagation propagation)
        {
            propagation = default;

            if (roomA == null || roomB == null || roomA == roomB) return false;

            AudioWallConnection bestConnection = null;
            var bestTransmission = 0f;
            foreach (var wallConnection in _wallConnections)
            {
                if (wallConnection == null
                    || !wallConnection.isActiveAndEnabled
                    || !wallConnection.Connects(roomA, roomB)
                    || wallConnection.Transmission <= bestTransmission)
                {
                    continue;
                }

                bestConnection = wallConnection;
                bestTransmission = wallConnection.Transmission;
            }

            if (bestConnection == null) return false;

            propagation = new AudioWallPropagation(bestConnection.Transmission, bestConnection.Occlusion);
            return true;
        }

        /// <summary>
        /// Chooses the containing room with strictly the highest Priority; on equal priority the
        /// first one the set enumerates wins. A room with priority int.MinValue can never be picked
        /// by this loop, because the comparison is less than or equal.
        /// </summary>
        public AudioRoom GetRoomAtPosition(Vector3 worldPosition)
        {
            AudioRoom bestRoom = null;
            var bestPriority = int.MinValue;

            foreach (var room in _rooms)
            {
                if (room == null || !room.isActiveAndEnabled || !room.Contains(worldPosition)) continue;
                if (room.Priority <= bestPriority) continue;
                bestPriority = room.Priority;
                bestRoom = room;
            }

            if (bestRoom != null) return bestRoom;

            if (_fallbackRoom != null && _fallbackRoom.isActiveAndEnabled)
            {
                return _fallbackRoom;
            }

            return null;
        }

        /// <summary>
        /// Returns a gameplay-rule occlusion amount for how much the given world position is
        /// blocked from the currently active listener.
        /// If no listener is registered, returns 0 (no occlusion).
        /// </summary>
        public float GetOcclusion(Vector3 sourcePosition)
        {
            if (_listener == null) return 0f;

            // This overload uses the distance-based search, so the result comes from the shortest
            // portal path, not necessarily the one with the most transmission.
            var sourceRoom = GetRoomAtPosition(sourcePosition);
            var listenerRoom = GetRoomAtPosition(_listener.position);
            if (sourceRoom == null || listenerRoom == null || sourceRoom == listenerRoom)
            {
                return 0f;
            }

            if (!TryFindBestPortalPath(
                    sourceRoom,
                    listenerRoom,
                    sourcePosition,
                    _listener.position,
                    out var path))
            {
                return AudioPortal.ClampFinite01(_unconnectedRoomOcclusion, 1f);
            }

            // For example, a path transmission of 0.6 gives occlusion 0.4.
            return 1f - path.Transmission;
        }

        /// <summary>
        /// Returns room-door-room occlusion between a known source room and the listener's room.
        /// </summary>
        public float GetOcclusion(AudioRoom sourceRoom)
        {
            // Delegates to the room-pair overload, which uses the transmission-maximising search
            // and ignores distances.
            if (_listener == null) return 0f;

            var listenerRoom = GetRoomAtPosition(_listener.position);
            return GetOcclusion(sourceRoom, listenerRoom);
        }

        /// <summary>
        /// Returns the best portal path from a source in the given room to the listener's room.
        /// Use the entry portal as the source for direct-side-open propagation.
        /// </summary>
        public bool TryGetPortalPropagationPath(
            Vector3 sourcePosition,
            AudioRoom sourceRoom,
            out AudioPortalPropagationPath path)
        {
            // Returns false when there is no listener, the listener is outside every room, or the
            // source is already in the listener's room; path then stays default.
            path = default;

            if (_listener == null || sourceRoom == null) return false;

            var listenerRoom = GetRoomAtPosition(_listener.position);
            if (listenerRoom == null || listenerRoom == sourceRoom) return false;

            return TryFindBestPortalPath(
                sourceRoom,
                listenerRoom,
                sourcePosition,
                _listener.position,
                out path);
        }

        /// <summary>
        /// Returns portal-based occlusion for an emitter attached conceptually to a portal.
        /// The result uses the better of the two portal sides so exact doorway geometry does
        /// not need to resolve left versus right emitter preference.
        /// </summary>
        public float GetOcclusion(AudioPortal sourcePortal)
        {
            if (_listener == null || sourcePortal == null)
            {
                return 0f;
            }

            var listenerRoom = GetRoomAtPosition(_listener.position);

            var roomA = sourcePortal.RoomA;
            var roomB = sourcePortal.RoomB;
            // A listener in either room next to the portal hears it unoccluded.
            if (listenerRoom == null
                || (roomA == null && roomB == null)
                || listenerRoom == roomA
                || listenerRoom == roomB)
            {
                return 0f;
            }

            // Both sides are searched from the portal's own position; a null side room makes that
            // search return false instead of throwing.
            var hasSideA = TryFindBestPortalPath(
                roomA,
                listenerRoom,
                sourcePortal.transform.position,
                _listener.position,
                out var pathA);
            var hasSideB = TryFindBestPortalPath(
                roomB,
                listenerRoom,
                sourcePortal.transform.position,
                _listener.position,
                out var pathB);
            if (!hasSideA && !hasSideB)
            {
                return AudioPortal.ClampFinite01(_unconnectedRoomOcclusion, 1f);
            }

            // Side A is used when B has no path, or when A is shorter, or equally long with higher
            // transmission; otherwise side B.
            var path = !hasSideB
                || (hasSideA && IsBetterPortalPath(
                    pathA.AcousticDistance,
                    pathA.Transmission,
                    pathB.AcousticDistance,
                    pathB.Transmission))
                ? pathA
                : pathB;

            return 1f - path.Transmission;
        }

        public float GetOcclusion(AudioRoom sourceRoom, AudioRoom listenerRoom)
        {
            if (sourceRoom == null || listenerRoom == null)
            {
                return 0f;
            }

            if (sourceRoom == listenerRoom)
            {
                return 0f;
            }

            // For example, portals of 0.8 and 0.5 in a row give 0.4 transmission and 0.6
            // occlusion.
            var transmission = FindBestTransmission(sourceRoom, listenerRoom);
            // Zero or non-finite transmission means the rooms are not connected through active
            // portals.
            if (!AudioPortal.IsFinite(transmission) || transmission <= 0f)
            {
                return AudioPortal.ClampFinite01(_unconnectedRoomOcclusion, 1f);
            }

            return 1f - Mathf.Clamp01(transmission);
        }

        /// <summary>
        /// Works like Dijkstra's algorithm with multiplication instead of addition: each round
        /// settles the unvisited room with the highest transmission found so far. With portals A to
        /// B at 0.5, B to C at 0.8 and A to C at 0.3, C first gets 0.3, then 0.4 via B, and 0.4 is
        /// returned. Each round scans every candidate and portal.
        /// </summary>
        private float FindBestTransmission(AudioRoom startRoom, AudioRoom targetRoom)
        {
            var bestTransmissionByRoom = new Dictionary<AudioRoom, float>();
            var visitedRooms = new HashSet<AudioRoom>();
            bestTransmissionByRoom[startRoom] = 1f;

            while (true)
            {
                AudioRoom currentRoom = null;
                var currentTransmission = -1f;

                foreach (var pair in bestTransmissionByRoom)
                {
                    if (visitedRooms.Contains(pair.Key) || pair.Value <= currentTransmission)
                    {
                        continue;
                    }

                    currentRoom = pair.Key;
                    currentTransmission = pair.Value;
                }

                // No unvisited room is left, so the target cannot be reached.
                if (currentRoom == null)
                {
                    return 0f;
                }

                if (currentRoom == targetRoom)
                {
                    return Mathf.Clamp01(currentTransmission);
                }

                visitedRooms.Add(currentRoom);

                foreach (var portal in _portals)
                {
                    if (portal == null || !portal.isActiveAndEnabled || !portal.Connects(currentRoom))
                    {
                        continue;
                    }

                    var otherRoom = portal.GetOtherRoom(currentRoom);
                    // Neighbouring rooms must be active, while the start room itself is not
                    // checked here.
                    if (otherRoom == null || otherRoom == currentRoom || !otherRoom.isActiveAndEnabled || visitedRooms.Contains(otherRoom))
                    {
                        continue;
                    }

                    var pathTransmission = currentTransmission * portal.Transmission;
                    // Zero or non-finite products are dropped so they never become candidates.
                    if (!AudioPortal.IsFinite(pathTransmission) || pathTransmission <= 0f)
                    {
                        continue;
                    }

                    if (!bestTransmissionByRoom.TryGetValue(otherRoom, out var previousTransmission)
                        || pathTransmission > previousTransmission)
                    {
                        bestTransmissionByRoom[otherRoom] = pathTransmission;
                    }
                }
            }
        }

        /// <summary>
        /// Shortest-distance search where a state is a room plus the portal it was entered through,
        /// because the next leg's length depends on where the path stands in that room. Distances
        /// add straight lines from the source to each portal and finally to the listener;
        /// transmission and openness multiply per portal. For example, 3 m to a 0.5 portal, 4 m to
        /// a 0.8 portal, then 2 m to the listener gives 9 m and 0.4 transmission.
        /// </summary>
        private bool TryFindBestPortalPath(
            AudioRoom startRoom,
            AudioRoom targetRoom,
            Vector3 sourcePosition,
            Vector3 listenerPosition,
            out AudioPortalPropagationPath path)
        {
            path = default;

            if (startRoom == null
                || targetRoom == null
                || !startRoom.isActiveAndEnabled
                || !targetRoom.isActiveAndEnabled
                || startRoom == targetRoom
                || !IsFinitePosition(sourcePosition)
                || !IsFinitePosition(listenerPosition))
            {
                return false;
            }

            var states = new Dictionary<(AudioRoom Room, AudioPortal EntryPortal), PortalPathState>();
            // The start state has no entry portal, so its legs are measured from the source
            // position.
            states[(startRoom, null)] = new PortalPathState
            {
                Room = startRoom,
                Distance = 0f,
                Transmission = 1f,
                Openness = 1f
            };

            var found = false;
            var bestDistance = float.PositiveInfinity;
            var bestTransmission = 0f;

            while (true)
            {
                PortalPathState current = null;
                foreach (var state in states.Values)
                {
                    if (state.Visited || (current != null && !IsBetterPortalPath(
                            state.Distance,
                            state.Transmission,
                            current.Distance,
                            current.Transmission)))
                    {
                        continue;
                    }

                    current = state;
                }

                // Stops once no unsettled state remains or the nearest one already exceeds the
                // best complete path, since later states can only be longer.
                if (current == null || current.Distance > bestDistance)
                {
                    return found;
                }

                current.Visited = true;

                var fromPosition = current.EntryPortal != null
                    ? current.EntryPortal.transform.position
                    : sourcePosition;

                // The target room is not expanded further; its candidate path is finished by the
                // leg to the listener.
                if (current.Room == targetRoom)
                {
                    var distance = current.Distance
                        + Vector3.Distance(fromPosition, listenerPosition);
                    if (AudioPortal.IsFinite(distance)
                        && IsBetterPortalPath(distance, current.Transmission, bestDistance, bestTransmission))
                    {
                        bestDistance = distance;
                        bestTransmission = current.Transmission;
                        found = true;
                        path = new AudioPortalPropagationPath(
                            current.EntryPortal,
                            current.Transmission,
                            current.Openness,
                            distance);
                    }

                    continue;
                }

                foreach (var portal in _portals)
                {
                    if (portal == null
                        || !portal.isActiveAndEnabled
                        || !portal.Connects(current.Room)
                        || !IsFinitePosition(portal.transform.position))
                    {
                        continue;
                    }

                    var otherRoom = portal.GetOtherRoom(current.Room);
                    if (otherRoom == null || otherRoom == current.Room || !otherRoom.isActiveAndEnabled)
                    {
                        continue;
                    }

                    var transmission = current.Transmission * portal.Transmission;
                    var openness = current.Openness * portal.Openness;
                    var distance = current.Distance
                        + Vector3.Distance(fromPosition, portal.transform.position);

                    // Legs that make the path longer than the best complete path are pruned early.
                    if (!AudioPortal.IsFinite(transmission)
                        || !AudioPortal.IsFinite(openness)
                        || !AudioPortal.IsFinite(distance)
                        || transmission <= 0f
                        || distance > bestDistance)
                    {
                        continue;
                    }

                    var key = (otherRoom, portal);
                    if (!states.TryGetValue(key, out var next))
                    {
                        // A new state starts at infinite distance so the first candidate always
                        // replaces it.
                        next = new PortalPathState
                        {
                            Room = otherRoom,
                            EntryPortal = portal,
                            Distance = float.PositiveInfinity
                        };
                        states.Add(key, next);
                    }

                    // Settled states are never updated, and a candidate replaces the stored one
                    // only by being shorter, or equally long with more transmission.
                    if (next.Visited || !IsBetterPortalPath(distance, transmission, next.Distance, next.Transmission))
                    {
                        continue;
                    }

                    next.Distance = distance;
                    next.Transmission = Mathf.Clamp01(transmission);
                    next.Openness = Mathf.Clamp01(openness);
                }
            }
        }

        /// <summary>
        /// Distance decides first; transmission only breaks exact distance ties.
        /// </summary>
        private static bool IsBetterPortalPath(
            float distance,
            float transmission,
            float previousDistance,
            float previousTransmission)
        {
            return distance < previousDistance
                || (distance == previousDistance && transmission > previousTransmission);
        }

        /// <summary>
        /// Rejects NaN or infinite coordinates, which would otherwise poison the distance sums.
        /// </summary>
        private static bool IsFinitePosition(Vector3 position)
        {
            return AudioPortal.IsFinite(position.x)
                && AudioPortal.IsFinite(position.y)
                && AudioPortal.IsFinite(position.z);
        }

        /// <summary>
        /// One search node for TryFindBestPortalPath; Visited marks a node whose distance is final.
        /// </summary>
        private sealed class PortalPathState
        {
            public AudioRoom Room;
            public AudioPortal EntryPortal;
            public float Distance;
            public float Transmission;
            public float Openness;
            public bool Visited;
        }
    }
}
