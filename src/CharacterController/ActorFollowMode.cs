/*
 * Pins an actor to a followed Transform. On the state authority it disables the KCC, copies the
 * target's pose into networked properties each tick, and moves the KCC there. Render on every peer
 * then interpolates the transform between the two snapshots around the render time.
 */
using Fusion;
using Fusion.Addons.KCC;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
	[NetworkBehaviourWeaved(8)]
	public class ActorFollowMode : NetworkBehaviour
	{
		[SerializeField] private KCC _kcc;

		[Tooltip("Will set the actor position and rotation from this transform.")]
		public Transform TransformToFollow;

		[Networked] private bool IsActive { get; set; }
		[Networked] private Vector3 FollowPosition { get; set; }
		[Networked] private Quaternion FollowRotation { get; set; }

		private NetworkBehaviour.PropertyReader<Vector3> _positionReader;
		private NetworkBehaviour.PropertyReader<Quaternion> _rotationReader;

		public override void Spawned()
		{
			_positionReader = GetPropertyReader<Vector3>(nameof(FollowPosition));
			_rotationReader = GetPropertyReader<Quaternion>(nameof(FollowRotation));
		}

		private bool _isActive;
		
		/// <summary>
		/// Deferred until the KCC has spawned, and only the state authority applies it.
		/// </summary>
		public void SetActive( Transform target ) => _kcc.InvokeOnSpawn(kcc =>
		{
			if (!kcc.HasStateAuthority) return;
			
			TransformToFollow = target;
			SetActive( true );
		});
		
		public void SetActive(bool active) => _kcc.InvokeOnSpawn(kcc =>
		{
			if (!kcc.HasStateAuthority) return;
			
			// The KCC is switched off while following and switched back on when following stops.
			_kcc.SetActive(!active);
			_isActive = active;
			IsActive = active;
		});

		public override void FixedUpdateNetwork()
		{
			if (!_kcc.HasStateAuthority)
				return;

			// The networked flag is rewritten from the local one on each tick.
			IsActive = _isActive;
			if (!IsActive || TransformToFollow == null)
				return;

			FollowPosition = TransformToFollow.position;
			FollowRotation = TransformToFollow.rotation;

			_kcc.SetPosition(FollowPosition);
			_kcc.SetLookRotation(FollowRotation);
		}

		public override void Render()
		{
			if (!IsActive)
				return;

			// Alpha blends the poses: with alpha 0.25, the result lies a quarter of the way from
			// the older snapshot to the newer one.
			if (TryGetSnapshotsBuffers(out var from, out var to, out float alpha))
			{
				var (positionFrom, positionTo) = _positionReader.Read(from, to);
				var (rotationFrom, rotationTo) = _rotationReader.Read(from, to);

				_kcc.Transform.position = Vector3.Lerp(positionFrom, positionTo, alpha);
				_kcc.Transform.rotation = Quaternion.Slerp(rotationFrom, rotationTo, alpha);
			}
		}
	}
}
