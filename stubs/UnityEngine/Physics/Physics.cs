// Stand-in for UnityEngine.Physics, PhysicsScene, RaycastHit and QueryTriggerInteraction (working, kept
// plain: every collider is its world bounds; the step after each FixedUpdate sends OnTriggerEnter/Stay/Exit
// for overlapping bounds, and the queries test rays, spheres, capsules and boxes against those bounds).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public struct RaycastHit
    {
        internal Collider Collider;

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Collider collider => Collider;
    }

    /// <summary>
    /// There is one physics world; every scene's queries go to it.
    /// </summary>
    public struct PhysicsScene
    {
        public bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Physics.Raycast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
    }

    public static class Physics
    {
        // Everything but the "Ignore Raycast" layer (2), as in Unity.
        internal const int DefaultRaycastLayers = ~(1 << 2);

        private static readonly List<Collider> s_colliders = new List<Collider>();

        // Trigger pairs that overlapped in the last step, keyed by the two colliders' instance ids.
        private static Dictionary<long, (Collider A, Collider B)> s_pairs = new Dictionary<long, (Collider, Collider)>();

        /// <summary>
        /// When false (Unity's SimulationMode.Script), the player loop's step does nothing and whoever owns
        /// the simulation (a network runner) calls Simulate itself.
        /// </summary>
        internal static bool AutoSimulation { get; set; } = true;

        internal static void Register(Collider collider) => s_colliders.Add(collider);

        /// <summary>
        /// One physics step, run by the player loop after each FixedUpdate: trigger checks.
        /// </summary>
        internal static void Step()
        {
            if (AutoSimulation)
            {
                Simulate();
            }
        }

        /// <summary>
        /// Trigger messages for bounds that overlap: a pair counts when at least one side is a trigger and at
        /// least one side has a Rigidbody. Enter on the first step, then Stay on every step they overlap (the
        /// first one too, after Enter), Exit when they part. A collider that is destroyed, disabled or
        /// deactivated while inside gets no Exit, as in Unity.
        /// </summary>
        internal static void Simulate()
        {
            List<(Collider Collider, Bounds Bounds, Rigidbody Body)> live = Live();
            var current = new Dictionary<long, (Collider A, Collider B)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    (Collider a, Bounds boundsA, Rigidbody bodyA) = live[i];
                    (Collider b, Bounds boundsB, Rigidbody bodyB) = live[j];
                    if ((a.isTrigger || b.isTrigger) && (bodyA != null || bodyB != null) && !ReferenceEquals(bodyA, bodyB) &&
                        (bodyA == null || bodyA.detectCollisions) && (bodyB == null || bodyB.detectCollisions) &&
                        boundsA.Intersects(boundsB))
                    {
                        current[PairKey(a, b)] = (a, b);
                    }
                }
            }

            Dictionary<long, (Collider A, Collider B)> previous = s_pairs;
            s_pairs = current;
            foreach (KeyValuePair<long, (Collider A, Collider B)> pair in current)
            {
                if (!previous.ContainsKey(pair.Key))
                {
                    SendPair(pair.Value.A, pair.Value.B, "OnTriggerEnter");
                }
            }

            foreach (KeyValuePair<long, (Collider A, Collider B)> pair in previous)
            {
                if (!current.ContainsKey(pair.Key))
                {
                    SendPair(pair.Value.A, pair.Value.B, "OnTriggerExit");
                }
            }

            foreach ((Collider a, Collider b) in current.Values)
            {
                SendPair(a, b, "OnTriggerStay");
            }
        }

        private static long PairKey(Collider a, Collider b) => ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID();

        private static List<(Collider, Bounds, Rigidbody)> Live()
        {
            s_colliders.RemoveAll(c => c.IsDestroyed);
            var live = new List<(Collider, Bounds, Rigidbody)>();
            foreach (Collider collider in s_colliders)
            {
                if (collider.Participates)
                {
                    live.Add((collider, collider.bounds, collider.AttachedRigidbody));
                }
            }

            return live;
        }

        private static void SendPair(Collider a, Collider b, string message)
        {
            // Checked again per pair: an earlier message of this step may have switched one of them off.
            if (!a.Participates || !b.Participates)
            {
                return;
            }

            SendTo(a, b, message);
            SendTo(b, a, message);
        }

        /// <summary>
        /// To every MonoBehaviour on the collider's object and, if elsewhere, on its Rigidbody's object;
        /// disabled behaviours get trigger messages too, as in Unity.
        /// </summary>
        private static void SendTo(Collider receiver, Collider other, string message)
        {
            Rigidbody body = receiver.AttachedRigidbody;
            GameObject own = receiver.gameObject;
            SendToObject(own, other, message);
            if (body != null && body.gameObject != own)
            {
                SendToObject(body.gameObject, other, message);
            }
        }

        private static void SendToObject(GameObject target, Collider other, string message)
        {
            foreach (Component component in target.Components.ToArray())
            {
                if (component is MonoBehaviour behaviour && !behaviour.IsDestroyed && target.activeInHierarchy)
                {
                    EngineLoop.Send(behaviour, message, other);
                }
            }
        }

        #region Queries

        private static bool Accepts(Collider collider, int layerMask, QueryTriggerInteraction query) =>
            collider.Participates && ((1 << collider.gameObject.layer) & layerMask) != 0 &&
            !(collider.isTrigger && query == QueryTriggerInteraction.Ignore);

        /// <summary>
        /// Every collider the ray enters within maxDistance, in registration order (Unity doesn't sort these
        /// either). A collider the ray starts inside is not hit, as in Unity.
        /// </summary>
        private static List<RaycastHit> RayHits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f)
            {
                return hits;
            }

            direction = direction.normalized;
            s_colliders.RemoveAll(c => c.IsDestroyed);
            foreach (Collider collider in s_colliders.ToArray())
            {
                if (Accepts(collider, layerMask, query) &&
                    IntersectRay(collider.bounds, origin, direction, out float distance, out Vector3 normal) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { Collider = collider, point = origin + direction * distance, normal = normal, distance = distance });
                }
            }

            return hits;
        }

        // Slab test; the normal is the face of the box the ray comes in through.
        private static bool IntersectRay(Bounds bounds, Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (bounds.Contains(origin))
            {
                return false;
            }

            Vector3 lo = bounds.min, hi = bounds.max;
            float tMin = 0f, tMax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(direction[i]) < 1e-9f)
                {
                    if (origin[i] < lo[i] || origin[i] > hi[i])
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (lo[i] - origin[i]) / direction[i];
                float t2 = (hi[i] - origin[i]) / direction[i];
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }

                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                }

                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }

            if (axis < 0)
            {
                return false;
            }

            normal[axis] = direction[axis] > 0f ? -1f : 1f;
            distance = tMin;
            return true;
        }

        private static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default;
            if (hits.Count == 0)
            {
                return false;
            }

            hitInfo = hits[0];
            foreach (RaycastHit hit in hits)
            {
                if (hit.distance < hitInfo.distance)
                {
                    hitInfo = hit;
                }
            }

            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) =>
            Nearest(RayHits(origin, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) =>
            Raycast(origin, direction, out hitInfo, distance, layerMask, QueryTriggerInteraction.UseGlobal);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) =>
            RayHits(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) =>
            Fill(RayHits(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction), results);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Raycast(start, end - start, out _, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) =>
            OverlapCapsuleNonAlloc(position, position, radius, results, layerMask, queryTriggerInteraction);

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) =>
            Fill(Overlapping(layerMask, queryTriggerInteraction, bounds => SegmentDistance(bounds, point0, point1) <= radius), results);

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Overlapping(mask, queryTriggerInteraction, bounds => BoxIntersects(bounds, center, halfExtents, orientation)), results);

        private static int Fill<T>(List<T> found, T[] results)
        {
            int count = Math.Min(found.Count, results.Length);
            for (int i = 0; i < count; i++)
            {
                results[i] = found[i];
            }

            return count;
        }

        private static List<Collider> Overlapping(int layerMask, QueryTriggerInteraction query, Func<Bounds, bool> test)
        {
            s_colliders.RemoveAll(c => c.IsDestroyed);
            var found = new List<Collider>();
            foreach (Collider collider in s_colliders.ToArray())
            {
                if (Accepts(collider, layerMask, query) && test(collider.bounds))
                {
                    found.Add(collider);
                }
            }

            return found;
        }

        /// <summary>
        /// Distance between a segment and a box, by alternating closest points (both are convex, so this
        /// converges; a handful of rounds is plenty at game scales).
        /// </summary>
        private static float SegmentDistance(Bounds bounds, Vector3 a, Vector3 b)
        {
            Vector3 onSegment = ClosestOnSegment(a, b, bounds.center);
            Vector3 onBox = bounds.ClosestPoint(onSegment);
            for (int i = 0; i < 16; i++)
            {
                onSegment = ClosestOnSegment(a, b, onBox);
                onBox = bounds.ClosestPoint(onSegment);
            }

            return (onSegment - onBox).magnitude;
        }

        private static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 point)
        {
            Vector3 ab = b - a;
            float lengthSquared = ab.sqrMagnitude;
            if (lengthSquared < 1e-12f)
            {
                return a;
            }

            return a + ab * Mathf.Clamp01(Vector3.Dot(point - a, ab) / lengthSquared);
        }

        /// <summary>
        /// An oriented box against an axis-aligned one, by separating axes (the three world axes, the box's
        /// three, and their nine cross products).
        /// </summary>
        private static bool BoxIntersects(Bounds bounds, Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Vector3[] boxAxes = { orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward };
            Vector3[] worldAxes = { Vector3.right, Vector3.up, Vector3.forward };
            Vector3 offset = bounds.center - center;
            Vector3 extents = bounds.extents;

            bool Separated(Vector3 axis)
            {
                if (axis.sqrMagnitude < 1e-10f)
                {
                    return false;
                }

                float boxRadius = 0f;
                for (int i = 0; i < 3; i++)
                {
                    boxRadius += Math.Abs(halfExtents[i]) * Math.Abs(Vector3.Dot(boxAxes[i], axis));
                }

                float boundsRadius = extents.x * Math.Abs(axis.x) + extents.y * Math.Abs(axis.y) + extents.z * Math.Abs(axis.z);
                return Math.Abs(Vector3.Dot(offset, axis)) > boxRadius + boundsRadius;
            }

            foreach (Vector3 axis in worldAxes)
            {
                if (Separated(axis))
                {
                    return false;
                }
            }

            foreach (Vector3 boxAxis in boxAxes)
            {
                if (Separated(boxAxis))
                {
                    return false;
                }

                foreach (Vector3 worldAxis in worldAxes)
                {
                    if (Separated(Vector3.Cross(boxAxis, worldAxis)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion
    }
}
