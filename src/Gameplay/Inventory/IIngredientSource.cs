/*
 * Reports the ingredient items and amounts a source can provide.
 */
namespace Bralezo.Scripts.Gameplay.Inventory
{
    public interface IIngredientSource
    {
        ItemAmount[] GetProvidableIngredients ();
    }
}
