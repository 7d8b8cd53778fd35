/*
 * Asset that pairs a shared ReverbDefinition with a 0–1 send amount. AudioPortal compares
 * ReverbAmount between two rooms' profiles to choose the more reverberant one.
 */
using UnityEngine;

namespace Bralezo.Scripts.Audio
{
    [CreateAssetMenu(fileName = "AcousticProfile", menuName = "Bralezo/Audio/Acoustic Profile")]
    public sealed class AcousticProfile : ScriptableObject
    {
        [SerializeField]
        [Tooltip("Reusable reverb shape. Multiple profiles and rooms can share the same definition while using different send amounts.")]
        private ReverbDefinition _reverbDefinition;

        [SerializeField]
        [Range(0f, 1f)]
        private float _reverbAmount;

        public ReverbDefinition ReverbDefinition => _reverbDefinition;
        public float ReverbAmount => _reverbAmount;
    }
}
