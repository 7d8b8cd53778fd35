/*
 * Runs an event that opens one of several drop areas and succeeds once the required item lies in
 * it. All areas start hidden. Initializing picks a free area and stores its index, together with
 * the requirement, in a networked dictionary keyed by event id, so every peer finds the same area.
 * Each fixed update counts the matching items in that area. Rendering shows the area only while
 * the event is Running, and removal hides it and frees its slot.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents.IngredientDrop
{
	public class IngredientDropGodEventHandler : BaseGodEventHandler
	{
		public struct IngredientRequirementsNetworkData : INetworkStruct
		{
			public int ItemDropAreaId;
			/// <summary>
			/// The one item the event asks for, held as a plain field: a collection inside a struct
			/// gets no storage of its own.
			/// </summary>
			public NetworkedRitualItem Requirement;
		}

		[SerializeField] private List<ItemPutDownLocation> _dropAreas;
		[SerializeField] private ItemData _itemToDrop;

		/// <summary>
		/// At most ten events can hold an entry at once; the area index stored here is what marks
		/// an area as taken.
		/// </summary>
		[Networked, Capacity(10)]
		private NetworkDictionary<ushort, IngredientRequirementsNetworkData> Registered { get; }

		private void Awake()
		{
			// Hidden areas count as free, so every area must begin inactive.
			foreach (var area in _dropAreas)
			{
				area.gameObject.SetActive(false);
			}
		}

		protected override bool CanInitializeGodEvent(Scripts.Utils.Gods god, GodEventConfiguration eventConfiguration)
		{
			// An area counts as free while its GameObject is inactive and no event holds it; when
			// all areas are taken the event cannot start here.
			return eventConfiguration is IngredientDropGodEventConfiguration && GetAvailableDropArea() != null;
		}

		protected override bool InitializeGodEvent(RuntimeGodEvent godEvent)
		{
			Debug.Log("Allocating a drop zone for god event");
			var area = GetAvailableDropArea();
			var requirements = new IngredientRequirementsNetworkData
			{
				ItemDropAreaId = _dropAreas.IndexOf(area),
				Requirement = new NetworkedRitualItem(_itemToDrop, 1),
			};
			Registered.Set(godEvent.EventId, requirements);
			return true;
		}

		protected override bool LoadGodEvent(RuntimeGodEvent godEvent)
		{
			if (Registered.ContainsKey(godEvent.EventId))
			{
				Debug.Log($"Found local data for godEvent: {godEvent.EventConfiguration.name}");
				return true;
			}

			return false;
		}

		private ItemPutDownLocation GetAvailableDropArea()
		{
			return _dropAreas.FirstOrDefault(a => !a.gameObject.activeSelf && !IsDropAreaRegistered(_dropAreas.IndexOf(a)));
		}

		private bool IsDropAreaRegistered(int areaId)
		{
			foreach (var entry in Registered)
			{
				if (entry.Value.ItemDropAreaId == areaId) return true;
			}

			return false;
		}

		public override void OnFixedUpdate(RuntimeGodEvent godEvent, RuntimeGodEventState state)
		{
			var data = Registered[godEvent.EventId];
			var area = _dropAreas[data.ItemDropAreaId];
			// No counting happens until the area has been shown for Running.
			if (!area.isActiveAndEnabled) return;
			var requirement = data.Requirement;
			// Items are matched by network resource id against the stored guid. With Amount 1, a
			// single matching item in the area already passes the check below.
			int numItemsInArea =
				area.DropArea.ItemsInArea.Count(i => i.Data.ToNetworkResourceId() == requirement.ItemDataGuid);

			// Short of the required amount, the check ends for this tick.
			if (numItemsInArea < requirement.Amount) return;

			godEvent.RewardPosition = area.transform.position;
			godEvent.StartState(RuntimeGodEventState.Succeeded);
		}

		public override void OnEnterStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
		{
			if (Registered.TryGet(godEvent.EventId, out var data))
				_dropAreas[data.ItemDropAreaId].gameObject.SetActive(state == RuntimeGodEventState.Running);
		}

		public override void OnRemove(RuntimeGodEvent godEvent)
		{
			if (Registered.TryGet(godEvent.EventId, out var data))
				_dropAreas[data.ItemDropAreaId].gameObject.SetActive(false);

			// Removing the entry frees the area for later events.
			Registered.Remove(godEvent.EventId);
		}
	}
}
