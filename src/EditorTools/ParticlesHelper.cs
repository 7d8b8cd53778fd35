/*
 * Restores a particle system's saved playback time and random seed in both edit and play mode.
 * SaveData records both values, Awake reapplies a nonzero seed to a system that is not playing,
 * and Start fast-forwards the system.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Bralezo.Scripts.EditorTools
{
    [ExecuteInEditMode]
    public class ParticlesHelper : MonoBehaviour
    {
        [SerializeField, ReadOnly] private float _time;
        [SerializeField, ReadOnly] private uint _randomSeed;

        ParticleSystem _particleSystem;

        void Awake()
        {
            _particleSystem = GetComponent<ParticleSystem>();

            // A zero seed is skipped, and so is a system that is already playing.
            if (_randomSeed != 0 && !_particleSystem.isPlaying)
            {
                _particleSystem.randomSeed = _randomSeed;
                _particleSystem.useAutoRandomSeed = false;
            }
        }

        void Start()
        {
            if (_time > 0)
            {
                // Simulate advances the system by the stored number of seconds, so it starts
                // partway through the effect.
                _particleSystem.Simulate(_time);
            }
        }

        void SaveData()
        {
            _time = _particleSystem.time;
            _randomSeed = _particleSystem.randomSeed;
        }
    }
}
