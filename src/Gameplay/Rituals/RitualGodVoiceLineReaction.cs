/*
 * Ritual events a god voice line can react to.
 */
namespace Bralezo.Scripts.Gameplay.Rituals {
    public enum RitualGodVoiceLineReaction
	{
		Vote,
		Unvote,
		RitualSelected,
		IngredientAdded,
		IngredientRemoved
	}
}
