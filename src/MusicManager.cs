/*
 * Controls the background music event emitted through FMOD. Each frame, it lowers the music volume
 * when the local player is near any registered ducking emitter. It also switches the global
 * Music_Type parameter between Ritual and Restaurant as the player's location changes. Other
 * objects register ducking emitters through the static SetDuckingSource. LateUpdate then removes
 * destroyed emitters and eases the volume toward the quietest level any source demands. The
 * player's location subscription waits until GameManager exists and a local player is assigned.
 */
using FMODUnity;
using FMOD;
using FMOD.Studio;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Locations;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;

namespace Bralezo.Scripts
{
    [RequireComponent(typeof(StudioEventEmitter))]
    public partial class MusicManager : MonoBehaviour
    {
        private const string MusicTypeParameter = "Music_Type";

        /// <summary>
        /// Shared by all instances and static, so it survives scene changes. ResetDuckingSources
        /// empties it when play starts.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<StudioEventEmitter> DuckingSources = new();

        [UnityEngine.RuntimeInitializeOnLoadMethod(
            UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetDuckingSources()
        {
            DuckingSources.Clear();
        }

        /// <summary>
        /// Null emitters are never added, and removing one that is not present does nothing.
        /// </summary>
        public static void SetDuckingSource(StudioEventEmitter source, bool active)
        {
            if (active)
            {
                if (source != null) DuckingSources.Add(source);
            }
            else
            {
                DuckingSources.Remove(source);
            }
        }

        [SerializeField]
        private StudioEventEmitter _musicEmitter;

        [Header("Spatial Music Ducking")]
        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Background music is completely silent inside this fraction of the jukebox's " +
            "maximum attenuation distance. 0.75 with a 30m range means silence within 22.5m.")]
        private float _fullMuteRangeFraction = 0.75f;

        [SerializeField]
        [Tooltip("X: 0 at the full-mute distance, 1 at the attenuation limit. " +
            "Y: background music volume, from 0 (silent) to 1 (normal).")]
        private AnimationCurve _musicVolumeByDistance = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [SerializeField]
        [Min(0.01f)]
        private float _duckFadeTime = 0.5f;

        [SerializeField]
        [Min(0.01f)]
        private float _restoreFadeTime = 1.5f;

        /// <summary>
        /// Ducking multiplier currently applied, from 0 (silent) to 1 (unducked), eased toward the
        /// target each frame.
        /// </summary>
        private float _volumeMultiplier = 1f;
        /// <summary>
        /// Set to -1 as a marker that can never equal a real volume, so the next ApplyDucking
        /// always calls setVolume.
        /// </summary>
        private float _appliedVolume = -1f;
        private PlayerRegistry _playerRegistry;
        private Bralezo.Scripts.Utils.ValueReferences.ValueReference<Location> _playerLocation;
        private EventInstance _musicInstance;
        private float _unmutedVolume;

        private void OnEnable()
        {
            if (_musicEmitter == null)
            {
                _musicEmitter = GetComponent<StudioEventEmitter>();
            }

            TrySubscribeToLocalPlayer();
        }

        /// <summary>
        /// GameManager may not exist yet in OnEnable, so the subscription is retried every frame
        /// until it succeeds.
        /// </summary>
        private void Update()
        {
            if (_playerRegistry == null)
            {
                TrySubscribeToLocalPlayer();
            }
        }

        private void LateUpdate()
        {
            // Unity's null check catches emitters destroyed without unregistering, so they are
            // dropped before being read.
            DuckingSources.RemoveWhere(source => source == null);
            ApplyDucking();
        }

        /// <summary>
        /// Puts the instance back to its unducked volume and clears the cached handle, so the next
        /// enable treats the instance as new.
        /// </summary>
        private void OnDisable()
        {
            if (_playerRegistry != null)
            {
                _playerRegistry.LocalPlayerAssigned -= OnLocalPlayerAssigned;
                _playerRegistry = null;
            }

            UnsubscribeFromLocation();
            RestoreMusicVolume();
            _musicInstance = default;
            _volumeMultiplier = 1f;
            _appliedVolume = -1f;
        }

