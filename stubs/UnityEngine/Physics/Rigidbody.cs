// Stand-in for UnityEngine.Rigidbody, ForceMode, RigidbodyConstraints and RigidbodyInterpolation (kept plain:
// the body holds the velocities and settings code gives it; position and rotation are its transform's;
// forces change the velocity at once; nothing integrates, no gravity, no collision response).
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        FreezeRotation = 112
    }

    public enum RigidbodyInterpolation
    {
        None = 0
    }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_AngularDamping = 0.05f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private RigidbodyInterpolation m_Interpolate;
        [SerializeField] private RigidbodyConstraints m_Constraints;

        public Vector3 linearVelocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public float angularDamping
        {
            get => m_AngularDamping;
            set => m_AngularDamping = value;
        }

        public bool useGravity
        {
            get => m_UseGravity;
            set => m_UseGravity = value;
        }

        public bool isKinematic
        {
            get => m_IsKinematic;
            set => m_IsKinematic = value;
        }

        public RigidbodyInterpolation interpolation
        {
            get => m_Interpolate;
            set => m_Interpolate = value;
        }

        public RigidbodyConstraints constraints
        {
            get => m_Constraints;
            set => m_Constraints = value;
        }

        public bool detectCollisions { get; set; } = true;

        public float maxAngularVelocity { get; set; } = 50f;

        public float maxDepenetrationVelocity { get; set; } = 1e32f;

        public float sleepThreshold { get; set; } = 0.005f;

        public int solverIterations { get; set; } = 6;

        public int solverVelocityIterations { get; set; } = 1;

        /// <summary>
        /// In the body's local space; zero until code sets it (there are no shapes to derive it from).
        /// </summary>
        public Vector3 centerOfMass { get; set; }

        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void MovePosition(Vector3 position) => transform.position = position;

        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!m_IsKinematic)
            {
                linearVelocity += VelocityChange(force, mode);
            }
        }

        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);

        // No inertia tensor: torque is taken as mass-scaled angular acceleration.
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (!m_IsKinematic)
            {
                angularVelocity += VelocityChange(torque, mode);
            }
        }

        /// <summary>
        /// What one physics step of the force does to the velocity: Force and Acceleration act over a fixed
        /// step, Impulse at once; Force and Impulse are divided by the mass.
        /// </summary>
        private Vector3 VelocityChange(Vector3 force, ForceMode mode)
        {
            float mass = m_Mass > 0f ? m_Mass : 1f;
            switch (mode)
            {
                case ForceMode.Force:
                    return force / mass * Time.fixedDeltaTime;
                case ForceMode.Acceleration:
                    return force * Time.fixedDeltaTime;
                case ForceMode.Impulse:
                    return force / mass;
                default:
                    return force;
            }
        }

        public void WakeUp()
        {
        }

        public void ResetInertiaTensor()
        {
        }
    }
}
