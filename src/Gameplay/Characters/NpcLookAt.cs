/*
 * Points the head look-at of every NpcActor in the scene at a player. Toggling the same player a
 * second time clears the look-at. The current player is a plain field on this peer.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters
{
	using Fusion;

	public class NpcLookAt : NetworkBehaviour
	{
		private PlayerRef _currentLookAt;
		
		public void ToggleLookAtCurrentPlayer()
		{
			ToggleLookAtPlayer(Runner.LocalPlayer);
		}

		public void ToggleLookAtPlayer(PlayerRef player)
		{
			if (_currentLookAt == player)
			{
				ClearLookAt();
				return;
			}
			
			SetLookAt(player);
		}

		private void ClearLookAt()
		{
			// Default PlayerRef stands for "nobody", so the next toggle with any real player sets
			// a new target.
			_currentLookAt = default;
			AssignLookAtTarget(null);
		}
		
		private void SetLookAt(PlayerRef playerRef)
		{
			_currentLookAt = playerRef;
			
			PlayerActor playerActor = GameManager.Players.GetPlayer(playerRef);
			LookTarget lookTarget = playerActor.GetComponentInChildren<LookTarget>();
			// Uses the player's LookTarget point when there is one, and otherwise the player's
			// root transform.
			AssignLookAtTarget(lookTarget != null ? lookTarget.PrimaryLookTarget : playerActor.transform);
		}

		private void AssignLookAtTarget(Transform target)
		{
			// Includes inactive NPCs, so they already carry the target when enabled.
			foreach (NpcActor npc in FindObjectsByType<NpcActor>(FindObjectsInactive.Include))
			{
				npc.LookAtSource.SetLookAt(target, 0);
			}
		}
	}
}
