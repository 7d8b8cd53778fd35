/*
 * Supplies a serialized cooldown length in seconds that the use ability reads when an item use
 * stops.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations
{
	public class ItemUseCooldown : MonoBehaviour, IItemUseCooldown
	{
		[SerializeField]
		private float _cooldownDuration;
		public float CooldownInSeconds => _cooldownDuration;
	}
}
