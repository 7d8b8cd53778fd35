/*
 * Resets the world rotation every frame, so the object never turns with its parent.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents.Mist
{
	public class MistEffectRotationLocker : MonoBehaviour
	{
		private void Update()
		{
			transform.rotation = Quaternion.identity;
		}
	}
}
