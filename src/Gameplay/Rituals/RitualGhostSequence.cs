/*
 * Runs a round, on the state authority only, in which each alive player is paired with a dance
 * ghost. A start or stop request from any peer goes by RPC to the state authority. To start, it
 * clears any previous round, collects alive players, shuffles the ghosts and gives each player a
 * ghost, an emote and a target player, who is another player whenever there are two or more. Each
 * ghost's correct-started and interrupted events raise and lower a shared counter and report a
 * completion fraction. When every ghost is satisfied the round ends, OnGhostSequenceFinished fires
 * and the ghosts are released. A player joining, leaving or changing life state during a round
 * rebuilds it with the new set of players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    public partial class RitualGhostSequence : NetworkBehaviour
    {
        /// <summary>
        /// Carries the fraction of ghosts currently satisfied, from 0 to 1. It is raised only on
        /// state-authority code paths, because the counter changes only there.
        /// </summary>
        public event Action<float> RitualCompletionPercentageChanged;

        [SerializeField] private List<RitualDanceGhost> _danceGhosts = new();
        /// <summary>
        /// Inclusive upper bound for each ghost's random emote id, so with 3 a ghost gets 1, 2 or
        /// 3.
        /// </summary>
        [SerializeField, Min(1)] private int _maxEmoteId = 1;

        /// <summary>
        /// Goes up on each correct-started event and down on each interruption, never below zero.
        /// </summary>
        private int _correctPlaceAndDanceCount;
        /// <summary>
        /// Set to the number of players when a round starts and zero outside a round, so a full
        /// house means every ghost is satisfied at the same time.
        /// </summary>
        private int _requiredCorrectPlaceAndDanceCount;
        /// <summary>
        /// While this is false, ghost callbacks and roster changes are ignored.
        /// </summary>
        private bool _isInGhostSequence;
        /// <summary>
        /// Holds exactly the ghosts subscribed this round, so cleanup can unsubscribe and reset
        /// them.
        /// </summary>
        private readonly List<RitualDanceGhost> _activeGhosts = new();


        public UnityEngine.Events.UnityEvent OnGhostSequenceFinished = new();


        public override void Spawned()
        {
            // Only the state authority listens for roster and life-state changes, because only it
            // runs the round; Despawned uses the same check so subscribe and unsubscribe stay
            // paired.
            if (!HasStateAuthority)
            {
                return;
            }

            GameManager.Players.PlayerJoined += OnPlayersModified;
            GameManager.Players.PlayerLeft += OnPlayersModified;
            GameEvents.GameEvent.AddListener<LifeStateChangedEvent>(OnLifeStateChanged);
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (!HasStateAuthority)
            {
                return;
            }

            GameManager.Players.PlayerJoined -= OnPlayersModified;
            GameManager.Players.PlayerLeft -= OnPlayersModified;
            GameEvents.GameEvent.RemoveListener<LifeStateChangedEvent>(OnLifeStateChanged);
        }

        private void OnLifeStateChanged(LifeStateChangedEvent lifeStateChanged)
        {
            // Only valid player actors count, so other actors changing life state don't restart
            // the round.
            if (lifeStateChanged.Actor is not PlayerActor player || !player.IsValidNetworkObject())
            {
                return;
            }

            OnPlayersModified(player);
        }

        /// <summary>
        /// Rebuilds the round from scratch, which resets progress to zero and draws new pairings;
        /// the player argument is not used.
        /// </summary>
        private void OnPlayersModified(PlayerActor player)
        {
            if (_isInGhostSequence)
            {
                StartGhostSequenceOnStateAuthority();
            }
        }

        public void StartGhostSequence()
        {
            if (!HasStateAuthority)
            {
                RPC_RequestStartGhostSequence();
            }
            else
            {
                StartGhostSequenceOnStateAuthority();
            }
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_RequestStartGhostSequence()
        {
            StartGhostSequenceOnStateAuthority();
        }

        private void StartGhostSequenceOnStateAuthority()
        {
            // Stopping first unsubscribes and cleans ghosts from a previous round, so a reused
            // ghost can't carry duplicate handlers and be counted twice.
            StopGhostSequenceOnStateAuthority();

            var playersForRound = GetActivePlayers();
            var requiredCount = playersForRound.Count;

            // With no alive players the round stays stopped, since the state was already cleared
            // above.
            if (requiredCount <= 0)
            {
                Debug.LogWarning("Cannot start ghost sequence because there are no active players.");
                return;
            }

            var shuffledGhosts = _danceGhosts.Where(g => g != null).ToList();
            // Each player needs a different ghost, so having fewer non-null ghosts than players
            // aborts the round with the state still stopped.
            if (shuffledGhosts.Count < requiredCount)
            {
                Debug.LogError($"Not enough ghosts. Need {requiredCount}, but only have {shuffledGhosts.Count}.");
                return;
            }

            _isInGhostSequence = true;
            _correctPlaceAndDanceCount = 0;
            _requiredCorrectPlaceAndDanceCount = requiredCount;
            RitualCompletionPercentageChanged?.Invoke(0f);
            Shuffle(shuffledGhosts);

            // Viewers, targets and ghosts share index positions: the viewer at index i watches
            // ghost i, which is set up with target i; for example, players A, B, C might get
            // targets B, C, A.
            var participatingPlayers = new List<PlayerActor>(playersForRound);
            var targetPlayers = CreateTargetAssignments(participatingPlayers);

            for (var assignmentIndex = 0; assignmentIndex < requiredCount; assignmentIndex++)
            {
                var ghost = shuffledGhosts[assignmentIndex];
                var viewer = participatingPlayers[assignmentIndex];
                var targetPlayer = targetPlayers[assignmentIndex];
                // Random.Range with int arguments excludes the upper bound, hence the +1.
                var ghostEmoteId = UnityEngine.Random.Range(1, _maxEmoteId + 1);
                ghost.OnTargetCorrectStarted += OnGhostCorrectStarted;
                ghost.OnTargetCorrectInterrupted += OnGhostCorrectInterrupted;

                ghost.SetupGhost(viewer, targetPlayer, ghostEmoteId);
                _activeGhosts.Add(ghost);
            }
        }

        public void StopGhostSequence()
        {
            if (!HasStateAuthority)
            {
                RPC_RequestStopGhostSequence();
            }
            else
            {
                StopGhostSequenceOnStateAuthority();
            }
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_RequestStopGhostSequence()
        {
            StopGhostSequenceOnStateAuthority();
        }

        private void StopGhostSequenceOnStateAuthority()
        {
            // The flag is cleared before cleanup so late ghost callbacks are ignored.
            _isInGhostSequence = false;
            _correctPlaceAndDanceCount = 0;
            _requiredCorrectPlaceAndDanceCount = 0;
            CleanupActiveGhosts();
        }

        /// <summary>
        /// For example, with three players the counts go 1/3, then 2/3, then 3/3, which finishes
        /// the round; an interruption in between moves the count back down.
        /// </summary>
        private void OnGhostCorrectStarted(RitualDanceGhost ghost)
        {
            if (!HasStateAuthority || !_isInGhostSequence)
            {
                return;
            }

            _correctPlaceAndDanceCount++;
            NotifyRitualCompletionPercentageChanged();
            Debug.Log($"Correct player entered. Count: {_correctPlaceAndDanceCount}/{_requiredCorrectPlaceAndDanceCount}");

            if (_correctPlaceAndDanceCount >= _requiredCorrectPlaceAndDanceCount)
            {
                FinishGhostSequence();
            }
        }

        private void OnGhostCorrectInterrupted(RitualDanceGhost ghost)
        {
            if (!HasStateAuthority || !_isInGhostSequence)
            {
                return;
            }

            // The clamp keeps the count at zero or above if interruptions outnumber starts.
            _correctPlaceAndDanceCount = Mathf.Max(0, _correctPlaceAndDanceCount - 1);
            NotifyRitualCompletionPercentageChanged();
            Debug.Log($"Correct player exited. Count: {_correctPlaceAndDanceCount}/{_requiredCorrectPlaceAndDanceCount}");
        }

        private void FinishGhostSequence()
        {
            if (!HasStateAuthority)
            {
                return;
            }

            // The flag is cleared before listeners run, so ghost events raised while they run are
            // ignored.
            _isInGhostSequence = false;

            OnGhostSequenceFinished.Invoke();

            Debug.Log("Ritual finished!!");
            _correctPlaceAndDanceCount = 0;
            _requiredCorrectPlaceAndDanceCount = 0;
            CleanupActiveGhosts();
        }

        private void CleanupActiveGhosts()
        {
            foreach (var ghost in _activeGhosts)
            {
                // Unity's null check also skips ghosts that have been destroyed since setup.
                if (ghost == null)
                {
                    continue;
                }

                ghost.OnTargetCorrectStarted -= OnGhostCorrectStarted;
                ghost.OnTargetCorrectInterrupted -= OnGhostCorrectInterrupted;
                ghost.CleanupGhost();
            }

            _activeGhosts.Clear();
        }

        /// <summary>
        /// Returns only valid network players whose life state is Alive, in roster order.
        /// </summary>
        private List<PlayerActor> GetActivePlayers()
        {
            var activePlayers = new List<PlayerActor>();
            var players = GameManager.Players.Players;

            foreach (var playerActor in players)
            {
                if (!playerActor.IsValidNetworkObject())
                {
                    continue;
                }

                if (playerActor.LifeStatus.LifeState != LifeState.Alive)
                {
                    continue;
                }

                activePlayers.Add(playerActor);
            }

            return activePlayers;
        }

        /// <summary>
        /// Returns a list aligned with the viewers where entry i is the player that viewer i must
        /// find. Zero or one viewer gets a copy, so a lone player targets themselves. Otherwise up
        /// to 100 shuffles are tried until nobody targets themselves; if none succeeds, each viewer
        /// takes the next one.
        /// </summary>
        private List<PlayerActor> CreateTargetAssignments(List<PlayerActor> viewers)
        {
            if (viewers.Count <= 1)
            {
                return new List<PlayerActor>(viewers);
            }

            var shuffledTargets = new List<PlayerActor>(viewers);
            for (var attempt = 0; attempt < 100; attempt++)
            {
                Shuffle(shuffledTargets);
                var hasSelfAssignment = false;
                for (var index = 0; index < viewers.Count; index++)
                {
                    if (viewers[index] == shuffledTargets[index])
                    {
                        hasSelfAssignment = true;
                        break;
                    }
                }

                if (hasSelfAssignment)
                {
                    continue;
                }

                return new List<PlayerActor>(shuffledTargets);
            }

            var fallbackTargets = new List<PlayerActor>();
            for (var i = 0; i < viewers.Count; i++)
            {
                // For A, B, C this gives A→B, B→C, C→A; with at least two viewers here, nobody
                // gets themselves.
                var nextIndex = (i + 1) % viewers.Count;
                fallbackTargets.Add(viewers[nextIndex]);
            }

            return fallbackTargets;
        }

        /// <summary>
        /// In-place Fisher–Yates shuffle; Range(0, i + 1) picks from 0 to i inclusive, so an
        /// element can stay where it is.
        /// </summary>
        private static void Shuffle<T>(IList<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var swapIndex = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[swapIndex]) = (list[swapIndex], list[i]);
            }
        }

        private void NotifyRitualCompletionPercentageChanged()
        {
            // For example, 2 of 3 gives 0.667. The divisor is never zero here, because callers
            // pass the running-round check and a round needs at least one player.
            var completionPercentage = Mathf.Clamp01(_correctPlaceAndDanceCount / (float)_requiredCorrectPlaceAndDanceCount);
            RitualCompletionPercentageChanged?.Invoke(completionPercentage);
        }
    }
}
