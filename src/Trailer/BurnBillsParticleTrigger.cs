/*
 * Spawns a burn effect at each particle of the attached particle system that sits inside one of
 * its trigger colliders, every time the trigger callback fires. Colliders are added and removed at
 * runtime through RegisterTrigger and UnregisterTrigger. Those two methods also set or clear the
 * cached GrillOpener found above the registered collider. That cached grill is the only state
 * shared between registration and the callback, and while it is set, particles close to expiry are
 * ended early.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.GrillDomain;
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
    [RequireComponent(typeof(ParticleSystem))]
    [System.Obsolete("We won't use the particles anymore to trigger the bar to fill up because they are not network safe and only seen as a visual.")]
    public class BurnBillsParticleTrigger : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem burnEffectPrefab;
        private ParticleSystem _particleSystem;
        private ParticleSystem.TriggerModule _triggerModule;
        private bool _useWorldSpace;
        private GrillOpener _grill;
        private readonly List<ParticleSystem.Particle> _particlesInTrigger = new List<ParticleSystem.Particle>();

        void Awake()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            _triggerModule = _particleSystem.trigger;
            // Particle positions come back in the system's simulation space, so this flag decides
            // whether they must be converted to world space before effects are spawned.
            _useWorldSpace = _particleSystem.main.simulationSpace == ParticleSystemSimulationSpace.World;
        }

        void OnParticleTrigger()
        {
            // Refills the reused list with particles inside a trigger collider; only the first insideCount
            // entries are valid.
            int insideCount = _particleSystem.GetTriggerParticles(ParticleSystemTriggerEventType.Inside, _particlesInTrigger);
            for (int i = 0; i < insideCount; i++)
            {
                ParticleSystem.Particle particle = _particlesInTrigger[i];
                Vector3 worldPosition = (_useWorldSpace ? particle.position : _particleSystem.transform.TransformPoint(particle.position));
                if (burnEffectPrefab != null)
                {
                    // A new effect instance is created for each inside particle on each callback,
                    // so a particle lingering in the trigger spawns one every time the callback
                    // fires.
                    Instantiate(burnEffectPrefab, worldPosition, Quaternion.identity);
                }

                // Only while a grill is registered, a particle with under 0.25 seconds of life
                // left is ended now rather than running out inside the trigger.
                if (_grill != null && particle.remainingLifetime < 0.25f)
                {
                    particle.remainingLifetime = 0f;
                }

                // Particle is a struct, so the modified copy must be written back to the list
                // before SetTriggerParticles pushes the list to the system.
                _particlesInTrigger[i] = particle;
            }

            _particleSystem.SetTriggerParticles(ParticleSystemTriggerEventType.Inside, _particlesInTrigger);
        }

        public void RegisterTrigger(Collider col)
        {
            var count = _triggerModule.colliderCount;

            // Check for duplicates
            for (int i = 0; i < count; i++)
            {
                if (_triggerModule.GetCollider(i) == col)
                    return;
            }

            // Writing at index count appends the collider after the existing ones. A duplicate
            // returns earlier and leaves the cached grill as it was.
            _triggerModule.SetCollider(count, col);
            _grill = col.GetComponentInParent<GrillOpener>();
        }

        public void UnregisterTrigger(Collider col)
        {
            // The grill is cleared even when the collider is not among the registered ones.
            _grill = null;
            var count = _triggerModule.colliderCount;
            for (int i = 0; i < count; i++)
            {
                if (_triggerModule.GetCollider(i) == col)
                {
                    // Shift left to remove without leaving a hole
                    for (int j = i; j < count - 1; j++)
                    {
                        _triggerModule.SetCollider(j, _triggerModule.GetCollider(j + 1));
                    }

                    // After the shift, the last slot holds a copy, so removing it leaves the
                    // remaining colliders contiguous and in order; for example, removing B from
                    // A,B,C gives A,C.
                    _triggerModule.RemoveCollider(count - 1);
                    break;
                }
            }
        }
    }
}
