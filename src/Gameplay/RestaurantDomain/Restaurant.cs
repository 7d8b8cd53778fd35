/*
 * Keeps the dining room's seating state in sync across the network and notifies listeners when the
 * open state changes. At spawn, Restaurant numbers every Table and Seat it lists, starting at 1.
 * It keeps three networked dictionaries keyed by seat id: seat status, occupant and occupancy
 * status. A missing key means the default: Available, no occupant, NoOccupant. Writes go through
 * Restaurant.SetOccupantStatus, which updates the dictionaries and the Seat together, and
 * FixedUpdateNetwork recomputes each seat's status every tick. When the dictionaries change,
 * OnSeatInfoChanged copies them back onto the local Seat objects and refreshes their trait
 * visuals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities.Interact;
using Bralezo.Scripts.CharacterController.Interactables;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    /// <summary>
    /// One chair at a table. It holds the walk-to point, the sit-down point and the table drop
    /// area, plus local copies of the networked state that Restaurant writes. Its occupancy setters
    /// forward to Restaurant rather than changing fields directly.
    /// </summary>
    public class Seat : MonoBehaviour
    {
        public enum OccupancyStatus : byte
        {
            NoOccupant,
            Reserved,
            Seated,
            Away
        }
        
        public enum SeatStatus : byte
        {
            Available,
            Occupied,
            PendingCleanup
        }
        
        /// <summary>
        /// Id 0 means no seat. Restaurant hands out ids from 1, and GetSeat returns null for 0.
        /// </summary>
        public
        const ushort NoSeatId = 0;
        
        #region SERIALIZED MEMBERS
        
        [SerializeField]
        private Transform _walkToTransform;
        [SerializeField]
        private Transform _sitDownTransform;
        [SerializeField, Tooltip("Zone on the table associated with this seat."), FormerlySerializedAs("tableDropArea"), FormerlySerializedAs("_tableDropLocation")]
        private Inventory.ItemDropArea _tableDropArea;

        #endregion

        #region PROPERTIES

        public Transform WalkToTransform => _walkToTransform;
        public Transform SitDownTransform => _sitDownTransform;
        public ItemFilter ItemFilter = new ItemFilter();

        // Seat Id is same in local and network
        public ushort SeatId { get; set; }
        /*
         * Table field is not synced over network because
         * it points to a UnityEngine.MonoBehaviour which has constantly changing network Hash value.
         * To avoid unnecessary logic complexity, we will instead make Table reference seats.
         */
        public Table Table { get; set; }
        /// <summary>
        /// Restaurant overwrites these three from its networked state. A value set directly lasts
        /// only until the next OnSeatInfoChanged or UpdateSeatStatus.
        /// </summary>
        public SeatStatus Status { get; set; }
        public OccupancyStatus OccupantStatus { get; set; }
        public NpcActor Occupant { get; set; }
        public Inventory.ItemDropArea TableDropArea => _tableDropArea;

        public bool IsAvailable => Status == SeatStatus.Available;
        
        #endregion
        
        /// <summary>
        /// Trait components found under the drop area, including inactive ones. They are gathered
        /// once in Awake and driven by RefreshOccupantVisuals.
        /// </summary>
        private readonly List<OccupantTraitComponent> _traitVisuals = new List<OccupantTraitComponent>();

        #region SPAWNING
        
        private void Awake()
        {
            _tableDropArea.GetComponentsInChildren<OccupantTraitComponent>(true, _traitVisuals);
            
            // The drop area must carry a SeatDropLocation whose Seat is set. A misconfiguration is
            // only logged and does not stop the seat from working.
            if (!TableDropArea.TryGetComponent<SeatDropLocation>(out SeatDropLocation seatDropLocation))
            {
                Debug.LogError($"Missing SeatDropLocation on {name}", this);
            }
            else if (seatDropLocation.Seat == null)
            {
                Debug.LogError($"Seat incorrectly configured on {name}");
            }
        }
        
        #endregion
        
        #region API

        /// <summary>
        /// Goes through the shared Restaurant, so the change reaches the networked ledger as well
        /// as this seat.
        /// </summary>
        public void SetOccupantStatus(OccupancyStatus status, [CanBeNull] NpcActor occupant = null)
        {
            GameManager.Restaurant.SetOccupantStatus(this, status, occupant);
        }

        public void RemoveOccupant()
        {
            GameManager.Restaurant.SetOccupantStatus(this, OccupancyStatus.NoOccupant, null);
        }

        public bool IsAccessible(ActorController actor)
        {
            // An actor counts as at the seat when it is within 0.7 units of the walk-to point. For
            // example, 0.5 away passes and 0.8 fails.
            return Vector3.Distance(WalkToTransform.position, actor.transform.position) <= 0.7f;
        }
        
        public void RefreshOccupantVisuals()
        {
            switch (OccupantStatus)
            {
                case OccupancyStatus.Seated:
                case OccupancyStatus.Away:
                    // When the seat is Seated or Away but has no valid occupant, the visuals are
                    // left as they are.
                    if (!Occupant.IsValidUnityObject())
                    {
                        return;
                    }

                    if (!Occupant.IsSpawned)
                    {
                        // The occupant exists but is not spawned yet, so the refresh is retried
                        // from its spawn callback.
                        Occupant.OnSpawned.Subscribe(_ => RefreshOccupantVisuals(), true);
                        break;
                    }

                    // Update visuals
                    foreach (OccupantTraitComponent traitComponent in _traitVisuals)
                    {
                        traitComponent.UpdateState(Occupant);
                    }
                    
                    break;
                // NoOccupant and Reserved both hide every trait visual.
                default:
                    // Hide all trait visuals
                    foreach (OccupantTraitComponent traitComponent in _traitVisuals)
                    {
                        traitComponent.Hide();
                    }
                    break;
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Groups seats under a display name. Restaurant assigns TableId and links each listed seat
    /// back to this table at spawn.
    /// </summary>
    public class Table : MonoBehaviour
    {
        /// <summary>
        /// Id 0 marks a table not yet numbered. Restaurant assigns ids from 1 and throws if it
        /// finds one already set.
        /// </summary>
        public
        const ushort NoTableId = 0;
        
        [SerializeField, Tooltip("Visual table number."), FormerlySerializedAs("_tableNumber")]
        private string _tableName;
        [SerializeField]
        private List<Seat> _seats;
        [SerializeField]
        private Transform _tableCenterTransform;

        public ushort TableId
        {
            get;
            set;
        }

        public string TableName => _tableName;
        public Transform TableCenterTransform => _tableCenterTransform;
        public List<Seat> Seats => _seats;
        /// <summary>
        /// A table counts as free when none of its seats is Occupied, so seats pending cleanup do
        /// not block it. A table with no seats counts as free.
        /// </summary>
        public bool IsAvailable => Seats.All(seat => seat.Status != Seat.SeatStatus.Occupied);
        public int NumberOfSeats => Seats.Count;
        
        /// <summary>
        /// Scratch list reused by TryGetAvailableSeat and cleared on each call.
        /// </summary>
        private readonly List<Seat> _seatSelector = new List<Seat>();
        
        public bool TryGetAvailableSeat(out Seat availableSeat)
        {
            _seatSelector.Clear();
            
            // Only seats whose status is exactly Available qualify. PendingCleanup seats are
            // skipped here, even though Table.IsAvailable ignores them.
            foreach (Seat seat in _seats)
            {
                if (seat.Status == Seat.SeatStatus.Available)
                {
                    _seatSelector.Add(seat);
                }
            }

            // One match is chosen through GetRandomItem. With no match, the out value is null and
            // the method returns false.
            availableSeat = _seatSelector.Count > 0
                ? _seatSelector.GetRandomItem()
                : null;

            return availableSeat != null;
        }
    }
    
    public class Restaurant : NetworkBehaviour
    {
        public delegate void OnOpenedChangedDelegate();
        /// <summary>
        /// Raised at spawn and on each rendered IsOpen change, with no arguments; handlers read
        /// IsOpen themselves.
        /// </summary>
        public event OnOpenedChangedDelegate OnOpenedChangedEvent;
        
        #region SERIALIZED MEMBERS

        [SerializeField]
        private List<Table> _tables = new();
        [SerializeField]
        private NetworkedEventConfig _collectAllOfferingsEvent;

        #endregion

        #region NETWORK PROPERTIES

        [Networked, OnChangedRender(nameof(OnIsOpenedChanged))]
        public bool IsOpen { get; set; }
        /// <summary>
        /// Each of the three dictionaries holds up to 97 entries, one per seat id that has a
        /// non-default value.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnSeatInfoChanged)), Capacity(97)]
        private NetworkDictionary<ushort, Seat.SeatStatus> SeatStatus { get; }
        [Networked, OnChangedRender(nameof(OnSeatInfoChanged)), Capacity(97)]
        private NetworkDictionary<ushort, NpcActor> SeatOccupancy { get; }
        [Networked, OnChangedRender(nameof(OnSeatInfoChanged)), Capacity(97)]
        private NetworkDictionary<ushort, Seat.OccupancyStatus> OccupantStatus { get; }

        public List<Table> Tables => _tables;
        
        #endregion

        /// <summary>
        /// Every seat across all tables, filled once by BuildTableAndSeatList in table order, so
        /// list order follows seat ids.
        /// </summary>
        private readonly List<Seat> _seats = new();
        private readonly List<Table> _tableSelector = new();

        #region OBJECT LIFE-CYCLE CALLBACKS

        public override void Spawned()
        {
            // Validate and prepare Seats and Tables
            BuildTableAndSeatList();
            
            // Write statuses, occupants and occupation status to memory
            OnSeatInfoChanged();
            
            // Subscribers that are already hooked up learn the IsOpen value present at spawn.
            OnOpenedChangedEvent?.Invoke();
        }

        private void BuildTableAndSeatList()
        {
            // Both counters start at 1 because 0 is reserved for NoTableId and NoSeatId. Ids
            // depend only on list order, so peers with the same serialized lists agree on them.
            // For example, two tables of 2 seats give tables 1 and 2 and seats 1 to 4.
            ushort tableIdSequence = 1;
            ushort seatIdSequence = 1;
            
            foreach (Table table in _tables)
            {
                // A nonzero id means the table was already numbered, which catches a table listed
                // twice.
                if (table.TableId > Table.NoTableId)
                {
                    throw new Exception($"Table added more than once to the restaurant: {table}");
                }
                
                table.TableId = tableIdSequence++;
                
                // Let's make sure seats are properly configured and update missing data
                foreach (Seat seat in table.Seats)
                {
                    // Likewise, a seat that already has an id is listed under two tables.
                    if (seat.SeatId > Seat.NoSeatId)
                    {
                        throw new Exception($"Seat is linked in more than one table: {table}");
                    }

                    seat.Table = table;
                    seat.SeatId = seatIdSequence++;
                        
                    _seats.Add(seat);
                }
            }
        }
        
        /// <summary>
        /// Copies the networked state onto every local Seat and refreshes visuals. It runs whenever
        /// SeatStatus, SeatOccupancy or OccupantStatus changes.
        /// </summary>
        private void OnSeatInfoChanged()
        {
            // Occupant, OccupantStatus and Status are set before RefreshOccupantVisuals, which
            // reads them.
            foreach (Seat seat in _seats)
            {
                seat.Occupant = GetOccupant(seat);
                seat.OccupantStatus = GetOccupantStatus(seat);
                seat.Status = GetSeatStatus(seat);
                seat.RefreshOccupantVisuals();
            }
        }

        #endregion
        
        #region API
        
        /// <summary>
        /// Linear search over _seats. Both id 0 and unknown ids yield null.
        /// </summary>
        public Seat GetSeat(ushort seatId)
        {
            if (seatId == Seat.NoSeatId)
            {
                return null;
            }
            
            return _seats.FirstOrDefault(seat => seat.SeatId == seatId);
        }
        
        public Table GetTable(ushort tableId)
        {
            if (tableId == Table.NoTableId)
            {
                return null;
            }
            
            return _tables.FirstOrDefault(table => table.TableId == tableId);
        }
        
        /// <summary>
        /// A missing key means Available, because UpdateSeatStatus removes the entry instead of
        /// storing Available.
        /// </summary>
        private Seat.SeatStatus GetSeatStatus(Seat seat)
        {
            if (SeatStatus.TryGet(seat.SeatId, out Seat.SeatStatus status))
            {
                return status;
            }
            
            return Seat.SeatStatus.Available;
        }
        
        /// <summary>
        /// A missing key means NoOccupant, matching SetOccupantStatus, which removes the entry for
        /// that status.
        /// </summary>
        private Seat.OccupancyStatus GetOccupantStatus(Seat seat)
        {
            if (OccupantStatus.TryGet(seat.SeatId, out Seat.OccupancyStatus status))
            {
                return status;
            }
            
            return Seat.OccupancyStatus.NoOccupant;
        }

        private NpcActor GetOccupant(Seat seat)
        {
            if (SeatOccupancy.TryGet(seat.SeatId, out NpcActor occupant))
            {
                return occupant;
            }
            
            return null;
        }

        /// <summary>
        /// Status and occupant are stored independently: a Reserved seat with a null occupant keeps
        /// a status entry but has no occupancy entry. The local seat is updated immediately rather
        /// than waiting for OnSeatInfoChanged, and UpdateSeatStatus then derives the seat status
        /// from the new occupancy.
        /// </summary>
        public void SetOccupantStatus(Seat seat, Seat.OccupancyStatus status, NpcActor occupant)
        {
            // Update Ledger
            if (status == Seat.OccupancyStatus.NoOccupant)
            {
                OccupantStatus.Remove(seat.SeatId);
            }
            else
            {
                OccupantStatus.Set(seat.SeatId, status);
            }

            if (occupant == null)
            {
                SeatOccupancy.Remove(seat.SeatId);
            }
            else
            {
                SeatOccupancy.Set(seat.SeatId, occupant);
            }
            
            // Update data on seat
            seat.OccupantStatus = status;
            seat.Occupant = occupant;

            UpdateSeatStatus(seat);
        }
        
        /// <summary>
        /// Seat status is recomputed every tick because PendingCleanup depends on items on the drop
        /// area, which can change without any occupancy call.
        /// </summary>
        public override void FixedUpdateNetwork()
        {
            foreach (Seat seat in _seats)
            {
                UpdateSeatStatus(seat);
            }
        }

        private void UpdateSeatStatus(Seat seat)
        {
            // Occupancy wins over leftover items. Any occupancy other than NoOccupant gives
            // Occupied; an empty seat with items on its drop area gives PendingCleanup; anything
            // else gives Available.
            Seat.SeatStatus status = Seat.SeatStatus.Available;
            
            if (seat.OccupantStatus != Seat.OccupancyStatus.NoOccupant)
            {
                status = Seat.SeatStatus.Occupied;
            }
            else if (seat.TableDropArea.HasItems)
            {
                status = Seat.SeatStatus.PendingCleanup;
            }

            seat.Status = status;

            // Available is stored as a missing key. This keeps the dictionary to non-default seats
            // and matches the fallback in GetSeatStatus.
            if (status == Seat.SeatStatus.Available)
            {
                SeatStatus.Remove(seat.SeatId);
            }
            else
            {
                SeatStatus.Set(seat.SeatId, status);
            }
        }

        /// <summary>
        /// Only sets the networked flag. The offerings event and OnOpenedChangedEvent follow from
        /// OnIsOpenedChanged when the change renders.
        /// </summary>
        public void Open()
        {
            IsOpen = true;
        }

        private void OnIsOpenedChanged()
        {
            if (IsOpen)
            {
                // The offerings event is published only when the flag becomes true; closing only
                // notifies listeners.
                GameManager.NetworkedEvents.PublishEvent(_collectAllOfferingsEvent);
            }
            
            OnOpenedChangedEvent?.Invoke();
        }

        public void Close()
        {
            IsOpen = false;
        }

        /// <summary>
        /// Picks at random among tables that have no Occupied seat and enough seats. For example,
        /// with tables of 2 and 4 seats, a group of 3 can only get the 4-seat table, and gets false
        /// if any of that table's seats is Occupied.
        /// </summary>
        public bool TryGetAvailableTable(int numberOfPeople, out Table availableTable)
        {
            _tableSelector.Clear();
            
            foreach (Table table in _tables)
            {
                if (table.IsAvailable && table.NumberOfSeats >= numberOfPeople)
                {
                    _tableSelector.Add(table);
                }
            }

            availableTable = _tableSelector.Count > 0
                ? _tableSelector.GetRandomItem()
                : null;

            return availableTable != null;
        }
        
        #endregion
    }
}
