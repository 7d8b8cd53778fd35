/*
 * A serializable requirement entry made of a list of acceptable item types and an amount. ItemData
 * exposes only the first listed type, or null when the list is empty or missing.
 */
using System.Collections.Generic;
using UnityEngine;

 namespace Bralezo.Scripts
{
using Gameplay.Inventory;
[System.Serializable]
public class ItemAmount
{
	[SerializeField] private List<ItemData> _items = new List<ItemData>();
	[SerializeField] private int _amount;

	public IReadOnlyList<ItemData> Items => _items ?? (IReadOnlyList<ItemData>)System.Array.Empty<ItemData>();
	public ItemData ItemData => _items != null && _items.Count > 0 ? _items[0] : null;
	public int Amount => _amount;

	public ItemAmount(ItemData itemData, int amount)
	{
		_items = new List<ItemData> { itemData };
		_amount = amount;
	}
}
}
