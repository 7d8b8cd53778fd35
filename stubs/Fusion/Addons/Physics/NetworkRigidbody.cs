// Stand-in for Fusion's Physics addon (kept plain: NetworkRigidbody holds its object's Rigidbody, whose pose is the
// state here, and Teleport moves it; RunnerSimulatePhysics, on the runner's object, leaves the physics step to the
// engine's fixed update and raises OnAfterSimulate after each tick).
using System;
using UnityEngine;

namespace Fusion.Addons.Physics
{
    public class NetworkRigidbody : NetworkTRSP
    {
        private Rigidbody _rigidbody;

        private Rigidbody Body => _rigidbody != null ? _rigidbody : _rigidbody = GetComponent<Rigidbody>();

        public Vector3 RBPosition
        {
            get => Body != null ? Body.position : transform.position;
            set
            {
                if (Body != null)
                {
                    Body.position = value;
                }
                else
                {
                    transform.position = value;
                }
            }
        }

        /// <summary>
        /// Whether the parent is part of the state; kept as set.
        /// </summary>
        public bool SyncParent { get; set; } = true;

        public void Teleport(Vector3? position = null, Quaternion? rotation = null)
        {
            if (position.HasValue)
            {
                RBPosition = position.Value;
            }

            if (rotation.HasValue)
            {
                if (Body != null)
                {
                    Body.rotation = rotation.Value;
                }
                else
                {
                    transform.rotation = rotation.Value;
                }
            }
        }
    }

    public class RunnerSimulatePhysics : SimulationBehaviour, IAfterTick
    {
        public event Action<NetworkRunner> OnAfterSimulate;

        void IAfterTick.AfterTick() => OnAfterSimulate?.Invoke(Runner);
    }
}
