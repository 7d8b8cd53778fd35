/*
 * Rocks a set of transforms back and forth about a local axis, with an amplitude that follows the
 * loudness of a god voice line. Each LateUpdate computes one sine-wave offset rotation shared by
 * all transforms and layers it on top of each transform's base rotation. For each transform, the
 * component keeps the rotation it last applied and the offset that rotation carried. Next frame it
 * strips its own offset, or treats a changed rotation as a new base written by something else.
 * OnDisable strips the last offset only where nothing has changed the rotation since.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Audio.VoiceChat;
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(-100)]
    public class GodVoicelineVisualShaker : MonoBehaviour
    {
        [SerializeField, Tooltip("The visible objects whose local rotations react to the voice line.")]
        private List<Transform> _visibleComponents = new List<Transform>();

        [SerializeField, Tooltip("The local axis around which each visible object rotates.")]
        private Vector3 _rotationAxis = Vector3.forward;

        [SerializeField, Min(0f), Tooltip("The maximum rotation in either direction at the loudest detected voice level.")]
        private float _maximumAngle = 30f;

        [SerializeField, Min(0f), Tooltip("The number of back-and-forth rotations per second.")]
        private float _shakeFrequency = 12f;

        [SerializeField, Min(0f), Tooltip("How quickly the visible components reach their target rotations.")]
        private float _responseSpeed = 720f;

        [SerializeField] private GodVoiceLinePlayer _godVoicelinePlayer;

        private FmodAnalysisValueExtractor _analysisValueExtractor;
        /// <summary>
        /// Both lists are parallel to _visibleComponents by index and are sized once in Awake.
        /// </summary>
        private readonly List<Quaternion> _lastAppliedRotations = new List<Quaternion>();
        private readonly List<Quaternion> _lastRotationOffsets = new List<Quaternion>();
        private float _shakeTime;

        private void Awake()
        {
            foreach (var visibleComponent in _visibleComponents)
            {
                _lastAppliedRotations.Add(Quaternion.identity);
                _lastRotationOffsets.Add(Quaternion.identity);
            }

            if (_godVoicelinePlayer == null)
                _godVoicelinePlayer = GetComponentInParent<GodVoiceLinePlayer>();

            if (_godVoicelinePlayer == null)
            {
                Debug.LogError($"{nameof(GodVoicelineVisualShaker)} requires a {nameof(GodVoiceLinePlayer)} reference.", this);
                enabled = false;
                return;
            }

            _analysisValueExtractor = _godVoicelinePlayer.GetComponent<FmodAnalysisValueExtractor>();

            if (_analysisValueExtractor == null)
            {
                _analysisValueExtractor = _godVoicelinePlayer.gameObject.AddComponent<FmodAnalysisValueExtractor>();
            }
        }

        private void LateUpdate()
        {
            if (_analysisValueExtractor == null)
            {
                return;
            }

            _shakeTime += Time.deltaTime;

            float analysisValue = _analysisValueExtractor.GetAnalysisValue();
            // The phase is 2*pi*frequency*time; for example, frequency 12, maximum 30 and value
            // 0.5 swing between -15 and 15 degrees twelve times a second, peaking at 15 when time
            // is 1/48 s.
            float angle = Mathf.Sin(_shakeTime * _shakeFrequency * Mathf.PI * 2f) * _maximumAngle * analysisValue;
            Quaternion authoredRotationOffset = Quaternion.AngleAxis(
                angle,
                _rotationAxis.sqrMagnitude > 0f ? _rotationAxis.normalized : Vector3.forward
            );

            for (int index = 0; index < _visibleComponents.Count; index++)
            {
                Transform visibleComponent = _visibleComponents[index];

                if (visibleComponent == null)
                {
                    continue;
                }

                Quaternion currentRotation = visibleComponent.localRotation;
                // If the rotation still matches the one applied last frame (within 0.01 degrees),
                // the previous offset is removed to recover the base. Otherwise something else
                // wrote the rotation, and it becomes the new base as is.
                Quaternion baseRotation = Quaternion.Angle(currentRotation, _lastAppliedRotations[index]) < 0.01f
                    ? currentRotation * Quaternion.Inverse(_lastRotationOffsets[index])
                    : currentRotation;
                Quaternion desiredRotation = baseRotation * authoredRotationOffset;

                // RotateTowards moves at most _responseSpeed degrees per second, which is 12 per
                // frame at 60 fps with the default, so the applied offset can lag behind the
                // desired one.
                visibleComponent.localRotation = Quaternion.RotateTowards(
                    visibleComponent.localRotation,
                    desiredRotation,
                    _responseSpeed * Time.deltaTime
                );
                _lastAppliedRotations[index] = visibleComponent.localRotation;
                // This stores the offset actually reached, not the desired one, so the next frame
                // removes exactly what was applied.
                _lastRotationOffsets[index] = Quaternion.Inverse(baseRotation) * visibleComponent.localRotation;
            }
        }

        private void OnDisable()
        {
            for (int index = 0; index < _visibleComponents.Count; index++)
            {
                Transform visibleComponent = _visibleComponents[index];

                // A rotation changed by something else since the last apply is left untouched.
                if (visibleComponent != null && Quaternion.Angle(visibleComponent.localRotation, _lastAppliedRotations[index]) < 0.01f)
                {
                    visibleComponent.localRotation *= Quaternion.Inverse(_lastRotationOffsets[index]);
                }
            }
        }
    }
}
