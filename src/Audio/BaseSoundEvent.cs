/*
 * An FMOD Studio event emitter that shapes its event by how sound travels between acoustic rooms.
 * At each occlusion interval it asks AudioRoomManager for the source and listener rooms and
 * computes a target volume and "Occlusion" parameter value from wall and portal paths. Every frame
 * it eases the applied values toward those targets over the manager's room transition time. It
 * handles reverb from the source's AcousticProfile the same way, scaled by the propagated
 * transmission. It can also run a second, initially silent instance of the same event that slides
 * from the source toward the last portal before the listener. Playing, adopting, stopping and
 * destroying keep both instances in step.
 */
using DistantLands.Cozy;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace Bralezo.Scripts.Audio
{
    /// <summary>
    /// The base emitter owns the primary instance (EventInstance). This class owns only the portal
    /// clarity instance and must release it itself.
    /// </summary>
    [DisallowMultipleComponent]
    public class BaseSoundEvent : StudioEventEmitter
    {
        /// <summary>
        /// When false, the volume and Occlusion parameter are left as the base emitter sets them,
        /// because both the refresh and the per-frame transition return early.
        /// </summary>
        [SerializeField]
        [Tooltip("Automatically apply AudioRoom / AudioPortal occlusion.")]
        private bool _useRoomOcclusion = true;

        /// <summary>
        /// Gates reverb refreshes and transitions. It also decides whether a new clarity instance
        /// gets its reverb send zeroed at start.
        /// </summary>
        [SerializeField]
        [Tooltip("Apply the source AudioRoom's AcousticProfile to this event.")]
        private bool _useRoomReverb = true;

        /// <summary>
        /// Portal mode skips room lookup and never creates a clarity instance. FixedRoom uses
        /// _fixedSourceRoom. Any other mode looks up the room containing SourcePosition.
        /// </summary>
        [SerializeField]
        [Tooltip("How this sound chooses its starting acoustic room or rooms.")]
        private AudioSourceRoomMode _sourceRoomMode;

        [SerializeField]
        [Tooltip("Room used when Source Room Mode is Fixed Room.")]
        private AudioRoom _fixedSourceRoom;

        /// <summary>
        /// Reset fills this from an AudioPortal on the same GameObject, if there is one.
        /// </summary>
        [SerializeField]
        [Tooltip("Boundary used when Source Room Mode is Portal. Both connected rooms receive the sound at full strength.")]
        private AudioPortal _sourcePortal;

        /// <summary>
        /// Has no effect in Portal mode, where StartPortalClarityAlongsideSource stops any clarity
        /// instance instead of starting one.
        /// </summary>
        [SerializeField]
        [Tooltip("Starts a silent second instance together with the source. After the listener leaves the source room, it gradually moves toward the last portal and supplies the clearer portal path.")]
        private bool _usePortalClarity;

        /// <summary>
        /// Must match the event's parameter name exactly. It is resolved to an ID once per adopted
        /// or created instance.
        /// </summary>
        private const string OcclusionParameterName = "Occlusion";

        /// <summary>
        /// Set even when the lookup fails, so the missing-parameter warning is logged once rather
        /// than every refresh.
        /// </summary>
        private bool _occlusionParameterResolved;
        private bool _hasOcclusionParameter;
        private PARAMETER_ID _occlusionParameterId;
        /// <summary>
        /// Compared against Time.unscaledTime, so room queries keep their pace while the game is
        /// paused or time-scaled.
        /// </summary>
        private float _nextOcclusionUpdateTime;

        /// <summary>
        /// Current/target pairs: targets are recomputed only at the occlusion interval, while
        /// currents are eased every frame toward them.
        /// </summary>
        private bool _originalPropagationInitialized;
        private float _currentOriginalVolume = 1f;
        private float _currentOriginalOcclusion;
        private float _targetOriginalVolume = 1f;
        private float _targetOriginalOcclusion;

        private bool _roomReverbInitialized;
        private float _currentReverbAmount;
        private float _targetReverbAmount;
        /// <summary>
        /// Switched at once on each refresh, while only the reverb amount is eased.
        /// </summary>
        private ReverbDefinition _currentReverbDefinition;

        private EventInstance _portalClarityInstance;
        /// <summary>
        /// Handle of the primary instance the clarity copy was started for. A second start for the
        /// same primary is skipped.
        /// </summary>
        private System.IntPtr _portalPrimaryHandle;
        /// <summary>
        /// Kept after _hasPortalPath turns false so the copy can fade out at the old portal.
        /// Cleared once the blend and the transition both reach zero.
        /// </summary>
        private AudioPortalPropagationPath _portalPath;
        private bool _hasPortalPath;
        private float _portalPositionBlend;
        private float _clarityTransition;
        private float _currentPortalClarityVolume;
        /// <summary>
        /// Attenuation range captured when the clarity copy starts, later scaled down by
        /// ApplyPortalAttenuation.
        /// </summary>
        private float _sourceMinDistance;
        private float _sourceMaxDistance;

        /// <summary>
        /// Set by Play(Vector3) and the positional AdoptEventInstance, and cleared by
        /// UseEmitterPosition.
        /// </summary>
        private bool _usePlaybackPosition;
        private Vector3 _playbackPosition;

        private Vector3 SourcePosition => _usePlaybackPosition ? _playbackPosition : transform.position;

        /// <summary>
        /// Context-menu diagnostic. It recomputes rooms and paths on the spot, but prints the
        /// stored targets, which can lag by up to one occlusion interval.
        /// </summary>
        [ContextMenu("Log Audio Room Propagation")]
        private void LogAudioRoomPropagation()
        {
            AudioRoomManager manager = AudioRoomManager.Instance;

            if (manager == null || manager.Listener == null)
            {
                Debug.Log(name + ": No audio room manager or listener assigned.", this);
                return;
            }

            if (_sourceRoomMode == AudioSourceRoomMode.Portal)
            {
                string portalMessage = name + ": Boundary source portal='" +
                    (_sourcePortal != null ? _sourcePortal.name : "none") + "', " +
                    "listener='" + manager.Listener.name + "' at " + manager.Listener.position + "; " +
                    "computed occlusion=" + manager.GetOcclusion(_sourcePortal) + "; " +
                    "target volume=" + _targetOriginalVolume + ", occlusion=" + _targetOriginalOcclusion + ".";
                Debug.Log(portalMessage, this);
                return;
            }

            // Same source-room choice as GetCurrentOriginalPropagation, repeated so the log shows
            // what that method would see.
            AudioRoom source = _sourceRoomMode == AudioSourceRoomMode.FixedRoom ? _fixedSourceRoom : manager.GetRoomAtPosition(SourcePosition);
            AudioRoom listener = manager.GetRoomAtPosition(manager.Listener.position);
            bool hasPath = manager.TryGetPortalPropagationPath(SourcePosition, source, out AudioPortalPropagationPath path);
            bool hasWall = manager.TryGetWallPropagation(source, listener, out AudioWallPropagation wall);
            string sourceName = source != null ? source.name + " (" + source.GetInstanceID() + ")" : "none";
            string listenerName = listener != null ? listener.name + " (" + listener.GetInstanceID() + ")" : "none";
            string pathMessage = hasPath ? "last portal '" + path.ListenerPortal.name + "', distance " + path.AcousticDistance + ", transmission " + path.Transmission : "no portal path";

            Debug.Log(
                name + ": Audio propagation mode=" + _sourceRoomMode + ", " +
                "source=" + SourcePosition + " in " + sourceName + ", " +
                "listener='" + manager.Listener.name + "' at " + manager.Listener.position + " in " + listenerName + "; " +
                pathMessage + "; wall transmission=" + (hasWall ? wall.Transmission : 0f) + "; " +
                "target volume=" + _targetOriginalVolume + ", occlusion=" + _targetOriginalOcclusion + "; " +
                "source portal='" + (_sourcePortal != null ? _sourcePortal.name : "none") + "'.",
                this);
        }

        /// <summary>
        /// The immediate refreshes snap to the room values, so a sound present at start does not
        /// fade in from full volume. Each refresh returns early when no instance is valid yet.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            RefreshOriginalPropagation(immediate: true);
            RefreshRoomReverb(immediate: true);
        }

        /// <summary>
        /// UseEmitterPosition runs before the base handler, so an instance started by a trigger
        /// follows this GameObject rather than a point left by an earlier Play(Vector3).
        /// </summary>
        protected override void HandleGameEvent(EmitterGameEvent gameEvent)
        {
            if (EventPlayTrigger == gameEvent)
            {
                UseEmitterPosition();
            }

            base.HandleGameEvent(gameEvent);

            // These run after the base handler has started the instance, so they act on the new
            // one.
            if (EventPlayTrigger == gameEvent)
            {
                RefreshOriginalPropagation(immediate: true);
                RefreshRoomReverb(immediate: true);
                StartPortalClarityAlongsideSource();
            }

            if (EventStopTrigger == gameEvent)
            {
                // Uses the same fadeout choice as the primary stop.
                StopPortalClarity(AllowFadeout);
            }
        }

        /// <summary>
        /// The transitions run every frame for smooth fades. The room and path queries run only
        /// once per occlusion interval.
        /// </summary>
        private void Update()
        {
            EventInstance currentInstance = EventInstance;
            UpdateOriginalPropagationTransition();
            UpdateRoomReverbTransition();
            UpdatePortalClarityTransform();

            if (!currentInstance.isValid() || Time.unscaledTime < _nextOcclusionUpdateTime)
            {
                return;
            }

            currentInstance.getPlaybackState(out PLAYBACK_STATE state);

            // The timer is not advanced here, so this check repeats every frame while the primary
            // stays stopped.
            if (state == PLAYBACK_STATE.STOPPED)
            {
                StopPortalClarity(allowFadeout: false);
                return;
            }

            AudioRoomManager manager = AudioRoomManager.Instance;
            // Falls back to 0.1 s between refreshes when no manager exists.
            float updateInterval = manager != null ? manager.OcclusionUpdateInterval : 0.1f;
            _nextOcclusionUpdateTime = Time.unscaledTime + updateInterval;

            RefreshOriginalPropagation(immediate: false);
            RefreshRoomReverb(immediate: false);
            RefreshPortalPath();
        }

        /// <summary>
        /// Virtual so subclasses such as FootstepAudio can throttle or prepare parameters before
        /// playing.
        /// </summary>
        public virtual void Play()
        {
            UseEmitterPosition();
            base.Play();
            RefreshOriginalPropagation(immediate: true);
            RefreshRoomReverb(immediate: true);
            StartPortalClarityAlongsideSource();
        }

        /// <summary>
        /// The network component's Play reaches every peer, including this one, so the sound is not
        /// played twice locally.
        /// </summary>
        public void RPCPlay()
        {
            if (TryGetComponent<BaseSoundEventRPCPlayer>(out BaseSoundEventRPCPlayer player))
            {
                player.Play();
                return;
            }

            Debug.LogWarning(name + ": RPCPlay called without a BaseSoundEventRPCPlayer component. Playing locally instead.", this);
            Play();
        }

        /// <summary>
        /// Placing the instance at a fixed point: after base.Play it is detached from the
        /// GameObject, so the emitter's transform no longer moves it, and then set at the given
        /// position.
        /// </summary>
        public virtual void Play(Vector3 position)
        {
            _playbackPosition = position;
            _usePlaybackPosition = true;
            base.Play();

            EventInstance currentInstance = EventInstance;

            if (currentInstance.isValid())
            {
                RuntimeManager.DetachInstanceFromGameObject(currentInstance);
                currentInstance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            }

            RefreshOriginalPropagation(immediate: true);
            RefreshRoomReverb(immediate: true);
            StartPortalClarityAlongsideSource();
        }

        /// <summary>
        /// Acts only after positional playback. It reattaches the current instance with the
        /// emitter's velocity setting so it follows the GameObject again.
        /// </summary>
        private void UseEmitterPosition()
        {
            if (!_usePlaybackPosition)
            {
                return;
            }

            _usePlaybackPosition = false;

            if (EventInstance.isValid())
            {
                RuntimeManager.AttachInstanceToGameObject(EventInstance, gameObject, NonRigidbodyVelocity);
            }
        }

        /// <summary>
        /// Stops the primary through the base emitter, then the clarity copy with the same fadeout
        /// choice.
        /// </summary>
        public void Stop()
        {
            base.Stop();
            StopPortalClarity(AllowFadeout);
        }

        /// <summary>
        /// Takes over an instance created elsewhere, which then follows this emitter's position.
        /// </summary>
        public void AdoptEventInstance(EventInstance eventInstance)
        {
            _usePlaybackPosition = false;
            AdoptEventInstanceInternal(eventInstance);
        }

        public void AdoptEventInstance(EventInstance eventInstance, Vector3 position)
        {
            _playbackPosition = position;
            _usePlaybackPosition = true;
            AdoptEventInstanceInternal(eventInstance);
        }

        /// <summary>
        /// The old clarity copy is dropped and not restarted here. The reset flags make the next
        /// refreshes snap to fresh values and re-resolve the Occlusion parameter for the new
        /// instance.
        /// </summary>
        private void AdoptEventInstanceInternal(EventInstance eventInstance)
        {
            StopPortalClarity(allowFadeout: false);
            instance = eventInstance;
            // Left default when no reference is set, so ResolveOcclusionParameter falls back to
            // the adopted instance's own description.
            eventDescription = EventReference.IsNull ? default : RuntimeManager.GetEventDescription(EventReference);

            _originalPropagationInitialized = false;
            _roomReverbInitialized = false;
            _occlusionParameterResolved = false;
            _hasOcclusionParameter = false;

            RefreshOriginalPropagation(immediate: true);
            RefreshRoomReverb(immediate: true);
        }

        /// <summary>
        /// Mirrored onto the clarity copy so both instances keep the same parameter values.
        /// </summary>
        public void SetParameter(string parameterName, float value, bool ignoreSeekSpeed = false)
        {
            base.SetParameter(parameterName, value, ignoreSeekSpeed);

            if (_portalClarityInstance.isValid())
            {
                _portalClarityInstance.setParameterByName(parameterName, value, ignoreSeekSpeed);
            }
        }

        public void SetParameter(PARAMETER_ID parameterId, float value, bool ignoreSeekSpeed = false)
        {
            base.SetParameter(parameterId, value, ignoreSeekSpeed);

            if (_portalClarityInstance.isValid())
            {
                _portalClarityInstance.setParameterByID(parameterId, value, ignoreSeekSpeed);
            }
        }

        /// <summary>
        /// The clarity copy is released before the base teardown, without fadeout.
        /// </summary>
        protected override void OnDestroy()
        {
            StopPortalClarity(allowFadeout: false);
            base.OnDestroy();
        }

        /// <summary>
        /// Computes the targets, sanitises them, snaps the current values on the first or an
        /// immediate refresh, and then applies the current values.
        /// </summary>
        private void RefreshOriginalPropagation(bool immediate)
        {
            EventInstance currentInstance = EventInstance;

            if (!_useRoomOcclusion || !currentInstance.isValid())
            {
                return;
            }

            ResolveOcclusionParameter();

            GetCurrentOriginalPropagation(out _targetOriginalVolume, out _targetOriginalOcclusion);
            // Volume is only made finite and non-negative and may exceed 1. Occlusion goes through
            // AudioPortal.ClampFinite01.
            _targetOriginalVolume = SanitizeVolume(_targetOriginalVolume);
            _targetOriginalOcclusion = AudioPortal.ClampFinite01(_targetOriginalOcclusion, 1f);

            if (immediate || !_originalPropagationInitialized)
            {
                _currentOriginalVolume = _targetOriginalVolume;
                _currentOriginalOcclusion = _targetOriginalOcclusion;
                _originalPropagationInitialized = true;
            }

            ApplyOriginalPropagationValues(currentInstance);
        }

        private void UpdateOriginalPropagationTransition()
        {
            EventInstance currentInstance = EventInstance;

            if (!_useRoomOcclusion || !_originalPropagationInitialized || !currentInstance.isValid())
            {
                return;
            }

            // The 0.05 s floor keeps the divisor above zero. With a 1 s transition at 60 fps, each
            // frame moves a value by about 1/60, so a full 0 to 1 change takes one second.
            float duration = Mathf.Max(0.05f, AudioRoomManager.Instance != null ? AudioRoomManager.Instance.RoomTransitionTime : 1f);
            float step = Time.unscaledDeltaTime / duration;
            _currentOriginalVolume = Mathf.MoveTowards(_currentOriginalVolume, _targetOriginalVolume, step);
            _currentOriginalOcclusion = Mathf.MoveTowards(_currentOriginalOcclusion, _targetOriginalOcclusion, step);

            ApplyOriginalPropagationValues(currentInstance);
        }

        private void ApplyOriginalPropagationValues(EventInstance currentInstance)
        {
            // Re-sanitised here because this method is also reached from the transition path.
            _currentOriginalVolume = SanitizeVolume(_currentOriginalVolume);
            _currentOriginalOcclusion = AudioPortal.ClampFinite01(_currentOriginalOcclusion, 1f);

            currentInstance.setVolume(_currentOriginalVolume);

            if (_hasOcclusionParameter)
            {
                currentInstance.setParameterByID(_occlusionParameterId, _currentOriginalOcclusion);
            }
        }

        /// <summary>
        /// Maps NaN and infinities to 0 and clamps negatives to 0, with no upper bound. For
        /// example, -0.2 becomes 0 and 1.5 stays 1.5.
        /// </summary>
        private static float SanitizeVolume(float volume)
        {
            return float.IsNaN(volume) || float.IsInfinity(volume) ? 0f : Mathf.Max(0f, volume);
        }

        /// <summary>
        /// Full volume with no occlusion is the result when there is no manager, no listener, an
        /// unknown room on either side, or a shared room.
        /// </summary>
        private void GetCurrentOriginalPropagation(out float volume, out float occlusion)
        {
            volume = 1f;
            occlusion = 0f;

            AudioRoomManager manager = AudioRoomManager.Instance;

            if (manager == null)
            {
                return;
            }

            // A boundary source is heard in both rooms, so only the portal's occlusion matters.
            // For example, occlusion 0.3 gives volume 0.7.
            if (_sourceRoomMode == AudioSourceRoomMode.Portal)
            {
                occlusion = manager.GetOcclusion(_sourcePortal);
                volume = 1f - occlusion;
                return;
            }

            if (manager.Listener == null)
            {
                return;
            }

            AudioRoom source = _sourceRoomMode == AudioSourceRoomMode.FixedRoom ? _fixedSourceRoom : manager.GetRoomAtPosition(SourcePosition);
            AudioRoom listener = manager.GetRoomAtPosition(manager.Listener.position);

            if (source == null || listener == null)
            {
                return;
            }

            if (source == listener)
            {
                return;
            }

            // Between different rooms the sound starts silent and fully occluded. A wall result
            // replaces that, and a portal path replaces it only if louder. For example, a wall at
            // 0.2 and a path at 0.5 give volume 0.5 and occlusion 0.5.
            volume = 0f;
            occlusion = 1f;
            if (manager.TryGetWallPropagation(source, listener, out AudioWallPropagation wall))
            {
                volume = wall.Transmission;
                occlusion = wall.Occlusion;
            }

            if (manager.TryGetPortalPropagationPath(SourcePosition, source, out AudioPortalPropagationPath path) && path.Transmission > volume)
            {
                volume = path.Transmission;
                occlusion = 1f - path.Transmission;
            }

            // Keeps silence paired with full occlusion, even if a wall reported less.
            if (volume <= 0f)
            {
                occlusion = 1f;
            }

        }
        /// <summary>
        /// With no profile before the first initialisation, reverb is left untouched. Once
        /// initialised, losing the profile eases the amount to 0 but clears the definition at once.
        /// </summary>
        private void RefreshRoomReverb(bool immediate)
        {
            EventInstance currentInstance = EventInstance;

            if (!_useRoomReverb || !currentInstance.isValid())
            {
                return;
            }

            AcousticProfile profile = GetCurrentAcousticProfile();

            if (profile == null && !_roomReverbInitialized)
            {
                return;
            }

            _targetReverbAmount = profile != null ? profile.ReverbAmount : 0f;

            if (immediate || !_roomReverbInitialized)
            {
                _currentReverbAmount = _targetReverbAmount;
                _roomReverbInitialized = true;
            }

            _currentReverbDefinition = profile != null ? profile.ReverbDefinition : null;
            // The primary is scaled by its own propagated level. The clarity copy is scaled by its
            // current volume, and ApplyRoomReverbValues skips it if invalid.
            ApplyRoomReverbValues(currentInstance, GetOriginalReverbTransmission());
            ApplyRoomReverbValues(_portalClarityInstance, _currentPortalClarityVolume);
        }

        private void UpdateRoomReverbTransition()
        {
            EventInstance currentInstance = EventInstance;

            if (!_useRoomReverb || !_roomReverbInitialized || !currentInstance.isValid())
            {
                return;
            }

            // Eased with the same 0.05 s floor and room transition time as the volume.
            float duration = AudioRoomManager.Instance != null ? AudioRoomManager.Instance.RoomTransitionTime : 1f;
            _currentReverbAmount = Mathf.MoveTowards(_currentReverbAmount, _targetReverbAmount, Time.unscaledDeltaTime / Mathf.Max(0.05f, duration));
            ApplyRoomReverbValues(currentInstance, GetOriginalReverbTransmission());
            ApplyRoomReverbValues(_portalClarityInstance, _currentPortalClarityVolume);
        }

        /// <summary>
        /// Portal mode reads the portal's profile. Other modes read the fixed room's or the room at
        /// SourcePosition, and return null when no room is found.
        /// </summary>
        private AcousticProfile GetCurrentAcousticProfile()
        {
            if (_sourceRoomMode == AudioSourceRoomMode.Portal)
            {
                return _sourcePortal != null ? _sourcePortal.AcousticProfile : null;
            }

            AudioRoom room = null;

            if (_sourceRoomMode == AudioSourceRoomMode.FixedRoom)
            {
                room = _fixedSourceRoom;
            }
            else if (AudioRoomManager.Instance != null)
            {
                room = AudioRoomManager.Instance.GetRoomAtPosition(SourcePosition);
            }

            return room != null ? room.AcousticProfile : null;
        }

        private void ApplyRoomReverbValues(EventInstance eventInstance, float propagationTransmission)
        {
            if (!eventInstance.isValid())
            {
                return;
            }

            AudioRoomManager manager = AudioRoomManager.Instance;

            if (manager == null)
            {
                return;
            }

            // The send is amount × clamp01(transmission) raised to the manager's power. For
            // example, amount 0.8, transmission 0.5 and power 2 give 0.8 × 0.25 = 0.2.
            float clampedTransmission = Mathf.Pow(Mathf.Clamp01(propagationTransmission), manager.ReverbTransmissionPower);
            manager.SetEventReverb(eventInstance, _currentReverbDefinition, _currentReverbAmount * clampedTransmission);
        }

        private float GetOriginalReverbTransmission()
        {
            // Portal mode uses the eased occlusion; other modes use the eased volume.
            return _sourceRoomMode == AudioSourceRoomMode.Portal ?
                1f - _currentOriginalOcclusion :
                _currentOriginalVolume;
        }

        /// <summary>
        /// Creates a new clarity copy from the emitter's description, copies Params, captures
        /// attenuation, and starts it silent at the source position with occlusion 0. If creating
        /// or starting fails, no copy remains and the next play tries again.
        /// </summary>
        private void StartPortalClarityAlongsideSource()
        {
            EventInstance sourceInstance = EventInstance;

            if (!_usePortalClarity || _sourceRoomMode == AudioSourceRoomMode.Portal || !sourceInstance.isValid())
            {
                StopPortalClarity(allowFadeout: false);
                return;
            }

            // Skips a restart when a copy already exists for this same primary, for example when
            // several play paths reach here for one play.
            if (_portalClarityInstance.isValid() && _portalPrimaryHandle == sourceInstance.handle)
            {
                return;
            }

            StopPortalClarity(allowFadeout: false);

            EventDescription description = eventDescription;

            if (!description.isValid())
            {
                return;
            }

            if (description.createInstance(out _portalClarityInstance) != FMOD.RESULT.OK)
            {
                return;
            }

            // Only the emitter's initial Params are copied. Later changes reach the copy through
            // the SetParameter overloads.
            foreach (ParamRef parameter in Params)
            {
                _portalClarityInstance.setParameterByID(parameter.ID, parameter.Value);
            }

            description.getMinMaxDistance(out _sourceMinDistance, out _sourceMaxDistance);

            if (OverrideAttenuation)
            {
                _sourceMinDistance = OverrideMinDistance;
                _sourceMaxDistance = OverrideMaxDistance;
            }

            // Full range until UpdatePortalClarityTransform scales it by distance.
            ApplyPortalAttenuation(1f);
            _portalClarityInstance.set3DAttributes(RuntimeUtils.To3DAttributes(SourcePosition));
            _portalClarityInstance.setVolume(0f);
            ResolveOcclusionParameter();

            if (_hasOcclusionParameter)
            {
                _portalClarityInstance.setParameterByID(_occlusionParameterId, 0f);
            }

            // Zeroes the reverb send only when a reverb definition has already been set up;
            // otherwise reverb is applied later by the refresh.
            if (_useRoomReverb && _roomReverbInitialized)
            {
                ApplyRoomReverbValues(_portalClarityInstance, 0f);
            }

            // On a failed start the handle is released and cleared so it does not leak.
            // _portalPrimaryHandle is still Zero, so a retry is not skipped.
            if (_portalClarityInstance.start() != FMOD.RESULT.OK)
            {
                _portalClarityInstance.release();
                _portalClarityInstance.clearHandle();
                return;
            }

            _portalPrimaryHandle = sourceInstance.handle;
            _portalPositionBlend = 0f;
            _clarityTransition = 0f;
            // Looks up a path right away, so the first frame already knows where to move.
            RefreshPortalPath();
        }

        /// <summary>
        /// Updates the path only for a live clarity copy. When no path is found, _portalPath keeps
        /// its old portal so the copy can fade out there.
        /// </summary>
        private void RefreshPortalPath()
        {
            if (!_portalClarityInstance.isValid())
            {
                return;
            }

            AudioRoomManager manager = AudioRoomManager.Instance;

            if (manager == null || manager.Listener == null)
            {
                _hasPortalPath = false;
                return;
            }

            AudioRoom source = _sourceRoomMode == AudioSourceRoomMode.FixedRoom ? _fixedSourceRoom : manager.GetRoomAtPosition(SourcePosition);

            _hasPortalPath = manager.TryGetPortalPropagationPath(
                SourcePosition,
                source,
                out AudioPortalPropagationPath path) && path.ListenerPortal != null;

            if (_hasPortalPath)
            {
                _portalPath = path;
            }
        }

        /// <summary>
        /// Runs every frame. It moves the copy between the source and the last portal, sets its
        /// volume and occlusion from the door's openness and distance, and shrinks its range so it
        /// does not reach further than the primary.
        /// </summary>
        private void UpdatePortalClarityTransform()
        {
            if (!_portalClarityInstance.isValid())
            {
                return;
            }

            AudioRoomManager manager = AudioRoomManager.Instance;

            if (manager == null)
            {
                _currentPortalClarityVolume = 0f;
                _portalClarityInstance.setVolume(0f);
                return;
            }

            Transform listener = manager.Listener;
            float targetPortalBlend = 0f;
            float portalDistance = 0f;

            if (listener != null && _portalPath.ListenerPortal != null)
            {
                portalDistance = Vector3.Distance(listener.position, _portalPath.ListenerPortal.transform.position);

                if (_hasPortalPath)
                {
                    // The blend target rises from 0 at PortalPullStartDistance to 1 at the end
                    // distance from the portal. For example, with start 2 and end 6, a distance of
                    // 4 gives InverseLerp 0.5 and SmoothStep 0.5. The +0.1 floor keeps the range
                    // non-empty when end ≤ start.
                    targetPortalBlend = Mathf.SmoothStep(
                        0f,
                        1f,
                        Mathf.InverseLerp(
                            manager.PortalPullStartDistance,
                            Mathf.Max(manager.PortalPullStartDistance + 0.1f, manager.PortalPullEndDistance),
                            portalDistance));
                }
            }

            _portalPositionBlend = Mathf.MoveTowards(
                _portalPositionBlend,
                targetPortalBlend,
                Time.unscaledDeltaTime / Mathf.Max(0.05f, manager.PortalPositionBlendTime));

            // Eases to 1 while a path exists and back to 0 without one, over the room transition
            // time.
            float targetClarityTransition = _hasPortalPath ? 1f : 0f;
            _clarityTransition = Mathf.MoveTowards(
                _clarityTransition,
                targetClarityTransition,
                Time.unscaledDeltaTime / Mathf.Max(0.05f, manager.RoomTransitionTime));

            float doorInfluence = 0f;

            if (_portalPath.ListenerPortal != null)
            {
                // 1 near the portal, falling to 0 past DoorInfluenceEndDistance. It stays 0 with
                // no remembered portal, which silences the copy.
                doorInfluence = 1f - Mathf.SmoothStep(
                    0f,
                    1f,
                    Mathf.InverseLerp(
                        manager.DoorInfluenceStartDistance,
                        Mathf.Max(manager.DoorInfluenceStartDistance + 0.1f, manager.DoorInfluenceEndDistance),
                        portalDistance));
            }

            // Openness is remapped from the minimum openness up to 1 onto 0 to 1, then scaled by
            // door influence. For example, with minimum 0.2 and openness 0.6 the result is 0.5,
            // and with influence 0.8 it becomes 0.4.
            float pathTransmission = Mathf.InverseLerp(
                manager.MinimumPortalClarityOpenness,
                1f,
                Mathf.Clamp01(_portalPath.Openness)) * doorInfluence;
            Vector3 sourcePosition = SourcePosition;
            Vector3 clarityPosition = sourcePosition;

            if (_portalPath.ListenerPortal != null)
            {
                clarityPosition = Vector3.Lerp(sourcePosition, _portalPath.ListenerPortal.transform.position, _portalPositionBlend);
            }

            _portalClarityInstance.set3DAttributes(RuntimeUtils.To3DAttributes(clarityPosition));
            // Volume is the manager's clarity level × the smoothed transition × path transmission,
            // so the copy stays silent until a path appears.
            _currentPortalClarityVolume = SanitizeVolume(
                manager.PortalClarityVolume *
                Mathf.SmoothStep(0f, 1f, _clarityTransition) *
                pathTransmission);
            _portalClarityInstance.setVolume(_currentPortalClarityVolume);
            // Reverb follows the copy's own volume, so a silent copy sends no reverb.
            ApplyRoomReverbValues(_portalClarityInstance, _currentPortalClarityVolume);

            if (_hasOcclusionParameter)
            {
                _portalClarityInstance.setParameterByID(_occlusionParameterId, (1f - pathTransmission) * manager.PortalClarityOcclusionScale);
            }

            // The copy's maximum distance is scaled by how much closer it is than the source. For
            // example, a listener 10 m from the source and 4 m from the copy gives scale 0.4.
            float sourceDistance = 1f;

            if (listener != null)
            {
                float originalDistance = Vector3.Distance(listener.position, sourcePosition);
                float clarityDistance = Vector3.Distance(listener.position, clarityPosition);

                // Guards the division when the listener is at the source; the scale then stays 1.
                if (originalDistance > 0.001f)
                {
                    sourceDistance = Mathf.Clamp01(clarityDistance / originalDistance);
                }
            }

            ApplyPortalAttenuation(sourceDistance);

            // Forgets the old portal only once the copy has fully faded and returned to the
            // source.
            if (!_hasPortalPath && _clarityTransition <= 0f && _portalPositionBlend <= 0f)
            {
                _portalPath = default;
            }
        }

        private void ApplyPortalAttenuation(float scale)
        {
            if (!_portalClarityInstance.isValid())
            {
                return;
            }

            // Max is the source's maximum × clamp01(scale), but never below min + 0.01. For
            // example, min 1, max 20 and scale 0.4 give 8.
            float min = Mathf.Max(0f, _sourceMinDistance);
            float max = Mathf.Max(min + 0.01f, _sourceMaxDistance * Mathf.Clamp01(scale));
            _portalClarityInstance.setProperty(EVENT_PROPERTY.MINIMUM_DISTANCE, min);
            _portalClarityInstance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, max);
        }

        /// <summary>
        /// Release follows stop so FMOD frees the copy after any fadeout. All blend state is zeroed
        /// so the next copy starts at the source, silent.
        /// </summary>
        private void StopPortalClarity(bool allowFadeout)
        {
            if (_portalClarityInstance.isValid())
            {
                _portalClarityInstance.stop(allowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
                _portalClarityInstance.release();
                _portalClarityInstance.clearHandle();
            }

            _portalPrimaryHandle = System.IntPtr.Zero;
            _portalPath = default;
            _hasPortalPath = false;
            _portalPositionBlend = 0f;
            _clarityTransition = 0f;
            _currentPortalClarityVolume = 0f;
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor.
        /// </summary>
        private void Reset()
        {
            _sourcePortal = GetComponent<AudioPortal>();
        }

        /// <summary>
        /// Prefers the emitter's description and falls back to the instance's own. If neither is
        /// available it returns without marking the parameter resolved, so a later refresh tries
        /// again.
        /// </summary>
        private void ResolveOcclusionParameter()
        {
            if (_occlusionParameterResolved)
            {
                return;
            }

            EventDescription description = eventDescription;

            if (!description.isValid() && EventInstance.getDescription(out description) != FMOD.RESULT.OK)
            {
                return;
            }

            FMOD.RESULT result = description.getParameterDescriptionByName(OcclusionParameterName, out PARAMETER_DESCRIPTION parameterDescription);
            _occlusionParameterResolved = true;

            if (result == FMOD.RESULT.OK)
            {
                _occlusionParameterId = parameterDescription.id;
                _hasOcclusionParameter = true;
                return;
            }

            Debug.LogWarning(name + ": FMOD event does not contain an '" + OcclusionParameterName + "' parameter. Room occlusion will not be applied.", this);
        }
    }
}
