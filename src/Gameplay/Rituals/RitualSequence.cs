/*
 * Drives the ritual flow on the state authority by reacting to game-state changes. It starts
 * ritual selection, mirrors the items in the drop area into the active ritual, and waits until
 * players are in the ritual room. It then consumes the required items and runs the ghost sequence
 * and completion effect, whose finish moves the game to RitualCompleted. That state grants the
 * reward, shows a popup through an RPC on every client, and after a tick-timer delay returns to
 * ritual selection. The drop-area subscription exists only while a ritual is in progress, and at
 * most one player-wait coroutine runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Analytics;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Locations;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    public partial class RitualSequence : NetworkBehaviour
    {
        /// <summary>
        /// Its ItemsInArea are sent as the active ritual's items, and required items are despawned
        /// from it when the ceremony starts.
        /// </summary>
        [SerializeField] private ItemDropArea _ritualIngredientDropZone;
        [SerializeField] private RitualIngredientDropZone _visualRitualIngredientDropZone;
        [SerializeField] private RitualSelector _ritualSelector;
        [SerializeField] private TextMeshProUGUI _moveToRitualRoomText;
        [SerializeField] private RitualGhostSequence _ghostSequence;
        [SerializeField] private RitualCompletionEffectManager _completionEffectManager;
        /// <summary>
        /// Delay in seconds handed to ShowRewardPopup on each client.
        /// </summary>
        [SerializeField] private float _rewardPopupDelay;
        [SerializeField] private Transform _itemRewardSpawnPoint;
        /// <summary>
        /// Seconds after RitualCompleted before FixedUpdateNetwork moves the game back to
        /// WaitingForPlayersToSelectRitual.
        /// </summary>
        [SerializeField] private float _selectRitualDelay = 2f;
        [SerializeField] private NetworkedEventConfig _performTheCeremonyEventConfig;
        [SerializeField] private NetworkedEventConfig _ritualCompletedEventConfig;
        [SerializeField] private NetworkedEventConfig _goToRitualRoomEventConfig;
        [SerializeField] private PopupMessage _oneMoreIngredientMessage;
        [SerializeField] private PopupMessage _goToTheRitualRoomMessage;
        /// <summary>
        /// None means no countdown is pending. It is set in RitualCompleted and reset after it
        /// expires, so the return to selection fires once.
        /// </summary>
        private TickTimer _selectRitualCountdown = TickTimer.None;

        private bool _ritualSequenceOngoing;
        /// <summary>
        /// Highest ritual number for which the one-ingredient popup was sent. For example, once it
        /// is 3, ritual 3 never sends that popup again, and ritual 4 can send it once.
        /// </summary>
        private int _oneIngredientAwayMessageShown;

        /// <summary>
        /// Null when no wait is running. Holding the handle lets the wait be stopped before a new
        /// one starts or on disable.
        /// </summary>
        private Coroutine _waitingForPlayersCoroutine;

        private void OnEnable()
        {
            // Most handlers wired here check HasStateAuthority themselves. The
            // completion-percentage handler runs on every peer so the effect updates everywhere.
            SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Subscribe(OnUpdateRitualState, false);
            GameManager.Ritual.ActiveRuntimeRitual.Subscribe(RitualStatusUpdated, true);
            GameManager.Players.PlayerJoined += ActivePlayersChanged;
            GameManager.Players.PlayerLeft += ActivePlayersChanged;
            _ghostSequence.RitualCompletionPercentageChanged += OnRitualCompletionPercentageChanged;
            _completionEffectManager.EffectCompleted += OnRitualCompletionEffectCompleted;
        }
        
        private void OnDisable()
        {
            // OnEnable never adds this handler. It is added only in RitualInProgress, and removing
            // it here covers being disabled mid-ritual.
            _ritualIngredientDropZone.OnItemsChanged -= IngredientsInAreaUpdated;
            SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Unsubscribe(OnUpdateRitualState);
            GameManager.Ritual.ActiveRuntimeRitual.Unsubscribe(RitualStatusUpdated);
            GameManager.Players.PlayerJoined -= ActivePlayersChanged;
            GameManager.Players.PlayerLeft -= ActivePlayersChanged;
            _ghostSequence.RitualCompletionPercentageChanged -= OnRitualCompletionPercentageChanged;
            _completionEffectManager.EffectCompleted -= OnRitualCompletionEffectCompleted;
            // Stops a pending wait so it cannot change the game state after this component is
            // disabled.
            StopWaitingForPlayers();
        }

        /// <summary>
        /// itemsDestroyed is ignored. Every change resends the full list of item data in the area,
        /// one entry per item.
        /// </summary>
        private void IngredientsInAreaUpdated(bool itemsDestroyed = false)
        {
            if (HasStateAuthority == false)
                return;
            
            GameManager.Ritual.SetRitualItems(_ritualIngredientDropZone.ItemsInArea.ToList().ConvertAll(item => item.Data));
        }

        /// <summary>
        /// Runs whenever the active runtime ritual changes. Only in the two in-progress states does
        /// it pick one of three outcomes, and it sets the state in each of them.
        /// </summary>
        private void RitualStatusUpdated(RuntimeRitual runtimeRitual)
        {
            if (HasStateAuthority == false)
                return;
            
            switch (SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Value)
            {
                case GameStateManager.GameState.RitualInProgress:
                case GameStateManager.GameState.WaitingForPlayersToCompleteRitual:
                    // When all required ingredients are inside the ritual room, request players to move
                    if (AllIngredientsInArea(runtimeRitual))
                    {
                        // Sets WaitingForPlayersToCompleteRitual even if already in it, and the
                        // go-to-room popup is sent again on each ritual update that finds
                        // everything present.
                        SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.UpdateGameState(
                            GameStateManager.GameState.WaitingForPlayersToCompleteRitual);
                        RPC_ShowGoToRitualRoomPopup();
                    }
                    else if (_oneIngredientAwayMessageShown < GameManager.Ritual.CurrentRitualNumber && IsOneIngredientAwayFromCompletion(runtimeRitual))
                    {
                        // Stores this ritual number so a later update that is still one away takes
                        // the plain branch below instead.
                        _oneIngredientAwayMessageShown = GameManager.Ritual.CurrentRitualNumber;
                        // Also drops back from WaitingForPlayersToCompleteRitual if an item was
                        // taken out again.
                        SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.UpdateGameState(
                            GameStateManager.GameState.RitualInProgress);
                        RPC_ShowOneIngredientLeftPopup();
                    }
                    else
                    {
                        // Covers zero missing units that still failed the full check, two or more
                        // missing, and a repeat of the one-away case for the same ritual.
                        SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.UpdateGameState(
                            GameStateManager.GameState.RitualInProgress);
                    }

                    break;
            }
        }

        private bool IsOneIngredientAwayFromCompletion(RuntimeRitual runtimeRitual)
        {
            // A null ritual gives null lists, and the method then returns false.
            List<RitualItem> requirements = runtimeRitual?.GetRequirements();
            List<RitualItem> currentIngredients = runtimeRitual?.CurrentIngredients;

            if (requirements == null || requirements.Count == 0 || currentIngredients == null)
            {
                return false;
            }

            // missingCount sums the units still needed, and ingredientsCount sums the present
            // units that match a requirement.
            int missingCount = 0;
            int ingredientsCount = 0;

            foreach (RitualItem requiredItem in requirements)
            {
                var currentItem = currentIngredients.Find(item => item.ItemData == requiredItem.ItemData);
                ingredientsCount += currentItem?.Amount ?? 0;
                
                // Each shortfall is clamped at zero, so a surplus of one item never offsets a
                // shortage of another. Example: needing 3 herbs and 2 candles with 5 herbs and 1
                // candle present gives 0 + 1 = 1 missing.
                missingCount += Math.Max(0, requiredItem.Amount - (currentItem?.Amount ?? 0));
                
                
                // Leaves early once two units are missing, before money is counted.
                if (missingCount > 1)
                {
                    return false;
                }
            }
            
            // At least one matching unit must be present. Needing 1 herb with nothing supplied
            // gives missingCount 1 but returns false here.
            if (ingredientsCount == 0)
            {
                return false;
            }
            
            // Each unpaid money unit counts as one missing unit. With every item present and 1
            // money still owed the result is true, but with one item short and any money owed it
            // is false.
            missingCount += Mathf.Max(runtimeRitual.MoneyRequired - runtimeRitual.MoneySupplied, 0);
            
            return missingCount == 1;
        }

        private bool AllIngredientsInArea(RuntimeRitual runtimeRitual)
        {
            // A null ritual, an empty requirement list or a null ingredient list all return false,
            // so a ritual with no requirements never counts as complete.
            List<RitualItem> requirements = runtimeRitual?.GetRequirements();
            List<RitualItem> currentIngredients = runtimeRitual?.CurrentIngredients;

            if (requirements == null || requirements.Count == 0)
            {
                return false;
            }

            if (currentIngredients == null)
            {
                return false;
            }

            // Runs on every ritual update in the in-progress states, so the log repeats as items
            // change.
            Debug.Log($"Required items: {string.Join(", ", requirements.Select(item => $"{item.ItemData.name} x{item.Amount}"))}");

            // Check each required ingredient
            foreach (RitualItem requiredItem in requirements)
            {
                // Matches on the item-data reference and takes the first matching entry. Amounts
                // above the requirement still pass.
                var currentItem = currentIngredients?.Find(item => item.ItemData == requiredItem.ItemData);
                if (currentItem == null || currentItem.Amount < requiredItem.Amount)
                {
                    return false;
                }
            }

            // Check money requirements
            return runtimeRitual.MoneySupplied >= runtimeRitual.MoneyRequired;
        }
        
        /// <summary>
        /// Runs on each game-state change. The authority handles the new state and sometimes moves
        /// straight on to the next one.
        /// </summary>
        private void OnUpdateRitualState(GameStateManager.GameState gameState)
        {
            if (HasStateAuthority == false)
                return;
            
            // Any state change cancels a pending player wait, and the
            // WaitingForPlayersToCompleteRitual case starts it again.
            StopWaitingForPlayers();
            if (gameState != GameStateManager.GameState.RitualInProgress && gameState != GameStateManager.GameState.WaitingForPlayersToCompleteRitual)
            {
                // Outside the two in-progress states the drop area stops feeding ritual items.
                _ritualIngredientDropZone.OnItemsChanged -= IngredientsInAreaUpdated;
            }

            switch (gameState)
            {
                case GameStateManager.GameState.WaitingForPlayersToSelectRitual:
                    // Passes straight through to RitualSelection.
                    SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.RitualSelection);
                    break;
                
                case GameStateManager.GameState.RitualSelection:
                    _ritualSelector.StartRitualSelectionProcess();
                    break;

                case GameStateManager.GameState.RitualInProgress:
                    // Removing before adding keeps a single subscription when RitualInProgress is
                    // set again, which RitualStatusUpdated does on most updates.
                    _ritualIngredientDropZone.OnItemsChanged -= IngredientsInAreaUpdated;
                    _ritualIngredientDropZone.OnItemsChanged += IngredientsInAreaUpdated;
                    // Sends the current area contents at once, so items dropped earlier count.
                    IngredientsInAreaUpdated();
                    break;
                
                case GameStateManager.GameState.WaitingForPlayersToCompleteRitual:
                    // After the networked event, checks once per second until every valid player
                    // is in the ritual room.
                    GameManager.NetworkedEvents.PublishEvent(_goToRitualRoomEventConfig);
                    StartWaitingForPlayers();
                    break;
                
                case GameStateManager.GameState.RitualReadyToComplete:
                    // All players are in the ritual lobby, start the ritual sequence and consume ingredients
                    GameManager.NetworkedEvents.PublishEvent(_performTheCeremonyEventConfig);
                    // Despawns only the required number of matching items, and any extra items
                    // stay in the area.
                    ConsumeRequiredIngredients();
                    // The ghost sequence's percentage feeds this effect, and its EffectCompleted
                    // moves the game to RitualCompleted.
                    _completionEffectManager.SpawnRandomEffect();
                    _ghostSequence.StartGhostSequence();
                    _ritualIngredientDropZone.OnItemsChanged -= IngredientsInAreaUpdated;
                    break;
                
                case GameStateManager.GameState.RitualCompleted:
                    GameManager.NetworkedEvents.PublishEvent(_ritualCompletedEventConfig);
                    _ghostSequence.StopGhostSequence();
                    _completionEffectManager.DestroyEffect();
                    
                    GameManager.Ritual.RegisterActiveRitualCompleted();
                    
                    // The reward is granted at the spawn point by the authority only. Clients get
                    // it as a resource id in the RPC and look it up themselves.
                    RitualRewardConfiguration reward = GameManager.Ritual.ActiveRuntimeRitual.Value.Reward;
                    
                    GameManager.Rewards.GrantReward(reward, _itemRewardSpawnPoint.position);
                    
                    RPC_ShowRewardPopup(reward.ToNetworkResourceId(), (Gods)GameManager.God.CurrentGod);
                    
                    // FixedUpdateNetwork checks this timer.
                    _selectRitualCountdown = TickTimer.CreateFromSeconds(Runner, _selectRitualDelay);
                    break;
                
                case GameStateManager.GameState.RitualFailed:
                    _ghostSequence.StopGhostSequence();
                    _completionEffectManager.DestroyEffect();
                    
                    _ritualIngredientDropZone.OnItemsChanged -= IngredientsInAreaUpdated;
                    
                    // Loops back to the state that this method forwards to RitualSelection.
                    SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.WaitingForPlayersToSelectRitual);
                    break;
            }
        }

        public override void FixedUpdateNetwork()
        {
            if (HasStateAuthority == false)
                return;
            
            // Resetting the timer to None after it expires keeps the state change from repeating
            // on later ticks.
            if (_selectRitualCountdown.Expired(Runner))
            {
                _selectRitualCountdown = TickTimer.None;
                SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.WaitingForPlayersToSelectRitual);
            }
        }

        private void ActivePlayersChanged(PlayerActor player)
        {
            // When a player joins or leaves during RitualReadyToComplete, the authority calls
            // StartGhostSequence again.
            if (HasStateAuthority &&
                SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Value ==
                GameStateManager.GameState.RitualReadyToComplete)
                _ghostSequence.StartGhostSequence();
        }
        
        private void OnRitualCompletionPercentageChanged(float percentage)
        {
            // Runs on every peer and forwards the ghost progress to the effect.
            _completionEffectManager.SetCompletionPercentage(percentage);
        }
        
        private void OnRitualCompletionEffectCompleted()
        {
            // Only the authority turns the finished effect into a state change.
            if (HasStateAuthority)
            {
                SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.RitualCompleted);
            }
        }
        
        private void StartWaitingForPlayers()
        {
            // Stopping first means at most one wait coroutine runs.
            StopWaitingForPlayers();
            _waitingForPlayersCoroutine = StartCoroutine(WaitingForPlayersCoroutine());
        }
        
        private void StopWaitingForPlayers()
        {
            if (_waitingForPlayersCoroutine == null)
                return;
            
            StopCoroutine(_waitingForPlayersCoroutine);
            _waitingForPlayersCoroutine = null;
        }
        
        private void ConsumeRequiredIngredients()
        {
            if (HasStateAuthority == false)
                return;

            // If there are no requirements, nothing is despawned.
            List<RitualItem> requirements = GameManager.Ritual.ActiveRuntimeRitual?.Value.GetRequirements();
            
            if (requirements == null)
                return;

            // Create a list to track which items we've already consumed
            List<Item> remainingItems = _ritualIngredientDropZone.ItemsInArea.Where(item => item != null).ToList();

            // Handle items consumption
            foreach (RitualItem requiredItem in requirements)
            {
                // Each matching Item counts as one unit, so Amount items with this data are
                // despawned. Null entries were filtered out above.
                int remainingAmount = requiredItem.Amount;

                // Find and consume matching items
                for (int i = 0; i < remainingItems.Count && remainingAmount > 0;)
                {
                    Item item = remainingItems[i];

                    if (item.Data == requiredItem.ItemData)
                    {
                        // Taking the item out of remainingItems means a later requirement with the
                        // same data cannot despawn it again.
                        remainingItems.RemoveAt(i);
                        item.Runner.Despawn(item.Object);
                        remainingAmount--;
                    }
                    else
                    {
                        // The index advances only on a mismatch, because RemoveAt shifts the next
                        // item into slot i. Example: with [A,B,A] and 2 A needed, index 0 is
                        // removed, B is skipped, and the A now at index 1 is removed.
                        i++;
                    }
                }
            }
        }
        
        private IEnumerator WaitingForPlayersCoroutine()
        {
            // Waits one frame before the first check, then checks once per second.
            yield return null;

            while (AllPlayersInRitualRoom() == false)
            {
                yield return new WaitForSeconds(1f);
            }
            
            // The next state depends on the state when all players arrive, and if neither matches,
            // nothing changes.
            if (SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState ==
                GameStateManager.GameState.WaitingForPlayersToSelectRitual)
            {
                SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.UpdateGameState(
                    GameStateManager.GameState.RitualSelection);
            } else if (SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState ==
                       GameStateManager.GameState.WaitingForPlayersToCompleteRitual)
            {
                SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.UpdateGameState(
                    GameStateManager.GameState.RitualReadyToComplete);
            }
            
            // Clears the handle so StopWaitingForPlayers does not try to stop a finished
            // coroutine.
            _waitingForPlayersCoroutine = null;
        }
        
        /// <summary>
        /// Sent by the authority and shown on every client, including the sender.
        /// </summary>
        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_ShowGoToRitualRoomPopup()
        {
            _goToTheRitualRoomMessage.Show();
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_ShowOneIngredientLeftPopup()
        {
            _oneMoreIngredientMessage.Show();
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_ShowRewardPopup(ushort rewardId, Gods god)
        {
            var reward = GameManager.GetResource<RitualRewardConfiguration>(rewardId);
            // If the lookup finds no reward, no popup is shown.
            if (reward != null)
            {
                GameManager.Rewards.ShowRewardPopup(reward, RewardType.Favour, god, _rewardPopupDelay);
            }
        }

        private bool AllPlayersInRitualRoom()
        {
            foreach (PlayerActor player in GameManager.Players.Players)
            {
                // Only players passing IsValidNetworkObject must be in the ritual room, so with no
                // valid players this returns true at once.
                if (player.IsValidNetworkObject() && player.Location.Value != Location.RitualRoom)
                    return false;
            }

            return true;
        }
    }
}
