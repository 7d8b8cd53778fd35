/*
 * Spawns networked NPC customers for the restaurant while it is open. Awake caches the restaurant,
 * and OnEnable subscribes to its open-state event. On the state authority, opening starts
 * SpawnLoop and closing stops it and sends every NPC away. SpawnLoop spawns a party at once, then
 * checks every second against a TickTimer whose delay is shifted by player count. Each random
 * party is gated by a table-occupancy limit set by ritual number, sized by CustomerPartySelector
 * to the largest free seat count, and its members are spawned at one shared spawn point from
 * weighted profiles. Other public methods spawn labelled parties or single NPCs without these
 * checks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Characters.Model;
using Bralezo.Scripts.Gameplay.Characters.Roles.Party;
using Bralezo.Scripts.Gameplay.Characters.Traits;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using GodspearP.BasicUtilities;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    /// <summary>
    /// Continuously spawns customer parties while the restaurant is open.
    /// </summary>
    public class CustomerSpawner : NetworkBehaviour, IStateAuthorityChanged
    {
        [Header("Spawn Settings")]
        [SerializeField] private List<Transform> _customerSpawnPosition;
        [SerializeField] private List<CustomerPartyType> _possibleCustomerParties;
        [SerializeField] private List<CharacterModelDefinition> _possibleCustomers;
        [SerializeField] private float _spawnDelayMin;
        [SerializeField] private float _spawnDelayMax;

        /// <summary>
        /// Delay used once no NPC is left alive, before the player-count offset.
        /// </summary>
        [SerializeField] private float _spawnDelayPostDeath = 10f;
        
        /// <summary>
        /// Read in OnEnable and OnDisable, so it must be set in Awake, which Unity runs first.
        /// </summary>
        private Restaurant _restaurant;
        private CustomerPartySelector _partySelector;
        /// <summary>
        /// Pre-incremented when building names, so the first spawn is numbered 1.
        /// </summary>
        private int _customerCounter = 0;
        
        /// <summary>
        /// Source of the PartyId stamped on members (value + 1). It wraps back to 1 before reaching
        /// ushort.MaxValue, so a stamped id is never 0 and always fits a ushort.
        /// </summary>
        private ushort _partyCount = 0;
        
        /// <summary>
        /// A default TickTimer is not running, so Expired stays false until NextSpawn sets it.
        /// </summary>
        private TickTimer _nextSpawnTimer;
        
        private void Awake()
        {
            // The selector shares the serialized list, so UnlockParty also grows
            // _possibleCustomerParties.
            _partySelector = new CustomerPartySelector(_possibleCustomerParties);
            _restaurant = GameManager.Restaurant;
        }

        private void OnEnable()
        {
            _restaurant.OnOpenedChangedEvent += OnRestaurantOpenChanged;
        }

        private void OnDisable()
        {
            _restaurant.OnOpenedChangedEvent -= OnRestaurantOpenChanged;
        }

        public void StartSpawning()
        {
            if (!HasStateAuthority) return;
            
            // Stops any running loop first, so repeated open events do not stack loops.
            StopAllCoroutines();
            StartCoroutine(SpawnLoop());
        }

        public void StopSpawning()
        {
            StopAllCoroutines();
        }
        
        public void UnlockParty(CustomerPartyType partyType)
        {
            Debug.Log($"Adding {partyType} as possible parties to spawn");
            _partySelector.AddParty(partyType);
        }

        public void SpawnRandomCustomer()
        {
            var spawnLocation = _customerSpawnPosition.GetRandom();
            CharacterModelDefinition customerToSpawn = _possibleCustomers.GetRandom();

            // The model and spawn point are chosen now, but the spawn itself runs in a scheduled
            // network update. SpawnCustomer does nothing there without state authority.
            TaskScheduler.ScheduleNetworkUpdate(() => SpawnCustomer(customerToSpawn, spawnLocation));
            return;
        }
        
        public void SpawnRandomParty()
        {
            SpawnParty(null, null);
        }
        
        /// <summary>
        /// alwaysSpawn skips the occupancy check and lifts the size limit to int.MaxValue. This
        /// also avoids GetMaxPartySize, which needs an available table.
        /// </summary>
        public void SpawnParty(CustomerPartyType partyType, Table assignedTable = null, bool alwaysSpawn = false)
        {
            if (!HasStateAuthority) return;

            if (!alwaysSpawn && !RestaurantHasAvailableTables())
            {
                Debug.Log("Maximum table occupancy reached - not spawning customer party.");
                return;       
            }
            
            bool spawnSuccess;
            CustomerPartyType.PartyComposition party;
            // For example, a setting of 4 with free tables offering 2 and 3 open seats gives 3.
            int maxPartySize = alwaysSpawn ? int.MaxValue : GetMaxPartySize();
            if (partyType != null)
            {
                spawnSuccess = _partySelector.SelectParty(maxPartySize, partyType, out party);
            }
            else
            {
                // Writes back into partyType, so the log and NpcActorParty below use the chosen
                // type.
                spawnSuccess = _partySelector.SelectRandomParty(maxPartySize, out partyType, out party);
            }

            if (!spawnSuccess)
            {
                Debug.LogWarning($"Was unable to select a customer party to spawn (party type:{partyType}, max party size:{maxPartySize})!");
                return;
            }
           
            NpcActorParty newParty = new NpcActorParty {
                PartyType = partyType,
                AssignedTable = assignedTable
            };
            
            Debug.Log($"Spawning customer party {_partyCount} of {party.Members.Length} (type={partyType})");

            // One point is used for the whole party, so all members appear together.
            var spawnPosition = _customerSpawnPosition.GetRandom();
            
            foreach (var member in party.Members)
            {
                // Profile is chosen by Probability weight, then the model is chosen uniformly from
                // that profile.
                var profile = RandomUtils.GetWeightedRandom(member.PossibleProfiles, i => i.Probability);
                var model = profile.Value.PossibleModels.GetRandomItem();

                NpcActor actor = model.Spawn(Runner, spawnPosition.position, spawnPosition.rotation, 
                    $"Customer {++_customerCounter}",
                    (actor) =>
                    {
                        var npcActor = (NpcActor)actor;
                        
                        npcActor.SetFlag(NpcBehaviourFlags.WantsFood);
                        // Reads _partyCount when the callback runs. The count is only raised after
                        // the loop, so members spawned within this call share one id.
                        actor.GetComponent<CharacterModelLoader>().PartyId = (ushort)(_partyCount + 1);
                        
                        profile.Value.AssignTo(npcActor);
                    }).GetComponentInChildren<NpcActor>();
                
                newParty.AddMember(actor);
            }
            
            IncreasePartyCount();
        }

        /// <summary>
        /// Unlike the other SpawnParty, this has no authority, table or size check. It sets no
        /// WantsFood flag or PartyId and leaves _partyCount alone. Members of every composition
        /// returned for partySize go into one returned party.
        /// </summary>
        public NpcActorParty SpawnParty(
            string label, 
            CustomerPartyType partyType, 
            int partySize, 
            System.Action<NpcActor> onBeforeSpawned = null)
        {
            var spawnPosition = _customerSpawnPosition.GetRandom();
            
            NpcActorParty newParty = new NpcActorParty {
                PartyType = partyType
            };

            var compositions = partyType.GetCompositionsForSize(partySize);
            
            foreach (var composition in compositions)
            {
                foreach (var member in composition.Members)
                {
                    var profile = RandomUtils.GetWeightedRandom(member.PossibleProfiles, i => i.Probability);
                    var model = profile.Value.PossibleModels.GetRandomItem();

                    NpcActor actor = model.Spawn(Runner, spawnPosition.position, spawnPosition.rotation, 
                        $"{label} {++_customerCounter}",
                        (actor) =>
                        {
                            // The caller's hook runs before the profile is assigned, so AssignTo
                            // has the final say on anything both set.
                            onBeforeSpawned?.Invoke((NpcActor)actor);
                            profile.Value.AssignTo((NpcActor)actor);
                        })
                    .GetComponentInChildren<NpcActor>();
                
                    newParty.AddMember(actor);
                }
            }
            
            return newParty;
        }
        
        /// <summary>
        /// Spawns a single NPC from the given profile at a random spawn point, using a random model
        /// from that profile.
        /// </summary>
        public NpcActor Spawn(
            string label, 
            NpcProfile profile, 
            System.Action<NpcActor> onBeforeSpawned = null)
        {
            var spawnPosition = _customerSpawnPosition.GetRandom();
            var model = profile.PossibleModels.GetRandomItem();

            return model.Spawn(Runner, spawnPosition.position, spawnPosition.rotation, 
                    $"{label} {++_customerCounter}",
                    (actor) =>
                    {
                        onBeforeSpawned?.Invoke((NpcActor)actor);
                        profile.AssignTo((NpcActor)actor);
                    })
                .GetComponentInChildren<NpcActor>();
        }

        private int GetMaxPartySize()
        {
            int maxPartySettingValue = GameManager.Settings.SharedGameValues.RestaurantMaxPartySize;
            // Max throws on an empty sequence. SpawnParty only reaches this after
            // RestaurantHasAvailableTables confirmed that at least one table is available.
            int maxSeatedAtAvailableTable = GameManager.Restaurant.Tables.Where(table => table.IsAvailable).Select(table => table.Seats.Count(seat => seat.IsAvailable)).Max();
            return Mathf.Min(maxPartySettingValue, maxSeatedAtAvailableTable);
        }
        
        /// <summary>
        /// True while fewer tables are occupied than the current ritual allows and at least one
        /// table is available.
        /// </summary>
        private bool RestaurantHasAvailableTables()
        {
            int maxTablesToOccupy = GetMaxTablesToOccupy();
            // A table counts as occupied whenever it is not available.
            int occupiedTableCount = _restaurant.Tables.Count(t => t.IsAvailable == false);
            return maxTablesToOccupy > occupiedTableCount && _restaurant.Tables.Any(t => t.IsAvailable);
        }

        /// <summary>
        /// Ritual 0 or 1 allows 2 tables. Ritual 2 allows 2 single-player or 3 otherwise, and
        /// ritual 3 allows 3 or 4. Later rituals allow 3 single-player, or else the table count
        /// times the occupancy setting rounded down, for example 10 tables at 0.6 gives 6.
        /// </summary>
        private int GetMaxTablesToOccupy()
        {
            switch (GameManager.Ritual.CurrentRitualNumber)
            {
                case 0:
                case 1:
                    return 2;
                case 2:
                    return GameManager.Settings.SharedGameValues.SinglePlayerMode ? 2 : 3;
                case 3:
                    return GameManager.Settings.SharedGameValues.SinglePlayerMode ? 3 : 4;
                default:
                    int calculatedOccupancy = Mathf.FloorToInt(_restaurant.Tables.Count * GameManager.Settings.SharedGameValues.RestaurantMaxTableOccupancy);
                    return GameManager.Settings.SharedGameValues.SinglePlayerMode ? 3 : calculatedOccupancy;
            }
        }

        public bool SpawnCustomer(CharacterModelDefinition customerToSpawn, Transform spawnLocation)
        {
            if (!HasStateAuthority)
            {
                return false;
            }

            // Spawns one model with no party, flags or profile.
            customerToSpawn.Spawn(Runner, spawnLocation.position, spawnLocation.rotation, $"Customer {++_customerCounter}");
            return true;
        }
        
        /// <summary>
        /// Runs only on the state authority, started from StartSpawning.
        /// </summary>
        private IEnumerator SpawnLoop()
        {
            SpawnRandomParty();
            
            // For rituals 0 and 1 no new timer starts here. Later spawns then come from the no-NPC
            // checks below.
            if (GameManager.Ritual.CurrentRitualNumber > 1)
            {
                NextSpawn(Random.Range(_spawnDelayMin, _spawnDelayMax));
            }
            
            // Cached so that each loop pass does not allocate a new wait.
            WaitForSeconds checkForSpawnDelay = new WaitForSeconds(1f);
            while (true)
            {
                int npcCountAlive = GameManager.NpcActors.Actors.Count(npc => npc.IsAlive);
                int npcCountAll = GameManager.NpcActors.Actors.Count;
                
                // With everyone dead and nothing pending, the next party comes after the
                // post-death delay.
                if ((npcCountAlive == 0) && !_nextSpawnTimer.IsRunning)
                {
                    NextSpawn(_spawnDelayPostDeath);
                }

                // With no NPCs at all, a longer pending wait is cut to the minimum. For example,
                // with a minimum of 10 and one player, the threshold is 15 and the timer resets to
                // 15.
                if ((npcCountAll == 0) && _nextSpawnTimer.RemainingTime(Runner) > OffsetSpawnDelayForPlayerCount(_spawnDelayMin))
                {
                    NextSpawn(_spawnDelayMin);
                }
                
                // Only a timer set by NextSpawn can expire, so the loop idles until one of the
                // branches above has run.
                if(_nextSpawnTimer.Expired(Runner))
                {
                    SpawnRandomParty();
                    NextSpawn(Random.Range(_spawnDelayMin, _spawnDelayMax));
                }
                
                yield return checkForSpawnDelay;
            }
        }

        private void NextSpawn(float delay)
        {
            _nextSpawnTimer = TickTimer.CreateFromSeconds(Runner, OffsetSpawnDelayForPlayerCount(delay));
        }

        /// <summary>
        /// Under 2 players adds 5 seconds, over 2 subtracts 5, and exactly 2 is unchanged. For
        /// example, 3 players and 8 seconds gives 3.
        /// </summary>
        private float OffsetSpawnDelayForPlayerCount(float spawnDelay)
        {
            return GameManager.DifficultyPlayerCount.Value < 2 ? spawnDelay + 5 :
                GameManager.DifficultyPlayerCount.Value > 2 ? spawnDelay - 5 : spawnDelay;
        }

        private void IncreasePartyCount()
        {
            _partyCount++;
            // Resets to 1, not 0, so PartyId (count + 1) stays within 2..65535 after the first
            // wrap.
            if (_partyCount == ushort.MaxValue)
            {
                _partyCount = 1;
            }
        }
        
        private void OnRestaurantOpenChanged()
        {
            // Only the state authority drives spawning; other peers ignore the event.
            if (!HasStateAuthority)
            {
                return;
            }
            
            if (_restaurant.IsOpen)
            {
                StartSpawning();
            }
            else
            {
                StopSpawning();
                ForceAllPartiesToLeave();
            }
        }

        /// <summary>
        /// Re-applies the current open state, so a peer that gains authority starts or stops the
        /// loop.
        /// </summary>
        public void StateAuthorityChanged()
        {
            OnRestaurantOpenChanged();
        }
        
        private void ForceAllPartiesToLeave()
        {
            // Nothing to send away when the game is not busy or no NPCs exist.
            if (!GameManager.IsGameBusy || GameManager.NpcActors.Actors.Count == 0) return;

            TaskScheduler.ScheduleNetworkUpdate(() =>
            {
                foreach (var actor in GameManager.NpcActors.Actors)
                {
                    // Skips actors that are no longer valid network objects.
                    if (actor.IsValidNetworkObject())
                    {
                        // Replaces the actor's flags with ForcedLeaving, so WantsFood and any
                        // other flags are dropped.
                        actor.ReplaceFlags(NpcBehaviourFlags.ForcedLeaving);
                    }
                }
            });
        }
    }
}
