/*
 * Keeps a life-state listener bound to the local player while enabled, and rebinds it whenever a
 * new local player is assigned.
 */
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.LocalPlayer
{
	public class LocalPlayerLifeStateListener : LocalPlayerMonoBehaviour
	{
		[SerializeField]
		private LifeStateListener _listener = new();
		protected override void OnLocalPlayerAssigned()
		{
			if (!isActiveAndEnabled) return;
			// Deactivating first drops the earlier binding before the new player is attached.
			_listener.Deactivate();
			_listener.Activate(LocalPlayer);
		}

		private void OnEnable()
		{
			_listener.Activate(LocalPlayer);
		}

		private void OnDisable()
		{
			_listener.Deactivate();
		}
	}
}
