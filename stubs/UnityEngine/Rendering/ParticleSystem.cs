// Stand-in for UnityEngine's ParticleSystem (plain: no particles are simulated; the system keeps whether it
// is playing, its time, seed and module settings). Modules are views that write through to their system.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
        Custom
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public enum ParticleSystemTriggerEventType
    {
        Inside,
        Outside,
        Enter,
        Exit
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private ParticleSystemSimulationSpace m_SimulationSpace;
        [SerializeField] private MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
        [SerializeField] private List<Component> m_TriggerColliders = new List<Component>();
        [SerializeField] private uint m_RandomSeed;
        [SerializeField] private bool m_UseAutoRandomSeed = true;

        public bool isPlaying { get; private set; }

        public float time { get; set; }

        public uint randomSeed
        {
            get => m_RandomSeed;
            set => m_RandomSeed = value;
        }

        public bool useAutoRandomSeed
        {
            get => m_UseAutoRandomSeed;
            set => m_UseAutoRandomSeed = value;
        }

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public TriggerModule trigger => new TriggerModule(this);

        private IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.isPlaying = true;
            }
        }

        /// <summary>
        /// stopBehavior is ignored, and each system is simply marked as not playing; with no
        /// particles kept there are none to clear, whereas Unity's StopEmittingAndClear removes the
        /// live particles.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.isPlaying = false;
            }
        }

        // Jumps to the time and pauses there, as Unity's Simulate does by default.
        public void Simulate(float t)
        {
            foreach (ParticleSystem system in Systems(true))
            {
                system.time = t;
                system.isPlaying = false;
            }
        }

        // There are no particles, so none is ever inside a trigger.
        public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
        {
            particles.Clear();
            return 0;
        }

        /// <summary>
        /// Does nothing with the list, unlike Unity, which writes the particles in it back to the
        /// system for the given event type.
        /// </summary>
        public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
        {
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get => _system.m_SimulationSpace;
                set => _system.m_SimulationSpace = value;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxCurve rateOverTime
            {
                get => _system.m_RateOverTime;
                set => _system.m_RateOverTime = value;
            }
        }

        public struct TriggerModule
        {
            private readonly ParticleSystem _system;

            internal TriggerModule(ParticleSystem system)
            {
                _system = system;
            }

            public int colliderCount => _system.m_TriggerColliders.Count;

            public Component GetCollider(int index) => _system.m_TriggerColliders[index];

            // An index at the end appends a slot.
            public void SetCollider(int index, Component collider)
            {
                if (index == colliderCount)
                {
                    _system.m_TriggerColliders.Add(collider);
                }
                else
                {
                    _system.m_TriggerColliders[index] = collider;
                }
            }

            public void RemoveCollider(int index) => _system.m_TriggerColliders.RemoveAt(index);
        }

        [System.Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private float m_Constant;

            public MinMaxCurve(float constant)
            {
                m_Constant = constant;
            }

            internal float constant => m_Constant;
        }

        public struct Particle
        {
            public Vector3 position { get; set; }

            public float remainingLifetime { get; set; }
        }
    }
}
