/*
 * Registers itself with the game manager's ingredient sources while it exists, and reports each
 * configured ingredient as available in one fixed large amount. Registration happens in Start and
 * removal in OnDestroy, each only when a GameManager instance exists.
 */
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class BaseIngredientSource : MonoBehaviour, IIngredientSource
    {
        [SerializeField]
        private ItemData[] _ingredients;

        private void Start()
        {
            if (SingletonMonoBehaviour<GameManager>.Instance != null)
            {
                GameManager.IngredientSources.SourceAdded(this);
            }
        }

        private void OnDestroy()
        {
            if (SingletonMonoBehaviour<GameManager>.Instance != null)
            {
                GameManager.IngredientSources.SourceRemoved(this);
            }
        }

        public ItemAmount[] GetProvidableIngredients()
        {
            ItemAmount[] itemAmounts = new ItemAmount[_ingredients.Length];
            for (int i = 0; i < _ingredients.Length; i++)
            {
                ItemData ingredient = _ingredients[i];
                // Every entry gets the same amount, so an ingredient listed twice yields two
                // separate entries rather than one summed amount.
                itemAmounts[i] = new ItemAmount(ingredient, 99999);
            }
            return itemAmounts;
        }
    }
}