        /// <summary>
        /// Returns the lowest multiplier over all playing sources within range, and 1 when there is
        /// no local player or no source applies. For example, with maxDistance 30 and fraction
        /// 0.75, full mute ends at 22.5. At 26.25 the curve input is 0.5, which the default
        /// EaseInOut curve maps to 0.5.
        /// </summary>
        private float GetDistanceVolumeMultiplier()
        {
            var localPlayer = GameManager.LocalPlayer;
            if (localPlayer == null) return 1f;

            var listenerPosition = localPlayer.transform.position;
            var volumeMultiplier = 1f;

            foreach (var source in DuckingSources)
            {
                if (!source.isActiveAndEnabled || !source.IsPlaying()) continue;

                float maxDistance;

                // An emitter override takes precedence. Otherwise the event's own maximum distance
                // is used, and a source whose query fails is skipped.
                if (source.OverrideAttenuation)
                {
                    maxDistance = source.OverrideMaxDistance;
                }
                else if (source.EventInstance.getMinMaxDistance(out _, out maxDistance) != RESULT.OK)
                {
                    continue;
                }

                if (maxDistance <= 0f) continue;

                var distance = Vector3.Distance(listenerPosition, source.transform.position);
                if (distance >= maxDistance) continue;

                var fullMuteDistance = maxDistance * Mathf.Clamp01(_fullMuteRangeFraction);

                // Being inside the full-mute zone of any source silences the music, so there is no
                // need to check the rest.
                if (distance <= fullMuteDistance) return 0f;

                var distanceInRange = Mathf.InverseLerp(fullMuteDistance, maxDistance, distance);
                var multiplier = Mathf.Clamp01(_musicVolumeByDistance.Evaluate(distanceInRange));

                volumeMultiplier = Mathf.Min(volumeMultiplier, multiplier);
            }

            return volumeMultiplier;
        }

        /// <summary>
        /// Eases the music toward the distance multiplier, down over _duckFadeTime and back up over
        /// _restoreFadeTime, and sets the volume on the instance only when it changes.
        /// </summary>
        private void ApplyDucking()
        {
            var instance = _musicEmitter.EventInstance;
            if (!instance.isValid()) return;

            // A restarted emitter has a new instance, which starts at FMOD's default volume of 1;
            // that is the level restored when ducking ends.
            if (instance.handle != _musicInstance.handle)
            {
                _musicInstance = instance;
                _unmutedVolume = 1f;
                _appliedVolume = -1f;
            }

            var targetMultiplier = GetDistanceVolumeMultiplier();
            // Turning down uses the duck time and turning up uses the restore time. Each frame
            // moves the multiplier by unscaled delta over that time. With 0.5 seconds, a full
            // swing from 1 to 0 takes half a second, even while the game is paused.
            var fadeTime = targetMultiplier < _volumeMultiplier ? _duckFadeTime : _restoreFadeTime;
            _volumeMultiplier = Mathf.MoveTowards(_volumeMultiplier, targetMultiplier, Time.unscaledDeltaTime / fadeTime);

            var volume = _unmutedVolume * _volumeMultiplier;
            if (volume == _appliedVolume) return;

            _appliedVolume = volume;
            _musicInstance.setVolume(volume);
        }

        private void RestoreMusicVolume()
        {
            if (_musicInstance.isValid())
            {
                _musicInstance.setVolume(_unmutedVolume);
            }
        }

        /// <summary>
        /// An already-assigned local player is handled at once, because the event fires only for
        /// later assignments.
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

        /// <summary>
        /// The previous player's location is dropped first, so only one location is ever followed.
        /// A null player leaves the music type unchanged.
        /// </summary>
        private void OnLocalPlayerAssigned(Bralezo.Scripts.CharacterController.PlayerActor player)
        {
            UnsubscribeFromLocation();

            if (player == null) return;

            _playerLocation = player.Location;
            _playerLocation.Subscribe(OnLocationChanged, invokeImmediately: true);
        }

        private void UnsubscribeFromLocation()
        {
            if (_playerLocation == null) return;

            _playerLocation.Unsubscribe(OnLocationChanged);
            _playerLocation = null;
        }

        private void OnLocationChanged(Location location)
        {
            // Both the ritual room and its hallway count as Ritual, and every other location
            // counts as Restaurant.
            var musicType = location is Location.RitualRoom or Location.RitualRoomHallway
                ? "Ritual"
                : "Restaurant";

            // Passing false for ignoreseekspeed lets FMOD move the parameter at its configured
            // seek speed. A failure is only logged.
            var result = RuntimeManager.StudioSystem.setParameterByNameWithLabel(
                MusicTypeParameter,
                musicType,
                false);

            if (result != RESULT.OK)
            {
                UnityEngine.Debug.LogWarning(
                    $"Failed to set {MusicTypeParameter} to {musicType}: {result}",
                    this);
            }
        }
    }
}
