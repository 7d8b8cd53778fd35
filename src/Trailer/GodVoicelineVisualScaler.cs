/*
 * Makes a set of transforms pulse in size with the loudness of a god voice line. Awake snapshots
 * each transform's authored scale, then finds or adds the FmodAnalysisValueExtractor on the
 * GodVoiceLinePlayer. Each LateUpdate reads the extractor's analysis value and blends between the
 * silent and loud multipliers. It then eases each scale toward the authored scale times that
 * multiplier. OnDisable puts the authored scales back.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Audio.VoiceChat;
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
    [DisallowMultipleComponent]
    public class GodVoicelineVisualScaler : MonoBehaviour
    {
        [SerializeField, Tooltip("The visible objects whose local scales react to the voice line.")]
        private List<Transform> _visibleComponents = new List<Transform>();

        [SerializeField, Tooltip("Multiplier applied while the voice line is silent.")]
        private Vector3 _silentScaleMultiplier = Vector3.one;

        [SerializeField, Tooltip("Multiplier applied at the loudest detected voice level.")]
        private Vector3 _loudScaleMultiplier = new Vector3(1.2f, 1.2f, 1.2f);

        [SerializeField, Min(0f), Tooltip("How quickly the visible component reaches its target scale.")]
        private float _responseSpeed = 20f;

        [SerializeField] private GodVoiceLinePlayer _godVoicelinePlayer;

        private FmodAnalysisValueExtractor _analysisValueExtractor;
        /// <summary>
        /// This list is parallel to _visibleComponents by index, so that list must not be resized
        /// after Awake.
        /// </summary>
        private readonly List<Vector3> _authoredScales = new List<Vector3>();

        private void Awake()
        {
            foreach (var visibleComponent in _visibleComponents)
            {
                // A placeholder is stored for null entries so that indices still line up with
                // _visibleComponents.
                _authoredScales.Add(visibleComponent != null ? visibleComponent.localScale : Vector3.one);
            }

            if (_godVoicelinePlayer == null)
            {
                _godVoicelinePlayer = GetComponentInParent<GodVoiceLinePlayer>();
            }

            if (_godVoicelinePlayer == null)
            {
                Debug.LogError($"{nameof(GodVoicelineVisualScaler)} requires a {nameof(GodVoiceLinePlayer)} reference.", this);
                // Without a player, the component disables itself and _analysisValueExtractor
                // stays null, which LateUpdate also checks.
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

            float analysisValue = _analysisValueExtractor.GetAnalysisValue();
            // Vector3.Lerp clamps the value to 0..1; for example, silent 1, loud 1.2 and a value
            // of 0.5 give 1.1 on each axis.
            Vector3 scaleMultiplier = Vector3.Lerp(_silentScaleMultiplier, _loudScaleMultiplier, analysisValue);

            for (int index = 0; index < _visibleComponents.Count; index++)
            {
                Transform visibleComponent = _visibleComponents[index];

                if (visibleComponent == null)
                {
                    continue;
                }

                Vector3 desiredScale = Vector3.Scale(_authoredScales[index], scaleMultiplier);
                // MoveTowards caps the change at _responseSpeed units per second; for example,
                // authored 2 times 1.1 targets 2.2, approached by at most 20 times deltaTime per
                // frame.
                visibleComponent.localScale = Vector3.MoveTowards(visibleComponent.localScale, desiredScale, _responseSpeed * Time.deltaTime);
            }
        }

        private void OnDisable()
        {
            for (int index = 0; index < _visibleComponents.Count; index++)
            {
                Transform visibleComponent = _visibleComponents[index];

                if (visibleComponent != null)
                {
                    visibleComponent.localScale = _authoredScales[index];
                }
            }
        }
    }
}
