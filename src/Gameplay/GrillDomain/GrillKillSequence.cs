/*
 * Counts down a networked timer while the grill is burning with no fuel, and once the timer
 * reaches zero it asks for every player to die, with this object as the requester. In any other
 * state the timer resets to _timeUntilDeath, and nothing runs once the game is over. Only the
 * state authority writes the timer; KillSequenceTimeChanged fires on peers from the render
 * callback and once, silently, in Spawned.
 */
using System;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.ValueReferences;
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain
{
	/// <summary>
	/// triggers a kill sequence based on the furnaces state
	/// </summary>
	public class GrillKillSequence : NetworkBehaviour
	{
		#region configs

		[SerializeField] float _timeUntilDeath;

		#endregion

		#region properties

		[Networked, OnChangedRender(nameof(KillSequenceTimeChangedRender))] public float KillSequenceTime { get; private set; }
		/// <summary>
		/// Reaches the fuel through GameManager instead of a serialized reference.
		/// </summary>
		GrillFuel GrillFuel => GameManager.Grill.Fuel;

		#endregion

		#region Events

		public Action<KillSequenceTimeChangedArgs> KillSequenceTimeChanged;

		#endregion
		
		
		public override void Spawned()
		{
			KillSequenceTimeChanged?.Invoke(new KillSequenceTimeChangedArgs(KillSequenceTime, _timeUntilDeath, true));
		}

		public override void FixedUpdateNetwork()
		{
			if (!HasStateAuthority)
				return;
			
			if (GameManager.Instance.GameStateManager.CurrentGameState == GameStateManager.GameState.GameOver)
			{
				return;
			}

			// run the cool down timer if grill is empty with trolling check
			if (!GrillFuel.IsEmpty || !GrillFuel.IsBurning)
			{
				KillSequenceTime = _timeUntilDeath;
				return;
			}
			else
			{
				KillSequenceTime -= Runner.DeltaTime;
				// The value is clamped at zero; on later ticks while the grill stays empty and
				// burning it stays at zero and the death requests are sent again.
				if (KillSequenceTime <= 0.0f)
				{
					KillSequenceTime = 0.0f;
					foreach (var player in GameManager.Players.Players)
					{
						player.LifeStatus.RequestLifeStateChange(Object, LifeState.Dead);
					}
				}
			}
		}

		void KillSequenceTimeChangedRender()
		{
			KillSequenceTimeChanged?.Invoke(new KillSequenceTimeChangedArgs(KillSequenceTime, _timeUntilDeath, false));
		}
	}
}
