/*
 * Pushes character controllers apart horizontally during the KCC kinematic velocity stage. Execute
 * gathers nearby KCCs with a capsule overlap, filters them by actor kind, orders them by network
 * object ID and hands each to ResolveContact. ResolveContact runs a swept circle test from the
 * previous tick to this one, falling back to the current overlap, to choose a push direction.
 * ApplyContactResponse then removes inward kinematic velocity and adds outward dynamic velocity.
 * The hash set, list and collider buffer are reused and cleared at the start of each call.
 */
using System;
using System.Collections.Generic;
using Fusion;
using Fusion.Addons.KCC;
using Bralezo.Scripts.CharacterController.NPC;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
    [DisallowMultipleComponent]
    public sealed class KCCActorCollisionProcessor : KCCProcessor, ISetKinematicVelocity
    {
        [SerializeField] private LayerMask _actorLayers = ~0;
        /// <summary>
        /// Extra distance beyond the touching radii at which an overlapping pair still gets a
        /// response. It also widens the overlap query.
        /// </summary>
        [SerializeField, Min(0f)] private float _contactPadding = 0.35f;
        /// <summary>
        /// Added to the overlap query radius, so actors that may meet within this tick are still
        /// gathered.
        /// </summary>
        [SerializeField, Min(0f)] private float _maximumSweepDistance = 0.6f;
        /// <summary>
        /// Gap kept between the two capsules on top of both radii.
        /// </summary>
        [SerializeField, Min(0f)] private float _separationSkin = 0.02f;
        [SerializeField, Range(0f, 2f)] private float _separationStrength = 0.75f;
        /// <summary>
        /// Fraction of the closing speed turned into outward speed. It is further scaled by the 0.5
        /// share each side receives.
        /// </summary>
        [SerializeField, Range(0f, 2f)] private float _approachVelocityTransfer = 0.9f;
        [SerializeField, Min(0f)] private float _maximumSeparationSpeed = 12f;
        /// <summary>
        /// Size of the collider buffer. OverlapCapsuleNonAlloc drops any overlaps beyond it.
        /// </summary>
        [SerializeField, Range(8, 64)] private int _overlapCapacity = 24;

        /// <summary>
        /// Instance IDs of KCCs already seen in this call, so an actor with several colliders is
        /// handled only once.
        /// </summary>
        private readonly HashSet<int> _processedActors = new();
        private readonly List<KCC> _contactActors = new();

        private Collider[] _overlapBuffer;

        /// <summary>
        /// One below EnvironmentProcessor's default priority, which ranks this processor just
        /// beneath it.
        /// </summary>
        public override float GetPriority(KCC kcc)
        {
            return EnvironmentProcessor.DefaultPriority - 1f;
        }

        private void Awake()
        {
            EnsureOverlapBuffer();
        }

        void IKCCStage<ISetKinematicVelocity>.Execute(ISetKinematicVelocity stage, KCC kcc, KCCData data)
        {
            // Runs only in fixed update, and only on peers with state or input authority, so
            // proxies are never pushed locally.
            if (kcc.IsInFixedUpdate == false || kcc.Collider == null)
                return;

            if (kcc.HasStateAuthority == false && kcc.HasInputAuthority == false)
                return;

            var actorController = kcc.GetComponent<ActorController>();

            EnsureOverlapBuffer();

            _processedActors.Clear();
            _contactActors.Clear();

            // Radius is floored at 0.01 and height at twice the radius, so the capsule's top
            // sphere never sits below its bottom one.
            var actorRadius = Mathf.Max(0.01f, kcc.Settings.Radius);
            var actorHeight = Mathf.Max(actorRadius * 2f, kcc.Settings.Height);
            var actorPosition = data.TargetPosition;
            var actorBottom = actorPosition + Vector3.up * actorRadius;
            var actorTop = actorPosition + Vector3.up * (actorHeight - actorRadius);

            // The query radius is the actor's radius plus padding plus sweep distance. With radius
            // 0.4 and the defaults that is 0.4 + 0.35 + 0.6 = 1.35.
            var overlapCount = Physics.OverlapCapsuleNonAlloc(
                actorBottom,
                actorTop,
                actorRadius + _contactPadding + _maximumSweepDistance,
                _overlapBuffer,
                _actorLayers,
                QueryTriggerInteraction.Ignore
            );

            for (int i = 0; i < overlapCount; i++)
            {
                var collider = _overlapBuffer[i];

                // Skips the actor's own colliders, including those on child objects.
                if (collider == null || collider.transform.IsChildOf(kcc.transform))
                    continue;

                var otherKCC = collider.GetComponentInParent<KCC>();

                if (otherKCC == null || otherKCC == kcc || otherKCC.IsActive == false)
                    continue;

                if (_processedActors.Add(otherKCC.GetInstanceID()) == false)
                    continue;

                if (IsValidCollisionPair(actorController, otherKCC) == false)
                    continue;

                _contactActors.Add(otherKCC);
            }

            // Sorting by network object ID gives every peer the same resolution order.
            _contactActors.Sort(CompareNetworkObjectIds);

            for (int i = 0; i < _contactActors.Count; i++)
            {
                var otherKCC = _contactActors[i];

                // When this peer holds state authority over both actors, only the one with the
                // lower ID resolves the pair. ResolveContact then pushes both, so each pair is
                // handled once.
                if (kcc.HasStateAuthority && otherKCC.HasStateAuthority && kcc.Object.Id.Raw > otherKCC.Object.Id.Raw)
                    continue;

                ResolveContact(kcc, data, otherKCC);
            }
        }

        /// <summary>
        /// Players never push players, and NPCs always push NPCs. A player and NPC pair collides
        /// only while that NPC's locomotion reports IsBusy. Any other pairing, including an actor
        /// without an ActorController, gives no contact.
        /// </summary>
        private bool IsValidCollisionPair(ActorController actorController, KCC otherKcc)
        {
            var otherActorController = otherKcc.GetComponent<ActorController>();

            if (actorController is PlayerActor && otherActorController is PlayerActor)
                return false;

            if (actorController is NpcActor && otherActorController is NpcActor)
                return true;

            if (actorController is NpcActor npcActor)
                return npcActor.Locomotion.IsBusy;

            if (otherActorController is NpcActor otherNpcActor)
                return otherNpcActor.Locomotion.IsBusy;

            return false;
        }

        private static int CompareNetworkObjectIds(KCC first, KCC second)
        {
            return first.Object.Id.Raw.CompareTo(second.Object.Id.Raw);
        }

        private void ResolveContact(KCC kcc, KCCData data, KCC otherKCC)
        {
            var otherData = otherKCC.FixedData;

            if (otherData == null)
                return;

            var actorPosition = data.TargetPosition;
            var otherPosition = otherData.TargetPosition;
            var currentHorizontalOffset = Flatten(actorPosition - otherPosition);
            var currentSeparation = currentHorizontalOffset.magnitude;
            var actorRadius = Mathf.Max(0.01f, kcc.Settings.Radius);
            var otherRadius = Mathf.Max(0.01f, otherKCC.Settings.Radius);
            // With radii 0.4 and 0.4 the pair must stay 0.82 apart. With the default padding,
            // contact is still handled out to 1.17.
            var minimumSeparation = actorRadius + otherRadius + _separationSkin;
            var detectionSeparation = minimumSeparation + _contactPadding;

            var actorVelocity = Flatten(data.KinematicVelocity + data.DynamicVelocity);
            var otherVelocity = Flatten(otherData.KinematicVelocity + otherData.DynamicVelocity);
            // Despite the name, this is the relative horizontal displacement over one tick:
            // velocity times DeltaTime.
            var relativeVelocity = (actorVelocity - otherVelocity) * Mathf.Max(0.0001f, data.DeltaTime);
            var startHorizontalOffset = GetStartOffset(kcc, data, otherKCC, currentHorizontalOffset, relativeVelocity);

            var hasSweptContact = TryGetSweptContact(
                startHorizontalOffset,
                relativeVelocity,
                minimumSeparation,
                out var sweptNormal
            );

            // No response when the sweep found no crossing this tick and the actors are already
            // beyond the padded distance.
            if (hasSweptContact == false && currentSeparation >= detectionSeparation)
                return;

            var outwardNormal = hasSweptContact
                ? sweptNormal
                : GetStableOverlapNormal(startHorizontalOffset, currentHorizontalOffset, kcc, otherKCC);

            // outwardNormal points from the other actor toward this one, so a negative dot product
            // means they are closing. approachSpeed is that closing speed, or zero while they
            // separate.
            var approachSpeed = Mathf.Max(0f, -Vector3.Dot(actorVelocity - otherVelocity, outwardNormal));
            var contactDepth = Mathf.Max(0f, minimumSeparation - currentSeparation);

            ApplyContactResponse(data, outwardNormal, approachSpeed, contactDepth, 0.5f);

            // Only a peer with state authority over both actors writes the mirrored response into
            // the other's data. Otherwise each side pushes only itself.
            if (kcc.HasStateAuthority && otherKCC.HasStateAuthority)
                ApplyContactResponse(otherData, -outwardNormal, approachSpeed, contactDepth, 0.5f);
        }

        /// <summary>
        /// Uses the real horizontal offset recorded for both actors at the previous tick. Without
        /// that history, it estimates the offset by undoing this tick's relative displacement.
        /// </summary>
        private Vector3 GetStartOffset(
            KCC kcc,
            KCCData data,
            KCC otherKCC,
            Vector3 currentOffset,
            Vector3 relativeDelta)
        {
            var previousData = kcc.GetHistoryData(data.Tick - 1);
            var previousOtherData = otherKCC.GetHistoryData(data.Tick - 1);

            if (previousData != null && previousOtherData != null)
                return Flatten(previousData.TargetPosition - previousOtherData.TargetPosition);

            return currentOffset - relativeDelta;
        }

        /// <summary>
        /// Solves |startOffset + relativeDelta·t| = contactDistance for the first t between 0 and
        /// 1, the moment the moving circles first touch. It returns false when they start inside,
        /// don't move, or move apart. Example: start (2,0,0), delta (-2,0,0) and distance 1 give
        /// projection -4, discriminant 4, t = 0.5 and normal (1,0,0).
        /// </summary>
        private static bool TryGetSweptContact(
            Vector3 startOffset,
            Vector3 relativeDelta,
            float contactDistance,
            out Vector3 normal)
        {
            normal = Vector3.zero;

            var startDistanceSquared = startOffset.sqrMagnitude;
            var contactDistanceSquared = contactDistance * contactDistance;

            if (startDistanceSquared <= contactDistanceSquared)
                return false;

            var relativeDistanceSquared = relativeDelta.sqrMagnitude;

            if (relativeDistanceSquared <= 0.000001f)
                return false;

            var projection = Vector3.Dot(startOffset, relativeDelta);

            if (projection >= 0f)
                return false;

            // This is a quarter of the usual quadratic discriminant, because projection is half
            // the linear coefficient.
            var discriminant = projection * projection -
                               relativeDistanceSquared * (startDistanceSquared - contactDistanceSquared);

            if (discriminant < 0f)
                return false;

            var contactT = (-projection - Mathf.Sqrt(discriminant)) / relativeDistanceSquared;

            if (contactT < 0f || contactT > 1f)
                return false;

            normal = startOffset + relativeDelta * contactT;

            if (normal.sqrMagnitude <= 0.000001f)
                return false;

            normal.Normalize();
            return true;
        }

        /// <summary>
        /// Picks a push direction for overlapping actors: the previous offset, else the current
        /// one. If both are zero, the network ID comparison gives the two actors opposite fixed
        /// axes, so exactly coincident actors still split apart.
        /// </summary>
        private Vector3 GetStableOverlapNormal(
            Vector3 startOffset,
            Vector3 currentOffset,
            KCC kcc,
            KCC otherKCC)
        {
            if (startOffset.sqrMagnitude > 0.000001f)
                return startOffset.normalized;

            if (currentOffset.sqrMagnitude > 0.000001f)
                return currentOffset.normalized;

            return kcc.Object.Id.Raw >= otherKCC.Object.Id.Raw
                ? Vector3.left
                : Vector3.right;
        }

        /// <summary>
        /// Removes the part of KinematicVelocity that drives this actor into the other. The target
        /// outward speed is depth over DeltaTime times _separationStrength, plus approach speed
        /// times _approachVelocityTransfer times the share, capped at _maximumSeparationSpeed.
        /// Dynamic velocity is raised only enough to reach that speed and is never lowered.
        /// Example: depth 0.05 at 1/60 s gives 2.25 and approach 2 gives 0.9, so the target is
        /// 3.15; with 1 already outward, 2.15 is added.
        /// </summary>
        private void ApplyContactResponse(
            KCCData actorData,
            Vector3 outwardNormal,
            float approachSpeed,
            float contactDepth,
            float responseShare)
        {
            var kinematicInwardSpeed = Vector3.Dot(actorData.KinematicVelocity, outwardNormal);

            if (kinematicInwardSpeed < 0f)
                actorData.KinematicVelocity -= outwardNormal * kinematicInwardSpeed;

            var deltaTime = Mathf.Max(0.0001f, actorData.DeltaTime);
            var separationSpeed =
                contactDepth / deltaTime * _separationStrength +
                approachSpeed * _approachVelocityTransfer * responseShare;

            separationSpeed = Mathf.Min(separationSpeed, _maximumSeparationSpeed);

            var currentOutwardDynamicSpeed = Vector3.Dot(actorData.DynamicVelocity, outwardNormal);
            var resolvedOutwardDynamicSpeed = separationSpeed - currentOutwardDynamicSpeed;

            if (resolvedOutwardDynamicSpeed > 0f)
                actorData.DynamicVelocity += outwardNormal * resolvedOutwardDynamicSpeed;
        }

        /// <summary>
        /// Drops the vertical component, so all contact maths stays horizontal.
        /// </summary>
        private static Vector3 Flatten(Vector3 value)
        {
            value.y = 0f;
            return value;
        }

        /// <summary>
        /// Reallocates only when the clamped capacity differs from the buffer length, so a changed
        /// _overlapCapacity takes effect on the next call.
        /// </summary>
        private void EnsureOverlapBuffer()
        {
            var capacity = Mathf.Clamp(_overlapCapacity, 8, 64);

            if (_overlapBuffer == null || _overlapBuffer.Length != capacity)
                _overlapBuffer = new Collider[capacity];
        }
    }
}
