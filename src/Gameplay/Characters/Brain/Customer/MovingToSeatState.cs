/*
 * Gets a customer to a seat in two phases driven from OnFixedUpdate. While looking, it reserves
 * the customer's existing seat, a free seat at the party's table, or a seat at a free restaurant
 * table. While moving, it waits for the walk to end and checks the seat is still usable. It then
 * sits the customer down and requests the waiting-for-food state.
 */
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.Gameplay.Characters.Brain.Common;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Fusion.Addons.FSM;
using Seat = Bralezo.Scripts.Gameplay.RestaurantDomain.Seat;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    public class MovingToSeatState : NpcBehaviourState<CustomerNpcBehaviour>
    {
        private enum Status
        {
            LookingForSeat,
            MovingToSeat,
        }
        
        private readonly ActorMoveCommand _moveCommand = new();
        
        private Status _status;
        
        protected override void OnEnterState()
        {
            _status = Status.LookingForSeat;
        }

        protected override void OnFixedUpdate()
        {
            // Any status other than LookingForSeat means a move command has already been issued.
            switch (_status)
            {
                case Status.LookingForSeat:
                    LookForSeat();
                    break;
                default:
                    MoveToSeat();
                    break;
            }
        }

        private void LookForSeat()
        {
            if (Customer.Seat != null)
            {
                MoveToSeat(Customer.Seat);
                return;
            }

            // A party table with no free seat is dropped, so the next tick searches the restaurant
            // for a new table instead.
            if (Actor.Party.HasTableAssigned)
            {
                if (Actor.Party.AssignedTable.TryGetAvailableSeat(out var availableSeat))
                {
                    Customer.Seat = availableSeat;
                    availableSeat.SetOccupantStatus(Seat.OccupancyStatus.Reserved, Actor);
                    MoveToSeat(availableSeat);
                }
                else
                {
                    Actor.Party.AssignedTable = null;
                }
            }
            else if (GameManager.Restaurant.TryGetAvailableTable(Actor.Party.ActivePartySize, out var table) &&
                     table.TryGetAvailableSeat(out var seat))
            {
                // The restaurant is asked for a table that fits the party's active size, and the
                // chosen seat's table becomes the party's table. If nothing fits, the status stays
                // LookingForSeat and the search repeats next tick.
                Customer.Seat = seat;
                if (!Actor.Party.HasTableAssigned)
                {
                    Actor.Party.AssignedTable = seat.Table;
                }

                seat.SetOccupantStatus(Seat.OccupancyStatus.Reserved, Actor);
                MoveToSeat(seat);
            }
        }
        
        private void MoveToSeat(Seat seat)
        {
            // The same command object is reset and reused, so MoveToSeat() can poll its
            // IsExecuting flag.
            Actor.Locomotion.Execute(_moveCommand
                .Reset()
                .To(seat.WalkToTransform));
            _status = Status.MovingToSeat;
        }
        
        private void MoveToSeat()
        {
            // Check if we've arrived at our seat
            if (_moveCommand.IsExecuting)
            {
                return;
            }

            // A customer returning to a seat marked Away keeps it even if items are on the table.
            // They only re-walk while the seat is not accessible.
            if (Customer.Seat.OccupantStatus == Seat.OccupancyStatus.Away)
            {
                // Since we've been away from the table, make sure we still can sit down safely
                if (!Customer.Seat.IsAccessible(Actor))
                {
                    MoveToSeat(Customer.Seat);
                    return; // Wait for next cycle
                }
            }
            else if (!Customer.Seat.IsAccessible(Actor) || Customer.Seat.TableDropArea.HasItems)
            {
                // Target seat is no longer safe, look for another one
                Customer.ReleaseSeat();
                _status = Status.LookingForSeat;
                return; // Wait for next cycle
            }

            // Sitting down teleports the actor straight to the sit transform instead of walking
            // the last stretch.
            Customer.Seat.SetOccupantStatus(Seat.OccupancyStatus.Seated, Actor);
            Actor.TeleportTo(Customer.Seat.SitDownTransform);
            Customer.IsSittingDown = true;
            Machine.TryActivateState<WaitingForFoodState>();
        }
    }
}
