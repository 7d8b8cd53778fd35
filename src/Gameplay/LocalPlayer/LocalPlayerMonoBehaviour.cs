/*
 * Base class for components that need the local player. On Awake it runs the subclass hook,
 * subscribes to later player assignments and calls OnLocalPlayerAssigned at once if a player
 * already exists. Without a player it can optionally stay disabled until one arrives.
 */
using Bralezo.Scripts.CharacterController;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.LocalPlayer
{
	public abstract class LocalPlayerMonoBehaviour : MonoBehaviour
	{
		[SerializeField] private bool _disableIfNoLocalPlayer;
		
		protected abstract     void         OnLocalPlayerAssigned();
		protected              bool         IsLocalPlayerAssigned => LocalPlayer != null;
		protected              PlayerActor  LocalPlayer           => GameManager.LocalPlayer;

		private void Awake()
		{
			OnAwake();
			// Unsubscribed in OnDestroy so the handler cannot fire after this object is destroyed.
			GameManager.Players.LocalPlayerAssigned += HandleLocalPlayerAssigned;
			// Covers a player assigned before this object woke; later assignments arrive through
			// the event.
			if (GameManager.LocalPlayer != null)
				OnLocalPlayerAssigned();
			else if (_disableIfNoLocalPlayer)
				enabled = false;
		}

		private void OnDestroy()
		{
			// Skips unsubscribing once the GameManager no longer exists.
			if (GameManager.HasInstance)
				GameManager.Players.LocalPlayerAssigned -= HandleLocalPlayerAssigned;
		}

		private void HandleLocalPlayerAssigned(PlayerActor player)
		{
			OnLocalPlayerAssigned();
		}

		protected virtual void OnAwake()
		{
			
		}
	}
}
