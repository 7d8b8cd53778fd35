/*
 * Makes an NPC sweep its gaze by moving a helper target along a LookAroundAnimation. On spawn it
 * claims the priority-500 look-at slot for that target and leaves it disabled. The state authority
 * starts and stops the sweep through networked properties: the animation id, the active flag and
 * the start tick. Render-change callbacks on every peer enable the slot and resolve the animation.
 * Render then places the target from the ticks elapsed, so all peers agree on the phase.
 */
using Fusion;
using Bralezo.Scripts.CharacterController.LookAt;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.NPC
{
    public class NpcLookAround : ActorNetworkComponent<NpcActor>
    {
        [Header("Movement")] [SerializeField] private Vector3 _localAxis = Vector3.right;
        [SerializeField] private float _lookatHeight = 1.4f;
        [SerializeField] private float _distance = 1f;

        [Tooltip("Number of complete back-and-forth cycles per second.")] [SerializeField]
        private float _frequency = 0.25f;

        [SerializeField] private LookAroundAnimation _fixedAnimation;

        [Header("Target")] [SerializeField] private Transform _target;

        [Networked, OnChangedRender(nameof(OnLookAroundAnimationChangedRender)), DrawIf(nameof(IsEditorWritable))]
        private ushort LookAroundAnimationId { get; set; }

        [Networked, OnChangedRender(nameof(OnIsLookAroundChangedRender)), DrawIf(nameof(IsEditorWritable)), UnityEngine.Scripting.Preserve]
        private bool IsLookingAround { get; set; } = false;

        [Networked, DrawIf(nameof(IsEditorWritable))]
        private int LookAroundStartTick { get; set; }

        private ILookAtSource _lookAtSource;
        private Vector3 _startLocalPosition;
        private Customer _customer;

        private float _animationTimeOffset;
        private LookAroundAnimation _animation;

        public override void Spawned()
        {
            _startLocalPosition = _target.localPosition;

            // Priority 500 outranks slots claimed through the default priority 0 of SetLookAt.
            _lookAtSource = Actor.LookAtSource.GetLookAtSource(500);
            _lookAtSource.Target = _target;
            _lookAtSource.IsEnabled = false;

            // Runs both change handlers once, so a peer that spawns late picks up the current
            // state.
            OnLookAroundAnimationChangedRender();
            OnIsLookAroundChangedRender();
        }

        public override void Render()
        {
            if (!IsLookingAround || _animation == null)
            {
                // While not looking around, the target sits at its rest position.
                _target.localPosition = _startLocalPosition;
                return;
            }

            // Example: started at tick 100, now tick 160, with DeltaTime 1/60, gives 1 s. With
            // Duration 4, t is 0.25.
            var elapsedTime = (Runner.Tick - LookAroundStartTick) * Runner.DeltaTime + _animationTimeOffset;
            var t = Mathf.Repeat(elapsedTime / _animation.Duration, 1.0f);
            var lookRotation = _animation.Evaluate(t);
            // Places the target at head height, _distance along the forward axis as rotated by the
            // animation.
            _target.localPosition = Vector3.up * _lookatHeight + lookRotation * Vector3.forward * _distance;
        }

        public void StartLookingAround()
        {
            StartLookingAround(_fixedAnimation);
        }

        public void StartLookingAround(LookAroundAnimation lookAroundAnimation)
        {
            // Only the state authority can start a sweep. Asking again for the animation already
            // running keeps the original start tick, so the sweep does not restart.
            if (!HasStateAuthority || IsLookingAround && lookAroundAnimation == _animation)
            {
                return;
            }

            LookAroundStartTick = Runner.Tick;
            IsLookingAround = true;
            // Assigned locally right away; other peers resolve it from the id in
            // OnLookAroundAnimationChangedRender.
            _animation = lookAroundAnimation;
            LookAroundAnimationId = lookAroundAnimation.ToNetworkResourceId();
        }

        public void StopLookingAround()
        {
            if (!HasStateAuthority)
            {
                return;
            }

            IsLookingAround = false;
        }

        private void OnLookAroundAnimationChangedRender()
        {
            _animation = GameManager.GetResource<LookAroundAnimation>(LookAroundAnimationId);
            Debug.Log("Look around animation: " + _animation?.name);
            _animationTimeOffset = GetTimeOffset(_animation);
        }

        private void OnIsLookAroundChangedRender()
        {
            _lookAtSource.IsEnabled = IsLookingAround;
        }

        private float GetTimeOffset(LookAroundAnimation lookAroundAnimation)
        {
            // Synchronized or missing animations start at phase zero on every actor.
            if (lookAroundAnimation == null || lookAroundAnimation.SynchronizeAcrossActors)
            {
                return 0.0f;
            }

            // Mixes the bits of the network object id into a repeatable pseudo-random value. Its
            // low 24 bits become a fraction in [0,1) of the duration. For example, 8388608 gives
            // 0.5, which is half the duration, so unsynchronized actors start at different phases.
            var v = Object.Id.Raw;
            v = (v ^ (v >> 16)) * 0x7feb352d;
            v = (v ^ (v >> 15)) * 0x846ca68b;
            v = v ^ (v >> 16);
            return (v & 0x00FFFFFF) / 16777216f * lookAroundAnimation.Duration;
        }
    }
}
