/*
 * Runs an obsolete seat routine for a networked NPC as queued coroutines on a
 * CoroutineQueuePlayer. Sitting queues a walk to the seat and then the sit-down. Leaving queues
 * getting up and then a walk back to the seat's walk-to point. A state dictionary records which
 * phases have begun, and _currentSeat holds the seat in use.
 */
using System.Collections;
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters
{
	[System.Obsolete]
	public class NpcController : NetworkBehaviour
	{
		[SerializeField] private CoroutineQueuePlayer _coroutineQueuePlayer;
		[SerializeField] private Animator _animator;
		[SerializeField] private RuntimeAnimatorController _sittingDownAnimatorController;

		private Dictionary<PlayerStates, bool> _playerStates = new();

		private Seat _currentSeat;

		private NpcActor _actor;

		private void Awake()
		{
			// Every state starts with an entry, so the indexer writes elsewhere only ever update
			// known keys.
			_playerStates[PlayerStates.Sitting] = false;
			_playerStates[PlayerStates.Eating] = false;
			_playerStates[PlayerStates.Leaving] = false;
			_playerStates[PlayerStates.WalkingToSeat] = false;
			
			_actor = GetComponent<NpcActor>();
		}

		private void Start()
		{
		}

		public void SitDownAt(Table table)
		{
			// Nothing happens if the table has no free seat.
			if (table.TryGetAvailableSeat(out Seat seat))
			{
				MoveToAndSitDownAt(seat);
			}
		}

		public void MoveToAndSitDownAt(Seat seat)
		{
			_currentSeat = seat;
			_coroutineQueuePlayer.Play(MoveToInternal(seat, PlayerStates.WalkingToSeat))
				.Then(SitDownAtInternal(seat));
		}

		public void StopEating()
		{
			_playerStates[PlayerStates.Eating] = false;
		}

		public void Leave()
		{
			// The move's argument is read now, before GetUpFromSeat clears _currentSeat. The walk
			// still targets the old seat, and MoveToInternal stores that seat again.
			_coroutineQueuePlayer.Play(GetUpFromSeat(true))
				.Then(MoveToInternal(_currentSeat, PlayerStates.Leaving));

			// Set at once, before the queued coroutines have run.
			_playerStates[PlayerStates.Leaving] = true;
		}

		private IEnumerator MoveToInternal(Seat seat, PlayerStates stateToSet)
		{
			_currentSeat = seat;
			_playerStates[stateToSet] = true;

			_actor.MoveTo(seat.WalkToTransform);

			// Polls each frame until the actor reports that it has stopped.
			while (_actor.IsMoving)
			{
				yield return null;
			}

			Debug.Log("Movement finished");
		}

		private IEnumerator GetUpFromSeat(bool vacateSeat)
		{
			// With no seat there is nothing to get up from, and the routine ends at once.
			if (_currentSeat == null)
			{
				yield break;
			}
			
			if (vacateSeat)
			{
				_currentSeat = null;
			}

			yield return null;
		}

		private IEnumerator SitDownAtInternal(Seat seat)
		{
			_playerStates[PlayerStates.Sitting] = true;

			GetComponentInChildren<Animator>().runtimeAnimatorController = _sittingDownAnimatorController;
			
			// Set player position to seat
			TaskScheduler.ScheduleNetworkUpdate(() =>
			{
				_actor.TeleportTo(seat.SitDownTransform);
			});
			
			Debug.Log("Sit down stuff should be activated");

			yield return null;
		}
		
		private IEnumerator EatInternal()
		{
			// Start eating
			_playerStates[PlayerStates.Eating] = true;

			yield return null;
		}

		private IEnumerator PayInternal()
		{
			yield return null;
		}
		
		public void StopCurrentState()
		{
		}
		
		public void ClearCurrentSeat()
		{
			if (_currentSeat == null)
			{
				return;
			}
			
			_currentSeat = null;
		}
	}
}
