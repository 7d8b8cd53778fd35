/*
 * Lets a player put an item on the table spot in front of one seat. This works only while the
 * seat's occupant is Seated or Away, the spot is empty and the filter accepts the item. Preview
 * and placement both snap to the same drop area, and detection shows the table's name.
 */
using Fusion;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public class SeatDropLocation : NetworkBehaviour, IPutDownLocation, IDetectableObject
    {
        public Seat Seat;
        [SerializeField] private ItemFilter _itemFilter = new ItemFilter();

        [FormerlySerializedAs("DropLocation")]
        public ItemDropArea dropArea;
        
        public bool IsSpawned => IsValid;
        public NetworkBehaviourId NetworkBehaviourId => Id;
        public ItemFilter ItemFilter
        {
            get => _itemFilter;
            set => _itemFilter = value;
        }

        #region INTERACTION LOGIC
        
        public bool CanPutDown(Item item, PutDownItemAction putDownItemAction)
        {
            // Reserved and NoOccupant seats reject items, and only one item fits at a time. A null
            // filter rejects every item, because null does not equal true.
            return Seat.OccupantStatus is Seat.OccupancyStatus.Seated or Seat.OccupancyStatus.Away // People only drop items to seated people, not people reserved (can't see where they are)
                   && !dropArea.HasItems // Singular drop area
                   && _itemFilter?.AcceptsItem(item.Data) == true;
        }
        
        #endregion

        #region DETECTABLE IMPLEMENTATION

        public bool CanBeDetectedBy(ActorController actor)
        {
            return true;
        }
        
        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            contextInfo.IsVisible = true;
            contextInfo.HighlightMode = DetectableHighlightMode.Neutral;
            // Restaurant.BuildTableAndSeatList is what links Seat.Table, so the table is null
            // until the Restaurant has spawned.
            contextInfo.DisplayName = Seat.Table.TableName; // Holding seat reference should be protected after seat is spawned.
        }
        #endregion

        public void Preview(Item item, Transform previewModel)
        {
            // Preview and PutDown use the same snap, so the preview matches the final placement.
            dropArea.SnapToLocation(previewModel);
        }

        public void PutDown(Item item)
        {
            dropArea.SnapToLocation(item);
        }
    }
}
