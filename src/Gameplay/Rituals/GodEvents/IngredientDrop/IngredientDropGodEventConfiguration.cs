/*
 * An empty configuration type; the ingredient drop handler checks for this type to claim an event.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents.IngredientDrop
{
	[CreateAssetMenu(menuName = "Bralezo/Gods and Rituals/God Events/Ingredient Drop God Event")]
	public class IngredientDropGodEventConfiguration : GodEventConfiguration
	{

	}
}
