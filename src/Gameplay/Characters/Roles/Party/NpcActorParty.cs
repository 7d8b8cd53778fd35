/*
 * Keeps local bookkeeping for a group of NPCs: active members, the seats they hold, the assigned
 * table, the leader and counts of members killed or gone. A customer's Seat setter calls
 * ChangeSeat to keep Seats in step. SetMemberLeft removes a member, updates the counts and the
 * member's seat, and when the last member goes, Leave frees every seat.
 */
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Utils.Extensions;

namespace Bralezo.Scripts.Gameplay.Characters.Roles.Party
{
    public class NpcActorParty
    {
        public List<NpcActor> ActiveMembers { get; } = new List<NpcActor>();
        public List<Seat> Seats { get; } = new List<Seat>();

        public CustomerPartyType PartyType { get; set; }
        public int ActivePartySize => ActiveMembers.Count;
        public int OriginalPartySize { get; private set; }
        public int PartyMembersKilled { get; private set; }
        public int PartyMembersLeft { get; private set; }
        public bool HasActiveMembers => ActiveMembers.Count > 0;
        /// <summary>
        /// Becomes true once any member has been removed, since OriginalPartySize is never lowered.
        /// </summary>
        public bool HasMissingMembers => OriginalPartySize > ActivePartySize;

        public bool HasTableAssigned => AssignedTable != null;
        public Table AssignedTable { get; set; }
        public bool HasEscaped { get; set; }
        public NpcActor PartyLeader { get; set; }
        public int LastMemberLeftTick { get; private set; }


        /// <summary>
        /// Passing false adds a member without raising OriginalPartySize. The first member added
        /// becomes leader; removal never reassigns the leader here.
        /// </summary>
        public void AddMember(NpcActor npc, bool additional = true)
        {
            if (additional)
            {
                OriginalPartySize++;
            }
            npc.Party = this;
            ActiveMembers.Add(npc);
            if (PartyLeader == null)
            {
                PartyLeader = npc;
            }
        }

        public void ChangeSeat(Seat oldSeat, Seat newSeat)
        {
            if (oldSeat != null)
            {
                Seats.Remove(oldSeat);
            }

            if (newSeat != null)
            {
                Seats.Add(newSeat);
            }
        }

        public void Leave()
        {
            foreach (Seat seat in Seats)
            {
                seat.RemoveOccupant();
            }
        }

        public void SetMemberLeft(NpcActor member, bool isDead)
        {
            // With no active members left, the call changes nothing, including the counts.
            if (ActiveMembers.Count == 0) return;
            
            LastMemberLeftTick = member.Runner.Tick;
            ActiveMembers.Remove(member);
            if (isDead)
            {
                PartyMembersKilled++;
            }
            else
            {
                PartyMembersLeft++;
            }
            // The seat is kept but marked Away with no occupant; a missing or destroyed seat is
            // skipped.
            if(member.CustomerData.Seat.IsValidUnityObject()) member.CustomerData.Seat.SetOccupantStatus(Seat.OccupancyStatus.Away, null);
            
            if (ActiveMembers.Count == 0)
            {
                Leave();
            }
        }

        public bool HasActiveMember(NpcActor npc)
        {
            return ActiveMembers.Contains(npc);
        }
    }
}
