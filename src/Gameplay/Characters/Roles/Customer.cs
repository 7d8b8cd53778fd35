/*
 * Represents a networked restaurant customer whose profile, seat, sitting state and traits are
 * stored as networked ids, with change callbacks rebuilding the local references from those ids.
 * The NpcProfile and Seat setters write both the local reference and the networked id. Spawned
 * runs every callback once, so local state matches values already present at spawn. The component
 * also acts as a move preparer: before its actor moves, a seated customer is stood up at the
 * seat's walk-to point. Flag queries are forwarded to the actor.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Items;
using Bralezo.Scripts.Gameplay.Characters.Traits;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils.Extensions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters.Roles
{
    public class Customer : NetworkBehaviour, IActorMovePreparer
    {
        /// <summary>
        /// Local cache of the trait assets, rebuilt from TraitIds; MaxTraits must equal the
        /// Capacity of that array, and SetTraits rejects anything larger.
        /// </summary>
        public IReadOnlyList<NpcTrait> Traits => _traits;
        private readonly List<NpcTrait> _traits = new List<NpcTrait>();
        private const int MaxTraits = 10;

        /// <summary>
        /// Holds Seat.NoSeatId when there is no seat; the change callback resolves the id through
        /// the restaurant.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnSeatIdChanged))]
        [SerializeField]
        [DrawIf(nameof(IsEditorWritable), true)]
        private ushort SeatId { get; set; }

        [Networked, OnChangedRender(nameof(OnCustomerProfileIdChanged))]
        [DrawIf(nameof(IsEditorWritable), true)]
        private ushort CustomerProfileId { get; set; }

        /// <summary>
        /// Fixed ten slots; unused slots hold ResourceBank.InvalidResourceId and are skipped when
        /// the list is rebuilt.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnTraitIdsChanged))]
        [Capacity(MaxTraits)]
        [DrawIf(nameof(IsEditorWritable), true)]
        private NetworkArray<ushort> TraitIds { get; }

        [SerializeField]
        private NpcActor _actor;

        [SerializeField]
        private AnimatorParameter _sittingParameter;

        [FormerlySerializedAs("_customerProfile")]
        [SerializeField]
        private NpcProfile npcProfile;

        [Networked, OnChangedRender(nameof(OnIsSittingDownChangedRender))]
        [SerializeField]
        [DrawIf(nameof(IsEditorWritable), true)]
        public bool IsSittingDown { get; set; }

        private Seat _seat;

        public NpcSex Sex => NpcProfile.Sex;
        
        public NpcProfile NpcProfile
        {
            get => npcProfile;
            // OnCustomerProfileIdChanged also assigns through this setter, so the id is written
            // again whenever the profile is resolved.
            set
            {
                npcProfile = value;
                CustomerProfileId = npcProfile.ToNetworkResourceId();
            }
        }

        public Seat Seat
        {
            get => _seat;
            set
            {
                // The previous seat is kept so the party can swap it for the new one in its seat
                // list.
                Seat oldSeat = _seat;
                _seat = value;
                // Unity's boolean conversion treats a destroyed seat like null, so both give
                // NoSeatId.
                SeatId = _seat ? _seat.SeatId : Seat.NoSeatId;
                // A customer without a party skips the party seat bookkeeping.
                Actor.Party?.ChangeSeat(oldSeat, value);
            }
        }

        public NpcActor Actor => _actor;
        /// <summary>
        /// Requires both the networked sitting flag and the seat reporting Seated; either alone
        /// gives false.
        /// </summary>
        public bool IsSeated => IsSittingDown && Seat?.OccupantStatus == Seat.OccupancyStatus.Seated;
        public FoodPlate FoodPlate { get; set; }
        public ItemData PayWhenLeaving { get; set; }

        public override void Spawned()
        {
            // If an id already arrived, the profile is resolved from it; otherwise the id of the
            // profile assigned in the inspector is published.
            if (CustomerProfileId != ResourceBank.InvalidResourceId)
            {
                OnCustomerProfileIdChanged();
            }
            else
            {
                CustomerProfileId = npcProfile.ToNetworkResourceId();
            }

            // These callbacks are called here so references match values that were set before
            // spawn.
            OnSeatIdChanged();
            OnTraitIdsChanged();
            OnIsSittingDownChangedRender();
        }

        private void OnCustomerProfileIdChanged()
        {
            NpcProfile = GameManager.GetResource<NpcProfile>(CustomerProfileId);
        }

        private void OnSeatIdChanged()
        {
            _seat = GameManager.Restaurant.GetSeat(SeatId);
        }

        private void OnIsSittingDownChangedRender()
        {
            _sittingParameter.Set(_actor.Animator, IsSittingDown);
        }

        public void SetFlag(NpcBehaviourFlags flag, bool value)
        {
            Actor.SetFlag(flag, value);
        }

        public bool HasFlag(NpcBehaviourFlags flag)
        {
            return Actor.HasFlag(flag);
        }

        public bool HasAnyFlag(NpcBehaviourFlags flags)
        {
            return Actor.HasAnyFlag(flags);
        }

        private void OnTraitIdsChanged()
        {
            _traits.Clear();
            foreach (ushort traitId in TraitIds)
            {
                if (traitId == ResourceBank.InvalidResourceId) continue;

                _traits.Add(GameManager.GetResource<NpcTrait>(traitId));
            }
        }

        /// <summary>
        /// Throws before touching any state when more than MaxTraits are given. Slot i receives the
        /// i-th trait because _traits.Count grows by one per iteration; with 3 traits, slots 0 to 2
        /// are filled and slots 3 to 9 are reset to the invalid id, so peers rebuild the same list.
        /// </summary>
        public void SetTraits(ICollection<NpcTrait> traits)
        {
            if (traits.Count > MaxTraits)
            {
                throw new System.NotSupportedException($"Too many traits assigned, need {traits.Count} but capacity is {MaxTraits}");
            }

            _traits.Clear();
            foreach (NpcTrait trait in traits)
            {
                TraitIds.Set(_traits.Count, trait.ToNetworkResourceId());
                _traits.Add(trait);
            }
            for (int i = _traits.Count; i < TraitIds.Length; i++)
            {
                TraitIds.Set(i, ResourceBank.InvalidResourceId);
            }
        }

        public bool HasTrait<T>() where T : NpcTrait
        {
            return TryGetTrait(out T _);
        }

        /// <summary>
        /// Returns the first trait in list order that is a T or derives from it.
        /// </summary>
        public bool TryGetTrait<T>(out T trait) where T : NpcTrait
        {
            foreach (NpcTrait npcTrait in _traits)
            {
                if (npcTrait is T t)
                {
                    trait = t;
                    return true;
                }
            }

            trait = null;
            return false;
        }

        /// <summary>
        /// Traits outside the category are skipped before the type check.
        /// </summary>
        public bool TryGetTrait<T>(NpcTraitCategory traitCategory, out T trait) where T : NpcTrait
        {
            foreach (NpcTrait npcTrait in _traits)
            {
                if (npcTrait.Category != traitCategory) continue;

                if (npcTrait is T t)
                {
                    trait = t;
                    return true;
                }
            }

            trait = null;
            return false;
        }

        public void ReleaseSeat()
        {
            // Clears the seat's occupant, then goes through the Seat setter so SeatId and the
            // party's seat list are updated too.
            if (Seat == null) return;

            Seat.RemoveOccupant();
            Seat = null;
        }

        public int Order { get => 0; }
        /// <summary>
        /// Preparation is needed only while the customer is sitting.
        /// </summary>
        public bool ShouldPrepare(ActorMoveContext context)
        {
            return IsSittingDown;
        }

        public void BeginPreparation(ActorMoveContext context)
        {
            // Cleared right away, so UpdatePreparation reports Completed unless something sets it
            // again.
            IsSittingDown = false;

            // Only a seat marked Seated moves the actor to its walk-to point, keeping the current
            // rotation; the seat is then marked Away for this actor instead of being emptied.
            if (Seat?.OccupantStatus == Seat.OccupancyStatus.Seated)
            {
                Actor.TeleportTo(Seat.WalkToTransform.position, Actor.transform.rotation, false);
                Seat.SetOccupantStatus(Seat.OccupancyStatus.Away, Actor);
            }
        }

        public ActorMovePreparationResult UpdatePreparation(ActorMoveContext context)
        {
            if (IsSittingDown)
            {
                return ActorMovePreparationResult.Running;
            }

            return ActorMovePreparationResult.Completed;
        }

        public void CancelPreparation(ActorMoveContext context)
        {
        }
    }
}
