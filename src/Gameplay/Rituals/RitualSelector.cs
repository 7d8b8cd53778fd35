/*
 * Runs a networked vote in a ritual room, where players stand in circles by god statues and the
 * room turns to face the chosen god. Game-state, current-god and single-player changes, player
 * joins and leaves, and statue item changes all lead to a recount of players in the circles. On
 * the state authority, a recount that finds every active player in a circle starts a five-second
 * countdown that ends in picking a god: the god with the most players wins, and a tie is settled
 * by a roll weighted by votes. Networked properties hold the room rotation, the selected god and
 * whether the circles are active, so peers that join late can rebuild the room. RPCs push the
 * counter text, the countdown and the final selection to every peer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Fusion;
using GodspearP.BasicUtilities;
using GodspearP.GTween;
using Bralezo.Scripts.CharacterController;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Random = System.Random;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    using Bralezo.Scripts.Utils;
    using Trailer;
    
    public class RitualSelector : NetworkBehaviour
    {
        
        
        [SerializeField] private TrailerRitualSelection _ritualSelectionAnim;
        /// <summary>
        /// Written only by the state authority, and only while voting is enabled; it holds the sum
        /// of PlayersInArea over all statues from the last recount.
        /// </summary>
        [Networked] private int AmountOfPlayersInCircles { get; set; }
        /// <summary>
        /// Grows by 45 each time a selection starts, then is replaced by the chosen statue's
        /// absolute RoomRotationAmount; late joiners snap the room to this value.
        /// </summary>
        [Networked] private float RitualRoomRotationAmount { get; set; }
        /// <summary>
        /// Stays Gods.None while a vote is open; late joiners use it to tell an open vote from a
        /// finished one.
        /// </summary>
        [Networked] private Gods SelectedRitualGod { get; set; }
        /// <summary>
        /// On each peer the change callback reapplies circle visuals, while the authority also
        /// applies them directly where it writes the flag.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnRitualSelectionCirclesChanged))] private NetworkBool RitualSelectionCirclesAreActive { get; set; }
        /// <summary>
        /// Set only on the authority, since only the authority starts the countdown; null means no
        /// countdown is running.
        /// </summary>
        private Coroutine _countdownCoroutine;
        private Coroutine _textCountdownCoroutine;

        [SerializeField] private EnumDictionary<Gods, RitualGodStatue> _godStatueDictionary = new();
        [SerializeField] private NetworkedEventConfig _ritualSelectionEventConfig;
        [SerializeField] private NetworkedEventConfig _ritualSelectedEventConfig;
        [SerializeField] private TMP_Text _voteAmountText;

        /// <summary>
        /// Read as [counter - 1] for counter 5 down to 1, so the list needs at least five entries,
        /// and index 4 is published first.
        /// </summary>
        [SerializeField] private List<NetworkedEventConfig> _countDownRitualEventConfigs = new();
        [SerializeField] private NetworkedEventConfig _openRestaurantEventConfig;

        /// <summary>
        /// Length of the animated rotation in seconds; half of it is also the delay before the
        /// chosen statue is highlighted.
        /// </summary>
        [SerializeField] private float _rotationTime = 4f;
        
        public UnityEvent OnRitualSelectedInternally = new UnityEvent();

        public override void Spawned()
        {
            SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Subscribe(OnGameStateChanged, true);
            GameManager.God.CurrentGod.Subscribe(OnCurrentGodChanged, true);
            GameManager.Settings.SharedGameValues.SinglePlayerMode.Subscribe(OnSinglePlayerModeChanged, true);
            
            GameManager.Players.PlayerJoined += GameManager_PlayerCountChanged;
            GameManager.Players.PlayerLeft += GameManager_PlayerCountChanged;

            // Proxies spawned mid-session rebuild the room from networked state, while the
            // authority already holds that state.
            if (!HasStateAuthority)
            {
                ApplyLateJoinerRitualRoomVisuals();
            }
            
        }

        private void OnDisable()
        {
            // The guard skips unsubscribing when no GameManager instance exists; statue handlers
            // and countdowns are still cleared below.
            if (SingletonMonoBehaviour<GameManager>.Instance != null)
            {
                SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Unsubscribe(OnGameStateChanged);
                GameManager.God.CurrentGod.Unsubscribe(OnCurrentGodChanged);
                GameManager.Settings.SharedGameValues.SinglePlayerMode.Unsubscribe(OnSinglePlayerModeChanged);

                GameManager.Players.PlayerJoined -= GameManager_PlayerCountChanged;
                GameManager.Players.PlayerLeft -= GameManager_PlayerCountChanged;
            }

            foreach (var kvp in _godStatueDictionary)
            {
                if (kvp.Value != null)
                    kvp.Value.OnItemsChanged -= OnStatueItemsChanged;
            }

            StopCountdowns();
        }

        /// <summary>
        /// A join or leave changes the active player count, and with it both eligibility to vote
        /// and the unanimity check.
        /// </summary>
        void GameManager_PlayerCountChanged(PlayerActor actor) => UpdatePlayersInCircles();
        
        /// <summary>
        /// Toggling single-player mode changes whether one player may vote, so the count is taken
        /// again.
        /// </summary>
        void OnSinglePlayerModeChanged(bool a) => UpdatePlayersInCircles();

        public void StartRitualSelectionProcess()
        {
            // Selection state is owned by the authority, so other peers return here and follow
            // through the networked properties and RPCs.
            if (!HasStateAuthority) return;
            
            SelectedRitualGod = Gods.None;

            RitualSelectionCirclesAreActive = true;

            // The authority updates its own circles here instead of waiting for the change
            // callback.
            SetRitualSelectionCirclesActive(true);
            // Example: a stored 90 becomes 135; the room is snapped to this angle without
            // animation when the game state enters RitualSelection.
            RitualRoomRotationAmount += 45;
            AmountOfPlayersInCircles = 0;

            foreach (var kvp in _godStatueDictionary)
            {
                if (kvp.Key == Gods.None) continue;
                if (kvp.Value == null) continue;

                // Removing the handler before adding it keeps a single subscription per statue if
                // a selection is started twice.
                kvp.Value.OnItemsChanged -= OnStatueItemsChanged;
                kvp.Value.OnItemsChanged += OnStatueItemsChanged;
            }

            // This has an effect only if the game state is already RitualSelection; otherwise the
            // recount returns early.
            UpdatePlayersInCircles();
            _ritualSelectionAnim.SetupRitualRoom();
        }

        public void StopRitualSelectionProcess()
        {
            // Has no authority check, so any peer calling it resets the voice-line count and
            // clears its own statue handlers and countdowns.
            RitualGodVoiceLineCoordinator.SetPlayersChoosingRitual(0);

            foreach (var kvp in _godStatueDictionary)
            {
                if (kvp.Value == null) continue;

                kvp.Value.OnItemsChanged -= OnStatueItemsChanged;
            }

            StopCountdowns();
        }

        void OnStatueItemsChanged(bool itemsDestroyed)
        {
            // Any change to a statue's items, destroyed or not, counts as an interaction and
            // triggers a recount.
            RitualGodVoiceLineCoordinator.RecordInteraction();
            UpdatePlayersInCircles();
        }

        private void OnGameStateChanged(GameStateManager.GameState gameState)
        {
            if (gameState == GameStateManager.GameState.RitualSelection)
            {
                ShowPlayerCounter();
                
                // Only the authority sends the RPC, and animate is false, so every peer snaps to
                // the stored angle.
                if(HasStateAuthority) RPC_RotateRitualRoom(RitualRoomRotationAmount, false);
            }
            else
            {
                HidePlayerCounter();
            }
        }
        
        void OnCurrentGodChanged(Gods god)
        {
            // A None god leaves the current statue highlights unchanged.
            if (god == Gods.None) return;
            
           foreach (var godStatue in _godStatueDictionary)
            {
                if (godStatue.Key == Gods.None) continue;
                if (godStatue.Value == null) continue;
                
                godStatue.Value.SetSelected(godStatue.Key == god);
            }
        }


        void ApplyLateJoinerRitualRoomVisuals()
        {
            _ritualSelectionAnim.SetRitualRoomRotation(RitualRoomRotationAmount);

            // With no god chosen the vote is still open or not yet started, so only the circles'
            // state is mirrored.
            if (SelectedRitualGod == Gods.None)
            {
                SetRitualSelectionCirclesActive(RitualSelectionCirclesAreActive);
                return;
            }

            _ritualSelectionAnim.SetRitualRoomAsSelected();

            foreach (var godStatue in _godStatueDictionary)
            {
                if (godStatue.Key == Gods.None) continue;
                if (godStatue.Value == null) continue;

                godStatue.Value.SetSelected(godStatue.Key == SelectedRitualGod);
            }
        }

        void OnRitualSelectionCirclesChanged()
        {
            SetRitualSelectionCirclesActive(RitualSelectionCirclesAreActive);
        }

        void SetRitualSelectionCirclesActive(bool isActive)
        {
            foreach (var godStatue in _godStatueDictionary)
            {
                if (godStatue.Key == Gods.None) continue;
                if (godStatue.Value == null) continue;

                godStatue.Value.SetRitualSelectionActive(isActive);
            }
        }

        private void ShowPlayerCounter()
        {
            // Visibility depends on the live state, so a counter RPC that arrives outside
            // RitualSelection leaves the text hidden.
            _voteAmountText.enabled = SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Value == GameStateManager.GameState.RitualSelection;
        }

        private void HidePlayerCounter()
        {
            _voteAmountText.enabled = false;
        }

        bool CanPlayersVoteForRitual(int activePlayerCount)
        {
            // Example: one active player outside single-player mode cannot vote; two players, or
            // single-player mode, can.
            return GameManager.Settings.SharedGameValues.SinglePlayerMode.Value || activePlayerCount >= 2;
        }

        string GetPlayerCounterText(int playersInCircles, int activePlayerCount) => 
            CanPlayersVoteForRitual(activePlayerCount) ? $"[{playersInCircles}/{activePlayerCount}] players have selected a ritual." : "Waiting for more players.";

        void UpdateRitualVotingAvailability(int activePlayerCount)
        {
            if (!HasStateAuthority) return;

            // Outside RitualSelection the circles and countdown are left alone.
            if (SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Value != GameStateManager.GameState.RitualSelection)
                return;

            bool canVote = CanPlayersVoteForRitual(activePlayerCount);

            // The flag is written only when it differs, so repeated recounts do not touch the
            // circles again.
            if (RitualSelectionCirclesAreActive != canVote)
            {
                RitualSelectionCirclesAreActive = canVote;
                SetRitualSelectionCirclesActive(canVote);
            }

            if (canVote) return;

            // With voting disabled the authority clears the count, stops any countdown,
            // republishes the selection event and restores the counter on every peer.
            AmountOfPlayersInCircles = 0;
            StopCountdowns();
            GameManager.NetworkedEvents.PublishEvent(_ritualSelectionEventConfig);
            RPC_ShowPlayerCounter();
        }
        
        private void UpdatePlayersInCircles()
        {
            if (SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Value !=
                GameStateManager.GameState.RitualSelection) return;
            
            // Every peer counts, so voice lines get the local count; only the authority goes past
            // the check below.
            var votesPerStatue = GetVotesPerStatue();
            int totalPlayersInCircles = votesPerStatue.Values.Sum();
            var activePlayerCount = Runner.ActivePlayers.Count();
            var ritualVotingEnabled = CanPlayersVoteForRitual(activePlayerCount);

            // The voice-line coordinator sees zero choosers while voting is disabled, even if
            // players stand in circles.
            RitualGodVoiceLineCoordinator.SetPlayersChoosingRitual(ritualVotingEnabled ? totalPlayersInCircles : 0);
            
            if (!HasStateAuthority)
                return;

            RPC_SetPlayerCounter(GetPlayerCounterText(totalPlayersInCircles, activePlayerCount));
            // When voting is disabled this call has already reset the count and countdowns, so the
            // early return below only skips the unanimity check.
            UpdateRitualVotingAvailability(activePlayerCount);

            if (!ritualVotingEnabled)
                return;

            AmountOfPlayersInCircles = totalPlayersInCircles;
            Debug.Log($"Players in ritual circles: {AmountOfPlayersInCircles}");

            // Example: 3 active players and 3 in circles starts the countdown once, and later
            // recounts keep it running; 2 of 3 stops it and reposts the selection event.
            if (AmountOfPlayersInCircles > 0 && AmountOfPlayersInCircles == activePlayerCount)
            {
                if (_countdownCoroutine == null)
                {
                    _countdownCoroutine = StartCoroutine(CountdownToRitual());

                    RPC_StartTextCountdown();
                }
            }
            else
            {
                StopCountdowns();
                
                GameManager.NetworkedEvents.PublishEvent(_ritualSelectionEventConfig);
                RPC_ShowPlayerCounter();
            }
        }

        /// <summary>
        /// Builds the same counter text as a recount; the authority broadcasts it and rechecks
        /// voting, while a proxy writes only its own label.
        /// </summary>
        private void RefreshPlayerCounter()
        {
            var votesPerStatue = GetVotesPerStatue();
            int totalPlayersInCircles = votesPerStatue.Values.Sum();
            var activePlayerCount = Runner.ActivePlayers.Count();

            var counterText = GetPlayerCounterText(totalPlayersInCircles, activePlayerCount);

            if (HasStateAuthority)
            {
                UpdateRitualVotingAvailability(activePlayerCount);
                RPC_SetPlayerCounter(counterText);
            }
            else
            {
                _voteAmountText.text = counterText;
            }
        }

        private void StopCountdowns()
        {
            // Handles that are already null are skipped, so this can be called repeatedly.
            if (_countdownCoroutine != null)
            {
                StopCoroutine(_countdownCoroutine);
                _countdownCoroutine = null;
            }

            if (_textCountdownCoroutine != null)
            {
                StopCoroutine(_textCountdownCoroutine);
                _textCountdownCoroutine = null;
            }
        }

        private IEnumerator CountdownToRitual()
        {
            // Five one-second waits, then the vote is decided; the text countdown on each peer
            // runs in parallel.
            for (float countdownTime = 5; countdownTime > 0; countdownTime--)
            {
                yield return new WaitForSeconds(1f);
            }

            SelectAndStartRitual();
        }

        /// <summary>
        /// Gods with no statue, and the None key, get no entry, so every key here can be looked up
        /// in the statue dictionary.
        /// </summary>
        private Dictionary<Gods, int> GetVotesPerStatue()
        {
            var votes = new Dictionary<Gods, int>();

            foreach (var statueKVP in _godStatueDictionary)
            {
                if (statueKVP.Key == Gods.None) continue;
                if (statueKVP.Value == null) continue;

                votes.Add(statueKVP.Key, statueKVP.Value.PlayersInArea);
            }

            return votes;
        }

        private void SelectAndStartRitual()
        {
            StopCountdowns();

            // The selected event is published before the tally.
            GameManager.NetworkedEvents.PublishEvent(_ritualSelectedEventConfig);

            foreach (var statueKVP in _godStatueDictionary)
            {
                if (statueKVP.Key == Gods.None) continue;
                if (statueKVP.Value == null) continue;

                // Unsubscribing here keeps item changes during the room rotation from starting
                // another recount.
                statueKVP.Value.OnItemsChanged -= OnStatueItemsChanged;
            }

            var votesPerStatue = GetVotesPerStatue();

            if (votesPerStatue.Count == 0)
            {
                return;
            }

            var selectedRitualGods = new List<Gods>();

            // Collects every god tied for the highest count. Example: A=2, B=3, C=3 gives [A],
            // then [B] because 3 > 2, then [B, C] on the tie.
            for (int i = 0; i < votesPerStatue.Count; i++)
            {
                if (selectedRitualGods.Count == 0)
                {
                    selectedRitualGods.Add(votesPerStatue.ElementAt(i).Key);
                    continue;
                }

                var currentVotes = votesPerStatue.ElementAt(i).Value;
                if(currentVotes > votesPerStatue[selectedRitualGods[0]])
                {
                    selectedRitualGods.Clear();
                    selectedRitualGods.Add(votesPerStatue.ElementAt(i).Key);
                    continue;
                }

                if(currentVotes == votesPerStatue[selectedRitualGods[0]])
                {
                    selectedRitualGods.Add(votesPerStatue.ElementAt(i).Key);
                    continue;
                }
            }

            if(selectedRitualGods.Count == 0)
                return;

            // A clear winner is selected with no random roll.
            if(selectedRitualGods.Count == 1)
            {
                SelectRitual(selectedRitualGods[0]);
                return;
            }

            // If there's a split vote between two or more gods, the god entering the ritual will be the one weighted 
            // based on the amount of players that voted for that god. 
            // This means the more players vote for a particular god, the higher the chance they will be selected for the ritual
            
            var totalVotes = 0;
            foreach (var god in selectedRitualGods)
            {
                totalVotes += votesPerStatue[god];
            }

            // The upper bound is exclusive, so roll is in [0, totalVotes). Example: B=3 and C=3
            // give a total of 6; rolls 0-2 pick B and 3-5 pick C.
            int roll = UnityEngine.Random.Range(0, totalVotes);

            int cummulative = 0;
            foreach (var god in selectedRitualGods)
            {
                // Walks the tied gods in order, adding each god's votes, and picks the first god
                // whose running total passes the roll.
                cummulative += votesPerStatue[god];
                if (roll < cummulative)
                {
                    SelectRitual(god);
                    return;
                }
            }
        }

        private IEnumerator TextCountdownCoroutine()
        {
            // Publishes the configs for 5, 4, 3, 2 and 1 a second apart; this runs on every peer
            // through the RPC, so each peer publishes its own sequence.
            int counter = 5;

            while (counter > 0)
            {
                GameManager.NetworkedEvents.PublishEvent(_countDownRitualEventConfigs[counter - 1]);
                
                yield return new WaitForSeconds(1f);
                counter--;
            }
        }

        private void SelectRitual(Gods god)
        {
            // The statue's angle is absolute and replaces the accumulated rotation rather than
            // adding to it.
            float goalRotation = _godStatueDictionary[god].RoomRotationAmount;
        
            // The networked state is set before the RPC, so a peer that joins during the rotation
            // sees the room as selected.
            RitualSelectionCirclesAreActive = false;
            SelectedRitualGod = god;
            RitualRoomRotationAmount = goalRotation;

            RPC_OnRitualSelected(god, goalRotation);
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_StartTextCountdown()
        {
            // Runs on every peer, and each stores its own handle so it can be stopped locally.
            if (_textCountdownCoroutine != null)
                StopCoroutine(_textCountdownCoroutine);
            _textCountdownCoroutine = StartCoroutine(TextCountdownCoroutine());
        }
        
        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_ShowPlayerCounter()
        {
            // Stops the text countdown on every peer; the authority's vote countdown is stopped
            // separately through StopCountdowns.
            if (_textCountdownCoroutine != null)
            {
                StopCoroutine(_textCountdownCoroutine);
                _textCountdownCoroutine = null;
            }

            ShowPlayerCounter();
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_RotateRitualRoom(float rotationAmount, bool animate)
        {
            // False snaps the room to the angle at once; true tweens it over _rotationTime.
            if(animate)
                _ritualSelectionAnim.RotateRitualRoom(rotationAmount, _rotationTime);
            else
                _ritualSelectionAnim.SetRitualRoomRotation(rotationAmount);
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_SetPlayerCounter(string amountInCirclesText)
        {
            // The text is always updated, but whether it shows still depends on the current game
            // state.
            _voteAmountText.text = amountInCirclesText;
            ShowPlayerCounter();
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_OnRitualSelected(Gods god, float rotationAmount)
        {
            // Only the authority activates the ritual, and it hands over a callback that publishes
            // the open-restaurant event.
            if(HasStateAuthority)
                GameManager.Ritual.ActivateRitualForGod(god, () => GameManager.NetworkedEvents.PublishEvent(_openRestaurantEventConfig));
            
            // Every peer plays the rotation toward the winning statue's angle, using its local
            // _rotationTime.
            _ritualSelectionAnim.RotateRitualRoomAndSetAsSelected(rotationAmount, _rotationTime);

            foreach (var statueKVP in _godStatueDictionary)
            {
                if (statueKVP.Key == Gods.None) continue;
                if (statueKVP.Value == null) continue;

                if (statueKVP.Key != god)
                {
                    // Statues that lost are un-highlighted at once.
                    statueKVP.Value.SetSelected(false);
                }
                else
                {
                    // The chosen statue is highlighted halfway through the room rotation, while
                    // the others are taken out of the vote right away.
                    LeanTween.delayedCall(statueKVP.Value.gameObject, _rotationTime / 2f, () => statueKVP.Value.SetSelected(true));
                }
            }
        }
    }
}
