/*
 * A networked blood decal that can be cleaned. The state authority accumulates a synced cleaned
 * fraction from 0 to 1. Render interpolates that value and fades the decal. Reaching 1 starts a
 * fade-out, after which the authority despawns the object. On spawn the decal grows from near-zero
 * size by tween, and the collider stays off until Spawned and goes off again once fading starts.
 * It also reports itself as a detectable, suspicious object with an approach point. On despawn it
 * leaves the manager's suspicious objects and publishes a despawn event.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Health.Blood;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;
using GodspearP.GTween;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Bralezo.Scripts
{
    [RequireComponent(typeof(PlaceObjectOnGround))]
    public class CleanableBlood : NetworkBehaviour, ICleanable, IDetectableObject, IUnityObject, ISpawnAware, ISuspiciousObject
    {
        /// <summary>
        /// While cleaning, fadeFactor goes linearly from 1 down to this value; the disappear tween
        /// then takes it from here to 0.
        /// </summary>
        private const float FullyCleanedFadeFactor = 0.55f;
        
        [SerializeField]
        private Collider _collider;
        [SerializeField]
        private DecalProjector _decal;
        [SerializeField]
        private LeanTweenData _appearAnimation;
        [SerializeField, Min(0f)]
        private float _disappearDuration = 0.5f;
        [SerializeField]
        private float _approachDistance = 1.5f;
        [SerializeField]
        [Tooltip("From what distance could this be identified as suspicious?")]
        private float _maxDetectionDistance = 8f;

        [SerializeField]
        private LookTarget _lookTarget;
        [SerializeField]
        private SuspicionProfile _suspicionProfile;

        public bool IsSpawned { get; private set; }
        public float DisplayedAmountCleaned => _visualAmountCleaned;
        /// <summary>
        /// Cleaning stops once the synced amount reaches 1 or the fade-out has begun, whichever
        /// comes first.
        /// </summary>
        public bool CanBeCleaned => AmountCleaned < 1 && !_isDisappearing;

        [Networked]
        private float AmountCleaned { get; set; }

        float ICleanable.AmountCleaned => AmountCleaned;

        /// <summary>
        /// Assigned only when this peer has state authority; FixedUpdateNetwork pins the transform
        /// to it every tick.
        /// </summary>
        private Vector3 _groundedPosition;
        private int _appearTweenid;
        private int _disappearTweenId;
        private bool _isDisappearing;
        /// <summary>
        /// Highest cleaned fraction rendered so far; it only ever increases, so interpolation
        /// cannot make the decal darken again.
        /// </summary>
        private float _visualAmountCleaned;
        private PropertyReader<float> _amountCleanedReader;

        public NetworkBehaviourId NetworkBehaviourId => Id;
        public int DetectionPriority => 50;
        public LookTarget LookTarget => _lookTarget;
        public Transform Transform => transform;

        /// <summary>
        /// Until Spawned runs the appear tween, the collider is off and the decal is shrunk to
        /// 0.001 in width and height, with depth kept.
        /// </summary>
        private void Awake()
        {
            _collider.enabled = false;
            _decal.size = new Vector3(0.001f, 0.001f, _decal.size.z);
        }

        public override void Spawned()
        {
            // Render needs this reader to pull AmountCleaned out of the interpolation snapshot
            // buffers.
            _amountCleanedReader = GetPropertyReader<float>(nameof(AmountCleaned));
            if (HasStateAuthority)
            {
                _groundedPosition = GetComponent<PlaceObjectOnGround>().GetPositionOnGround();
            }

            _collider.enabled = true;
            _isDisappearing = false;
            // Resetting the visual amount to the synced value lets a re-spawned object start from
            // its networked state instead of an older, higher local value.
            _visualAmountCleaned = AmountCleaned;
            LeanTween.cancel(_disappearTweenId);
            UpdateCleaningVisuals(AmountCleaned);

            LeanTween.cancel(_appearTweenid);
            LeanTween.cancel(_disappearTweenId);
            // Scales decal width and height from 0.001 to 1 over the configured duration, with
            // further tween settings taken from _appearAnimation; depth is left unchanged.
            _appearTweenid = LeanTween.value(gameObject, 0.001f, 1, _appearAnimation.Duration)
                .setData(_appearAnimation)
                .setOnUpdate(value =>
                {
                    _decal.size = new Vector3(value, value, _decal.size.z);
                })
                .id;
            IsSpawned = true;
        }

        /// <summary>
        /// Cancelling both tweens stops their callbacks after despawn, including the one that would
        /// despawn the object on fade completion.
        /// </summary>
        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            IsSpawned = false;
            LeanTween.cancel(_appearTweenid);
            LeanTween.cancel(_disappearTweenId);
            if (GameManager.HasInstance)
            {
                GameManager.SuspiciousObjects.Remove(this);
            }
            Gameplay.GameEvents.NetworkObjectDespawned.Publish(Object);
        }

        public void Clean(float amountToAdd)
        {
            // Only the state authority writes; non-positive amounts are ignored, as are fully
            // cleaned or fading puddles.
            if (!HasStateAuthority || amountToAdd <= 0f || !CanBeCleaned)
            {
                return;
            }

            // Clamped at 1; for example, 0.8 plus 0.3 stores 1, not 1.1.
            AmountCleaned = Mathf.Min(1, AmountCleaned + amountToAdd);
        }

        public bool CanBeDetectedBy(ActorController actor)
        {
            return true;
        }


        public bool IsSuspicious(SuspicionProfileGroup group, out SuspicionProfile profile)
        {
            profile = _suspicionProfile;
            // Suspicious only when a profile is assigned and that profile is flagged suspicious;
            // the group argument is not used.
            return profile is { IsSuspicious: true };
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            contextInfo.IsVisible = true;
            contextInfo.DisplayName = "Blood puddle";
            contextInfo.SuspicionProfile = _suspicionProfile;
            contextInfo.HighlightMode = DetectableHighlightMode.Bad;
        }

        public override void FixedUpdateNetwork()
        {
            // Stay on the grounded position
            transform.position = _groundedPosition;
        }

        public override void Render()
        {
            // Falls back to the current networked value when no snapshot pair is available.
            float networkAmountCleaned = AmountCleaned;
            if (TryGetSnapshotsBuffers(out NetworkBehaviourBuffer from, out NetworkBehaviourBuffer to, out float alpha))
            {
                (float fromAmountCleaned, float toAmountCleaned) = _amountCleanedReader.Read(from, to);
                // Blends between snapshots by alpha; for example, from 0.2 to 0.6 at alpha 0.5
                // gives 0.4.
                networkAmountCleaned = Mathf.Lerp(fromAmountCleaned, toAmountCleaned, alpha);
            }

            UpdateCleaningVisuals(networkAmountCleaned);
        }

        private void UpdateCleaningVisuals(float amountCleaned)
        {
            // Local state can run ahead of the snapshot while we keep cleaning, so never let render lag back behind it.
            _visualAmountCleaned = Mathf.Max(_visualAmountCleaned, amountCleaned);

            // Once fading out, the disappear tween owns fadeFactor, so cleaning progress no longer
            // writes it.
            if (_isDisappearing)
            {
                return;
            }

            if (_visualAmountCleaned >= 1f)
            {
                _decal.fadeFactor = FullyCleanedFadeFactor;
                BeginDisappearing();
                return;
            }

            // For example, cleaned 0 gives 1, 0.5 gives 0.775, and values just under 1 approach
            // 0.55.
            _decal.fadeFactor = Mathf.Lerp(1f, FullyCleanedFadeFactor, _visualAmountCleaned);
        }

        private void BeginDisappearing()
        {
            if (_isDisappearing)
            {
                return;
            }

            _isDisappearing = true;
            // Disabling the collider when fading starts keeps physics queries from finding the
            // blood while it fades.
            _collider.enabled = false;

            LeanTween.cancel(_disappearTweenId);
            // Every peer runs its own fade from the current fadeFactor to 0. On completion, only
            // the state authority despawns the object, and only if it is still valid.
            _disappearTweenId = LeanTween.value(gameObject, _decal.fadeFactor, 0f, _disappearDuration)
                .setOnUpdate(value => _decal.fadeFactor = value)
                .setOnComplete(() =>
                {
                    if (HasStateAuthority && Object.IsValid)
                    {
                        Runner.Despawn(Object);
                    }
                })
                .id;
        }

        public void GetApproachPoint(ActorController actor, out Vector3 position, out float approachDistance)
        {
            // The approach target is the puddle's own position, whichever actor asks.
            position = transform.position;
            approachDistance = _approachDistance;
        }

        public float GetNormalizedSuspicionDistance(float distance)
        {
            // For example, 4 with a maximum of 8 gives 0.5, and any distance of 8 or more gives 1.
            return Mathf.Clamp01(distance / _maxDetectionDistance);
        }
    }
}
