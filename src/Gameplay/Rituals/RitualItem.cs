/*
 * Pairs an item definition with a required amount, in a plain form and in a fixed 8-byte network
 * form that stores a 2-byte resource id instead of the object reference.
 */
#region

using System.Runtime.InteropServices;
using Fusion;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;

#endregion

namespace Bralezo.Scripts.Gameplay.Rituals
{
	public class RitualItem
	{
		public ItemData ItemData { get; set; }
		public int Amount { get; set; }

		public RitualItem()
		{
		}

		public RitualItem(ItemData itemData, int amount)
		{
			ItemData = itemData;
			Amount = amount;
		}
	}

	[StructLayout(LayoutKind.Explicit, Size = 8)]
	public unsafe struct NetworkedRitualItem : INetworkStruct
	{
		/// <summary>
		/// Byte layout: the id uses bytes 0–1, bytes 2–3 are padding, and Amount fills bytes 4–7
		/// for 8 bytes in total.
		/// </summary>
		[FieldOffset(0)]
		public ushort ItemDataGuid; // Direct 2 bytes instead of Guid

		[FieldOffset(4)]
		public int Amount;

		public NetworkedRitualItem(ItemData itemData, int amount)
		{
			// The network resource id comes from ToNetworkResourceId and is what identifies the
			// item on the network.
			ItemDataGuid = itemData.ToNetworkResourceId();
			Amount = amount;
		}
	}
}
