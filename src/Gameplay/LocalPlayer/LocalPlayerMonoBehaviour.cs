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

		/// <summary>
		/// Covers both orders: a player assigned before Awake runs the hook now, and one assigned
		/// later runs it through the event.
		/// </summary>
		private void Awake()
		{
			OnAwake();
			// The lambda is never unsubscribed, so it can fire after this object is destroyed.
			GameManager.Players.LocalPlayerAssigned += lp => OnLocalPlayerAssigned();
			if (GameManager.LocalPlayer != null)
				OnLocalPlayerAssigned();
			else if (_disableIfNoLocalPlayer)
				enabled = false;
		}

		protected virtual void OnAwake()
		{
			
		}
	}
}
