/*
 * Limits how many NPCs may run traits of one category at the same time, and spaces out when they
 * start. Each restriction keeps a list of busy actors and a tick-based cooldown. Callers check
 * CanClaim, call Claim when an NPC starts and Release when it stops. A category with no
 * restriction is never limited. The lists and timers are reset in Spawned, and only on the state
 * authority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Fusion.Addons.KCC;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Traits
{
    public class NpcTraitCoordinator : NetworkBehaviour
    {
        [Serializable]
        public class NpcTraitRestriction
        {
            public NpcTraitCategory TraitCategory;
            public int MaxConcurrent;
            public Vector2 MinMaxDelay = new(15, 60);
            
            /// <summary>
            /// Runtime state kept as properties, so Unity does not serialize it with the inspector
            /// fields.
            /// </summary>
            public List<NpcActor> ActorsBusy { get; set; } = new();
            public TickTimer Cooldown { get; set; } = TickTimer.None;
        }
        
        [SerializeField] List<NpcTraitRestriction> _restrictions = new();
        private readonly Dictionary<NpcTraitCategory, List<NpcActor>> _actorsBusy = new();

        public override void Spawned()
        {
            if (HasStateAuthority)
            {
                foreach (var restriction in _restrictions)
                {
                    restriction.ActorsBusy.Clear();
                    restriction.Cooldown = TickTimer.None;
                }
            }
        }

        /// <summary>
        /// Checks the concurrency cap first, then the cooldown. With MaxConcurrent 2 and two actors
        /// busy the result is false even if the timer has expired. With MaxConcurrent 0, every
        /// check on that category fails.
        /// </summary>
        public bool CanClaim(NpcActor npc, NpcTraitCategory traitCategory)
        {
            var restriction = GetRestriction(traitCategory);

            if (restriction == null)
            {
                return true;
            }
            
            if (restriction.ActorsBusy.Count >= restriction.MaxConcurrent)
            {
                return false;
            }

            return restriction.Cooldown.ExpiredOrNotRunning(Runner);
        }

        public void Claim(NpcActor npc, NpcTraitCategory traitCategory)
        {
            var restriction = GetRestriction(traitCategory);

            if (restriction == null)
            {
                return;
            }
            
            // Every claim restarts the cooldown with a new random delay, from 15 to 60 seconds
            // with the default range, so the next claim of this category must wait that long.
            restriction.ActorsBusy.AddUnique(npc);
            var delay = restriction.MinMaxDelay;
            restriction.Cooldown = TickTimer.CreateFromSeconds(Runner, UnityEngine.Random.Range(delay.x, delay.y));
        }
        
        public void Release(NpcActor npc, NpcTraitCategory traitCategory)
        {
            var restriction = GetRestriction(traitCategory);

            if (restriction == null)
            {
                return;
            }
            
            // If the category was full before this release, a fresh cooldown starts, so the freed
            // slot is not taken at once.
            if (restriction.ActorsBusy.Count >= restriction.MaxConcurrent)
            {
                var delay = restriction.MinMaxDelay;
                restriction.Cooldown = TickTimer.CreateFromSeconds(Runner, UnityEngine.Random.Range(delay.x, delay.y));
            }
            
            restriction.ActorsBusy.Remove(npc);
        }

        private NpcTraitRestriction GetRestriction(NpcTraitCategory traitCategory)
        {
            return _restrictions.FirstOrDefault(r => r.TraitCategory == traitCategory);
        }
    }
}
