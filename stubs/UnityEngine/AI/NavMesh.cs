// Stand-in for UnityEngine.AI's NavMesh, NavMeshAgent, NavMeshHit, NavMeshPath and NavMeshPathStatus (plain
// pathing: there is no navmesh; every point is on it, and a path is the straight line from the agent to its
// destination, taken on the level of the agent (the ground it stands on), so the agent reaches a
// destination's x and z whatever its height).
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public sealed class NavMeshPath
    {
        private readonly Vector3[] _corners;

        internal NavMeshPath(Vector3[] corners)
        {
            _corners = corners;
        }

        public Vector3[] corners => (Vector3[])_corners.Clone();
    }

    public static class NavMesh
    {
        /// <summary>
        /// Every point is on the navmesh: the nearest point is the point itself.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    /// <summary>
    /// Moves straight towards its destination at its speed, each frame before Update (while it has a path and
    /// is active and enabled), and stops once within its stopping distance. With updatePosition off it moves
    /// only its simulated position (nextPosition), which the caller keeps in step with the body.
    /// </summary>
    public sealed class NavMeshAgent : Behaviour
    {
        [SerializeField] private float m_Speed = 3.5f;
        [SerializeField] private float m_StoppingDistance;
        [SerializeField] private int m_AvoidancePriority = 50;
        [SerializeField] private int m_WalkableMask = -1;

        private bool _hasPosition;
        private Vector3 _position;
        private bool _hasPath;
        private Vector3 _destination;
        private bool _subscribed;

        public float speed
        {
            get => m_Speed;
            set => m_Speed = value;
        }

        public float stoppingDistance
        {
            get => m_StoppingDistance;
            set => m_StoppingDistance = value;
        }

        public int avoidancePriority
        {
            get => m_AvoidancePriority;
            set => m_AvoidancePriority = value;
        }

        public int areaMask
        {
            get => m_WalkableMask;
            set => m_WalkableMask = value;
        }

        public bool updatePosition { get; set; } = true;

        public bool updateRotation { get; set; } = true;

        public bool updateUpAxis { get; set; } = true;

        public bool pathPending => false;

        public bool hasPath => _hasPath;

        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;

        public NavMeshPath path => new NavMeshPath(_hasPath ? new[] { Position, PathEnd } : Array.Empty<Vector3>());

        /// <summary>
        /// Along the straight path; unknown (infinity) without a path.
        /// </summary>
        public float remainingDistance => _hasPath ? (PathEnd - Position).magnitude : float.PositiveInfinity;

        public Vector3 desiredVelocity
        {
            get
            {
                if (!_hasPath)
                {
                    return Vector3.zero;
                }

                Vector3 toEnd = PathEnd - Position;
                float distance = toEnd.magnitude;
                return distance > m_StoppingDistance && distance > 0f ? toEnd / distance * m_Speed : Vector3.zero;
            }
        }

        public Vector3 nextPosition
        {
            get => Position;
            set => Position = value;
        }

        // The agent's simulated position: its transform's while it moves the transform.
        private Vector3 Position
        {
            get => updatePosition || !_hasPosition ? transform.position : _position;
            set
            {
                _position = value;
                _hasPosition = true;
                if (updatePosition)
                {
                    transform.position = value;
                }
            }
        }

        private Vector3 PathEnd
        {
            get
            {
                Vector3 position = Position;
                return new Vector3(_destination.x, position.y, _destination.z);
            }
        }

        private bool OnNavMesh => GameObjectOrNull != null && !GameObjectOrNull.IsAsset && isActiveAndEnabled;

        public bool SetDestination(Vector3 target)
        {
            if (!OnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }

            _destination = target;
            _hasPath = true;
            if (!_subscribed)
            {
                _subscribed = true;
                EngineLoop.EngineUpdate += Move;
            }

            return true;
        }

        public void ResetPath()
        {
            _hasPath = false;
            Unsubscribe();
        }

        public bool Warp(Vector3 newPosition)
        {
            if (!OnNavMesh)
            {
                return false;
            }

            Position = newPosition;
            return true;
        }

        private void Unsubscribe()
        {
            if (_subscribed)
            {
                _subscribed = false;
                EngineLoop.EngineUpdate -= Move;
            }
        }

        private void Move()
        {
            if (IsDestroyed)
            {
                Unsubscribe();
                return;
            }

            if (!_hasPath || !OnNavMesh)
            {
                return;
            }

            Vector3 position = Position;
            Vector3 toEnd = PathEnd - position;
            float distance = toEnd.magnitude;
            if (distance <= m_StoppingDistance || distance <= 0f)
            {
                return;
            }

            Position = position + toEnd / distance * Mathf.Min(m_Speed * Time.deltaTime, distance);
            if (updateRotation)
            {
                transform.rotation = Quaternion.LookRotation(toEnd);
            }
        }
    }
}
