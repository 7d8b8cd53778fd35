/*
 * Kills the actor on landing when its fastest downward speed during the fall was above _killSpeed.
 * Only the state authority runs this, and while the actor is not alive the tracking is reset each
 * tick.
 */
using Fusion;
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
	[NetworkBehaviourWeaved(0)]
	public class ActorFallDamage : ActorNetworkComponent
	{
		[SerializeField] private float _killSpeed = 20f;

		private bool _wasGrounded;
		private float _maxFallSpeed;

		public override void Spawned()
		{
			_wasGrounded = Actor.KCC.FixedData.IsGrounded;
		}

		public override void FixedUpdateNetwork()
		{
			if (!Object.HasStateAuthority)
				return;

			if (Actor.LifeStatus.LifeState != LifeState.Alive)
			{
				_maxFallSpeed = 0f;
				_wasGrounded = Actor.KCC.FixedData.IsGrounded;
				return;
			}

			var data = Actor.KCC.FixedData;

			// Always track the peak downward velocity while airborne
			Vector3 gravityDir = data.Gravity.sqrMagnitude > 0.001f
				? data.Gravity.normalized
				: Vector3.down;
			// Measures speed along gravity, and upward motion counts as 0. For example, gravity
			// (0,-20,0) and velocity (0,-25,0) give 25, which beats the default of 20 and kills.
			float downSpeed = Mathf.Max(0f, Vector3.Dot(data.DynamicVelocity, gravityDir));
			
			if (!data.IsGrounded)
			{
				_maxFallSpeed = Mathf.Max(_maxFallSpeed, downSpeed);
			}
			else if (!_wasGrounded)
			{
				// Just landed — apply damage based on peak fall speed this airtime
				ApplyFallDamage(_maxFallSpeed);
				_maxFallSpeed = 0f;
			}
			else
			{
				// Grounded, no landing event — reset
				_maxFallSpeed = 0f;
			}

			_wasGrounded = data.IsGrounded;
		}

		private void ApplyFallDamage(float impactSpeed)
		{
			// The check is strictly greater, so a peak of exactly _killSpeed survives.
			if (impactSpeed <= _killSpeed)
				return;
			
			Actor.LifeStatus.RequestLifeStateChange( Object, LifeState.Dead );
		}
	}
}
