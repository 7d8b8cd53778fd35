/*
 * Decides whether an item is allowed by checking, in order, the explicit allow list, the explicit
 * deny list, the denied tags, the accept-all switch and finally the allowed tags.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

 namespace Bralezo.Scripts
{
[System.Serializable]
public class ItemFilter
{
	[SerializeField] private List<ItemData> _acceptableItems = new();
	[SerializeField] private List<ItemData> _deniedItems = new();
	[SerializeField] private bool _acceptsAllItemsByDefault;
	[SerializeField] private ItemTag _acceptableItemTags;
	[SerializeField] private ItemTag _deniedItemTags;

	public List<ItemData> GetAcceptableItems() => _acceptableItems;


	public bool AcceptsItem(Item item)
	{
		if (!item.IsValidUnityObject()) return false;
		return AcceptsItem(item.Data);
	}

	public bool AcceptsItem(ItemData item)
	{
		if (!item.IsValidUnityObject()) return false;
		// The allow list is checked first, so an item in both lists, or a listed item carrying a
		// denied tag, is still accepted.
		if (_acceptableItems.Contains(item)) return true;
		if (_deniedItems.Contains(item)) return false;
		if (item.HasTag(_deniedItemTags)) return false;

		if (_acceptsAllItemsByDefault) return true;

		return item.HasTag(_acceptableItemTags);
	}

	public bool TryGetAcceptableItem(List<Item> items, out Item item)
	{
		// Returns the first accepted item in list order, or null with false when none qualifies.
		foreach (var itemToEvaluate in items)
		{
			if (AcceptsItem(itemToEvaluate))
			{
				item = itemToEvaluate;
				return true;
			}
		}

		item = null;
		return false;
	}
}
}
