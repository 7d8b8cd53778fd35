/*
 * Receives camera shake events and layers their offsets onto this transform's local pose. One-shot
 * shakes are kept in a list and expire after their preset duration. Sustained shakes are keyed by
 * source identifier, run until a stop event begins their fade-out, and are removed when it
 * completes. Each LateUpdate sums, for every active shake, its amplitude times a sine or Perlin
 * motion value times its fade-in, fade-out and horizontal-distance strengths. The base pose plus
 * that sum is written only while head bob is enabled; the base pose is captured on enable and
 * restored on disable.
 */
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.GameEvents;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.PlayerCamera
{
    /// <summary>
    /// Execution order 1000 makes this LateUpdate run after components with a lower order value.
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(1000)]
    public class PlayerCameraShaker : MonoBehaviour
    {
        /// <summary>
        /// Inspector entry linking one preset value to its shake parameters. TryGetPreset uses the
        /// first entry whose Preset matches, so later duplicates are never used.
        /// </summary>
        [Serializable]
        private class ShakePresetSettings
        {
            public PlayerCameraShakePreset Preset;
            public PlayerCameraShakePattern Pattern;

            [Tooltip("Maximum local position offset, in Unity units.")]
            public Vector3 PositionAmplitude;

            [Tooltip("Maximum local rotation offset, in degrees.")]
            public Vector3 RotationAmplitude;

            [Min(0.0f)] public float Duration;

            [Tooltip("Complete oscillations per second for sine, or noise traversal speed for Perlin noise.")]
            [Min(0.0f)] public float MotionSpeed;

            [Min(0.0f)] public float FadeInDuration;
            [Min(0.0f)] public float FadeOutDuration;

            [Tooltip("Players inside this horizontal radius receive the full shake strength.")]
            [Min(0.0f)] public float FullStrengthRadius;

            [Tooltip("Players outside this horizontal radius receive no shake strength.")]
            [Min(0.0f)] public float MaximumDistance;
        }

        /// <summary>
        /// Holds the preset's values as they were when the shake started. There is no fade-out
        /// duration here because one-shot shakes fade linearly over their whole duration.
        /// </summary>
        private readonly struct OneShotShake
        {
            public readonly Vector3 PositionAmplitude;
            public readonly Vector3 RotationAmplitude;
            public readonly float Duration;
            public readonly float MotionSpeed;
            public readonly float StartTime;
            public readonly float FadeInDuration;
            public readonly float FullStrengthRadius;
            public readonly float MaximumDistance;
            public readonly PlayerCameraShakePattern Pattern;
            public readonly bool HasSourcePosition;
            public readonly Vector3 SourcePosition;
            /// <summary>
            /// Random per shake, so overlapping Perlin shakes sample different rows of noise.
            /// </summary>
            public readonly float NoiseSeed;

            public OneShotShake(
                ShakePresetSettings preset,
                float startTime,
                bool hasSourcePosition,
                Vector3 sourcePosition,
                float noiseSeed)
            {
                PositionAmplitude = preset.PositionAmplitude;
                RotationAmplitude = preset.RotationAmplitude;
                Duration = preset.Duration;
                MotionSpeed = preset.MotionSpeed;
                StartTime = startTime;
                FadeInDuration = preset.FadeInDuration;
                FullStrengthRadius = preset.FullStrengthRadius;
                MaximumDistance = preset.MaximumDistance;
                Pattern = preset.Pattern;
                HasSourcePosition = hasSourcePosition;
                SourcePosition = sourcePosition;
                NoiseSeed = noiseSeed;
            }
        }

        /// <summary>
        /// This is a class rather than a struct, so StartFadeOut on an instance fetched from the
        /// dictionary changes the stored entry itself.
        /// </summary>
        private class SustainedShake
        {
            public readonly Vector3 PositionAmplitude;
            public readonly Vector3 RotationAmplitude;
            public readonly float MotionSpeed;
            public readonly float StartTime;
            public readonly float FadeInDuration;
            public readonly float FadeOutDuration;
            public readonly float FullStrengthRadius;
            public readonly float MaximumDistance;
            public readonly PlayerCameraShakePattern Pattern;
            public readonly Func<Vector3> SourcePositionSupplier;
            public readonly float NoiseSeed;

            /// <summary>
            /// -1 means no fade-out has begun. Any non-negative value is a real start time, because
            /// Time.time starts at 0.
            /// </summary>
            private float _fadeOutStartTime = -1.0f;

            public bool IsFadingOut => _fadeOutStartTime >= 0.0f;
            /// <summary>
            /// Invokes the supplier on every read, so a transform-based source is tracked as it
            /// moves.
            /// </summary>
            public Vector3 SourcePosition => SourcePositionSupplier.Invoke();

            public SustainedShake(
                ShakePresetSettings preset,
                float startTime,
                Func<Vector3> sourcePositionSupplier,
                float noiseSeed)
            {
                PositionAmplitude = preset.PositionAmplitude;
                RotationAmplitude = preset.RotationAmplitude;
                MotionSpeed = preset.MotionSpeed;
                StartTime = startTime;
                FadeInDuration = preset.FadeInDuration;
                FadeOutDuration = preset.FadeOutDuration;
                FullStrengthRadius = preset.FullStrengthRadius;
                MaximumDistance = preset.MaximumDistance;
                Pattern = preset.Pattern;
                SourcePositionSupplier = sourcePositionSupplier;
                NoiseSeed = noiseSeed;
            }

            public void StartFadeOut(float currentTime)
            {
                // Repeated stop requests keep the first start time, so the fade is not restarted.
                if (IsFadingOut == false)
                {
                    _fadeOutStartTime = currentTime;
                }
            }

            public bool HasFinishedFadingOut(float currentTime)
            {
                // Callers only ask once fading has started. A zero duration finishes at once; with
                // a 2 s fade started at 10, the shake is not finished at 11.5 and is finished at
                // 12.
                return FadeOutDuration <= 0.0f
                       || currentTime - _fadeOutStartTime >= FadeOutDuration;
            }

            public float CalculateFadeOutStrength(float currentTime)
            {
                if (IsFadingOut == false)
                {
                    return 1.0f;
                }

                if (FadeOutDuration <= 0.0f)
                {
                    return 0.0f;
                }

                // Linear ramp to zero: started at 10 with a duration of 2, time 11.5 gives 1 -
                // 0.75 = 0.25.
                return 1.0f
                       - Mathf.Clamp01((currentTime - _fadeOutStartTime) / FadeOutDuration);
            }
        }

        [SerializeField] private List<ShakePresetSettings> _presets = new();

        private readonly List<OneShotShake> _oneShotShakes = new();
        /// <summary>
        /// Keyed by source identifier, so each source has at most one sustained shake.
        /// </summary>
        private readonly Dictionary<int, SustainedShake> _sustainedShakes = new();
        /// <summary>
        /// Reused buffer that holds the keys of finished shakes, because the dictionary cannot be
        /// changed while it is being enumerated.
        /// </summary>
        private readonly List<int> _sustainedShakeSourceIdentifiersToRemove = new();

        /// <summary>
        /// Offsets are added to this captured pose each frame instead of to the current transform,
        /// so shakes do not build up or drift.
        /// </summary>
        private Vector3 _baseLocalPosition;
        private Quaternion _baseLocalRotation;

        private void OnEnable()
        {
            _baseLocalPosition = transform.localPosition;
            _baseLocalRotation = transform.localRotation;

            // Listeners exist only while enabled, so shake events sent while disabled are not
            // queued.
            GameEvent.AddListener<PlayerCameraShakeEvent>(OnCameraShake);
            GameEvent.AddListener<StartPlayerCameraSustainedShakeEvent>(OnStartSustainedShake);
            GameEvent.AddListener<StopPlayerCameraSustainedShakeEvent>(OnStopSustainedShake);
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<PlayerCameraShakeEvent>(OnCameraShake);
            GameEvent.RemoveListener<StartPlayerCameraSustainedShakeEvent>(OnStartSustainedShake);
            GameEvent.RemoveListener<StopPlayerCameraSustainedShakeEvent>(OnStopSustainedShake);

            // Running shakes are discarded, so they do not resume when the component is
            // re-enabled.
            _oneShotShakes.Clear();
            _sustainedShakes.Clear();
            _sustainedShakeSourceIdentifiersToRemove.Clear();

            // Puts the transform back at its unshaken pose.
            transform.SetLocalPositionAndRotation(_baseLocalPosition, _baseLocalRotation);
        }

        private void LateUpdate()
        {
            Vector3 positionOffset = Vector3.zero;
            Vector3 rotationOffset = Vector3.zero;
            // Uses the same Time.time clock that stamps shake start and fade-out times in the
            // event handlers.
            float currentTime = Time.time;

            ApplyOneShotShakes(currentTime, ref positionOffset, ref rotationOffset);
            ApplySustainedShakes(currentTime, ref positionOffset, ref rotationOffset);

            // With head bob off, shakes still age and expire, but the transform is not written.
            if ((bool)LocalGameSettings.RuntimeSettings.HeadBobEnabled)
            {
                // Rotation offsets are Euler degrees applied after the base rotation, so they act
                // in local space.
                transform.SetLocalPositionAndRotation(
                    _baseLocalPosition + positionOffset,
                    _baseLocalRotation * Quaternion.Euler(rotationOffset));
            }
        }

        private void ApplyOneShotShakes(
            float currentTime,
            ref Vector3 positionOffset,
            ref Vector3 rotationOffset)
        {
            // Iterating backward lets RemoveAt drop expired shakes without skipping the next
            // element.
            for (int index = _oneShotShakes.Count - 1; index >= 0; index--)
            {
                OneShotShake shake = _oneShotShakes[index];
                float elapsedTime = currentTime - shake.StartTime;
                if (elapsedTime >= shake.Duration)
                {
                    _oneShotShakes.RemoveAt(index);
                    continue;
                }

                float fadeInStrength = CalculateFadeInStrength(elapsedTime, shake.FadeInDuration);
                // Linear decay over the full duration: with a duration of 0.5 and 0.1 s elapsed,
                // the strength is 0.8.
                float fadeOutStrength = 1.0f - elapsedTime / shake.Duration;
                float distanceStrength = CalculateDistanceStrength(
                    shake.HasSourcePosition,
                    shake.SourcePosition,
                    shake.FullStrengthRadius,
                    shake.MaximumDistance);

                float motion = CalculateMotion(
                    shake.Pattern,
                    elapsedTime,
                    shake.MotionSpeed,
                    shake.NoiseSeed);

                // The strengths multiply: fade-in 0.5, fade-out 0.8 and distance 1 give 0.4 of the
                // amplitude.
                float totalStrength = fadeInStrength * fadeOutStrength * distanceStrength;
                positionOffset += shake.PositionAmplitude * motion * totalStrength;
                rotationOffset += shake.RotationAmplitude * motion * totalStrength;
            }
        }

        private void ApplySustainedShakes(
            float currentTime,
            ref Vector3 positionOffset,
            ref Vector3 rotationOffset)
        {
            // Cleared each frame so only keys found in this pass are removed.
            _sustainedShakeSourceIdentifiersToRemove.Clear();

            foreach (KeyValuePair<int, SustainedShake> entry in _sustainedShakes)
            {
                SustainedShake shake = entry.Value;
                float elapsedTime = currentTime - shake.StartTime;
                // A shake that is still running or still fading contributes this frame; a finished
                // one is only marked for removal.
                if (shake.IsFadingOut
                    && shake.HasFinishedFadingOut(currentTime))
                {
                    _sustainedShakeSourceIdentifiersToRemove.Add(entry.Key);
                    continue;
                }

                float fadeInStrength = CalculateFadeInStrength(elapsedTime, shake.FadeInDuration);
                float fadeOutStrength = shake.CalculateFadeOutStrength(currentTime);
                // Sustained shakes always have a source, so distance falloff always applies. The
                // supplier is invoked here once per frame.
                float distanceStrength = CalculateDistanceStrength(
                    true,
                    shake.SourcePosition,
                    shake.FullStrengthRadius,
                    shake.MaximumDistance);

                float motion = CalculateMotion(
                    shake.Pattern,
                    elapsedTime,
                    shake.MotionSpeed,
                    shake.NoiseSeed);

                float totalStrength = fadeInStrength * fadeOutStrength * distanceStrength;
                positionOffset += shake.PositionAmplitude * motion * totalStrength;
                rotationOffset += shake.RotationAmplitude * motion * totalStrength;
            }

            // Removal happens after the loop because the dictionary cannot be changed during its
            // enumeration.
            foreach (int sourceIdentifier in _sustainedShakeSourceIdentifiersToRemove)
            {
                _sustainedShakes.Remove(sourceIdentifier);
            }
        }

        private void OnCameraShake(PlayerCameraShakeEvent shakeEvent)
        {
            if (TryGetPreset(shakeEvent.Preset, out ShakePresetSettings preset) == false)
            {
                Debug.LogWarning(
                    $"No camera shake preset configured for {shakeEvent.Preset}.",
                    this);
                return;
            }

            // A zero duration would expire at once, and a zero motion speed would leave the motion
            // flat, so such requests are silently dropped.
            if (preset.Duration <= 0.0f || preset.MotionSpeed <= 0.0f)
            {
                return;
            }

            _oneShotShakes.Add(
                new OneShotShake(
                    preset,
                    Time.time,
                    shakeEvent.HasSourcePosition,
                    shakeEvent.SourcePosition,
                    UnityEngine.Random.Range(0.0f, 1000.0f)));
        }

        private void OnStartSustainedShake(
            StartPlayerCameraSustainedShakeEvent shakeEvent)
        {
            if (TryGetPreset(shakeEvent.Preset, out ShakePresetSettings preset) == false)
            {
                Debug.LogWarning(
                    $"No camera shake preset configured for {shakeEvent.Preset}.",
                    this);
                return;
            }

            // There is no duration check because sustained shakes run until a stop event arrives.
            if (preset.MotionSpeed <= 0.0f)
            {
                return;
            }

            // Assigning through the indexer replaces any existing shake from the same source,
            // including one that is fading out, and restarts its fade-in from now.
            _sustainedShakes[shakeEvent.SourceIdentifier] = 
                new SustainedShake(
                    preset,
                    Time.time,
                    shakeEvent.SourcePositionSupplier,
                    GetNoiseSeed(shakeEvent.SourceIdentifier));
        }

        private void OnStopSustainedShake(
            StopPlayerCameraSustainedShakeEvent shakeEvent)
        {
            // A stop for an unknown or already removed identifier is ignored.
            if (_sustainedShakes.TryGetValue(shakeEvent.SourceIdentifier,
                    out SustainedShake shake)
                == false)
            {
                return;
            }

            shake.StartFadeOut(Time.time);
        }

        private bool TryGetPreset(
            PlayerCameraShakePreset preset,
            out ShakePresetSettings matchingPreset)
        {
            // Linear scan; returns the first entry whose Preset matches.
            foreach (ShakePresetSettings candidate in _presets)
            {
                if (candidate.Preset == preset)
                {
                    matchingPreset = candidate;
                    return true;
                }
            }

            matchingPreset = null;
            return false;
        }

        private static float CalculateFadeInStrength(
            float elapsedTime,
            float fadeInDuration)
        {
            // A zero fade-in duration gives full strength immediately.
            if (fadeInDuration <= 0.0f)
            {
                return 1.0f;
            }

            // Ramp from 0 to 1: with a fade-in of 0.2 and 0.05 s elapsed, the strength is 0.25.
            return Mathf.Clamp01(elapsedTime / fadeInDuration);
        }

        private static float CalculateDistanceStrength(
            bool hasSourcePosition,
            Vector3 sourcePosition,
            float fullStrengthRadius,
            float maximumDistance)
        {
            // One-shot events without a source position apply at full strength regardless of where
            // the player is.
            if (hasSourcePosition == false)
            {
                return 1.0f;
            }

            // Positional shakes have no effect while there is no local player.
            if (GameManager.LocalPlayer == null)
            {
                return 0.0f;
            }

            Vector3 horizontalOffset = GameManager.LocalPlayer.transform.position
                                       - sourcePosition;
            // Height is discarded, so only horizontal distance affects strength.
            horizontalOffset.y = 0.0f;
            float activeDistance = horizontalOffset.magnitude;
            if (activeDistance <= fullStrengthRadius)
            {
                return 1.0f;
            }

            // If the maximum distance does not exceed the full-strength radius, nothing outside
            // that radius gets any strength.
            if (maximumDistance <= fullStrengthRadius
                || activeDistance >= maximumDistance)
            {
                return 0.0f;
            }

            // The maximum distance is passed first so the result is 1 at the full-strength radius
            // and 0 at the maximum. With radius 5 and maximum 15, distance 12.5 gives 0.25, which
            // SmoothStep turns into 0.15625.
            float normalizedDistance = Mathf.InverseLerp(
                maximumDistance,
                fullStrengthRadius,
                activeDistance);
            return Mathf.SmoothStep(0.0f, 1.0f, normalizedDistance);
        }

        private static float CalculateMotion(
            PlayerCameraShakePattern pattern,
            float elapsedTime,
            float motionSpeed,
            float noiseSeed)
        {
            switch (pattern)
            {
                case PlayerCameraShakePattern.Sine:
                    // Values run from -1 to 1; a speed of 1 gives one full oscillation per second.
                    return Mathf.Sin(elapsedTime * motionSpeed * Mathf.PI * 2.0f);
                
                case PlayerCameraShakePattern.PerlinNoise:
                    // PerlinNoise returns roughly 0 to 1, which is remapped to about -1 to 1. The
                    // seed picks the row and time moves along it.
                    return Mathf.PerlinNoise(noiseSeed, elapsedTime * motionSpeed)
                           * 2.0f
                           - 1.0f;
                
                default:
                    // Any other pattern value produces no motion.
                    return 0.0f;
            }
        }

        private static float GetNoiseSeed(int sourceIdentifier)
        {
            // In C# the remainder keeps the dividend's sign, so -12345 gives -2345, which the
            // absolute value turns into 2345.
            return Mathf.Abs(sourceIdentifier % 10000);
        }
    }
}
