/*
 * Turns animation events into sound playback without duplicates when blended clips fire the same
 * event in one frame. PlaySoundEffect records each requested key with the highest clip weight seen
 * so far, and LateUpdate plays every recorded key once and then empties the record. Keys map to
 * BaseSoundEvents through a serialized dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Bralezo.Scripts.Audio
{
    public class PlayAnimationSoundEffectMultiple : MonoBehaviour
    {
        [SerializeField] private SerializedDictionary<string, BaseSoundEvent> _audioSources =
            new SerializedDictionary<string, BaseSoundEvent>();

        private readonly Dictionary<string, float> _requestedSoundWeights = new Dictionary<string, float>();

        public void PlaySoundEffect(AnimationEvent animationEvent)
        {
            if (!Application.isPlaying || animationEvent == null)
            {
                return;
            }

            string audioSourceKey = animationEvent.stringParameter;
            float eventWeight = animationEvent.animatorClipInfo.weight;

            // Skips empty keys, clips blended out to zero weight, and weights no higher than one
            // already recorded. Example: "step" at 0.3 then 0.7 stores 0.7, and a later 0.5 is
            // dropped. The weight only filters; each key still plays once.
            if (string.IsNullOrEmpty(audioSourceKey) ||
                eventWeight <= 0f ||
                (_requestedSoundWeights.TryGetValue(audioSourceKey, out float currentMaximumWeight) &&
                 eventWeight <= currentMaximumWeight))
            {
                return;
            }

            _requestedSoundWeights[audioSourceKey] = eventWeight;
        }

        private void LateUpdate()
        {
            foreach (string audioSourceKey in _requestedSoundWeights.Keys)
            {
                PlaySoundEffectByKey(audioSourceKey);
            }

            // Cleared after the loop rather than inside it, since changing a Dictionary during
            // foreach throws.
            _requestedSoundWeights.Clear();
        }
        
        public void PlaySoundEffectByKey(string audioSourceKey)
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // Keys without a mapped sound are ignored.
            if (_audioSources.ContainsKey(audioSourceKey))
            {
                _audioSources[audioSourceKey].Play();
            }
        }
        
        public void StopSoundEffect(string audioSourceKey)
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // The indexer requires the key to exist; an unknown key throws KeyNotFoundException.
            _audioSources[audioSourceKey].Stop();
        }
    }
}
