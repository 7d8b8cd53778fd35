/*
 * Shows the police hint popup whenever an NPC in the police suspicion group is added, listening
 * only while enabled.
 */
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Menus.Popups;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.LocalPlayer.UI
{
	public class LocalPlayerHints : MonoBehaviour
	{
		[SerializeField] private PopupMessage _policeHint;

		private void OnEnable()
		{
			GameManager.NpcActors.NpcAdded += OnNpcAdded;
		}
		
		private void OnDisable()
		{
			GameManager.NpcActors.NpcAdded -= OnNpcAdded;
		}

		private void OnNpcAdded(Bralezo.Scripts.CharacterController.NPC.NpcActor npc)
		{
			Debug.Log($"NPC added: {npc}");
			// Every added NPC is logged; other groups show nothing.
			if (npc.Suspicion.SuspicionProfileGroup == SuspicionProfileGroup.Police)
			{
				_policeHint.Show();
				return;
			}
			
		}
	}
}
