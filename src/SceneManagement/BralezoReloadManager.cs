using System;
using System.Collections.Generic;
using Fusion;

namespace Bralezo.Scripts.SceneManagement
{
    public partial class BralezoReloadManager : NetworkBehaviour
    {
        public event Action<int> PlayersVotedToRetryChanged;

        private readonly HashSet<PlayerRef> _votedPlayers = new();
        private readonly HashSet<PlayerRef> _readyPlayers = new();
        private bool _localVotedForReload;
        private bool _transitionStarted;
        private bool _reloadTriggered;

        public override void Spawned()
        {
            _localVotedForReload = false;
            _transitionStarted = false;
            _reloadTriggered = false;
            _votedPlayers.Clear();
            _readyPlayers.Clear();
        }

        /// <summary>
        /// Only the state authority drives the reload, and once the reload has fired nothing runs
        /// again until the object respawns.
        /// </summary>
        public override void FixedUpdateNetwork()
        {
            if (!Object.HasStateAuthority || _reloadTriggered)
            {
                return;
            }

            // Two phases: first wait for enough votes to start the transition, then wait for every
            // client to report ready.
            if (!_transitionStarted)
            {
                TryStartReloadTransition();
                return;
            }

            TryReloadIfEveryoneReady();
        }

        public void VoteForReload()
        {
            // Each client sends at most one vote, so repeated clicks cannot inflate the count.
            if (_localVotedForReload)
            {
                return;
            }

            _localVotedForReload = true;
            RPC_AddVoteToReload();
        }

        /// <summary>
        /// The ready RPC goes out before the loading screen opens, so the authority can count this
        /// client straight away.
        /// </summary>
        private void SendReadyAndOpenLoadingScreen()
        {
            RPC_AddReadyToReload();
            BralezoLifeCycleManager.OpenLoadingScreen();
        }

        private void TryStartReloadTransition()
        {
            // The vote count is checked against the current active player count, so a player
            // leaving can let the remaining votes reach the threshold.
            if (_transitionStarted || PlayersVotedToRetry < GetRequiredPlayerCount())
            {
                return;
            }

            _transitionStarted = true;
            RPC_BeginReloadTransition();
        }

        private void TryReloadIfEveryoneReady()
        {
            if (_reloadTriggered || PlayersReadyToRetry < GetRequiredPlayerCount())
            {
                return;
            }

            // Set before the reload call so the next tick cannot start a second reload while this
            // one is in progress.
            _reloadTriggered = true;
            BralezoLifeCycleManager.ReloadGame(() =>
            {
                RPC_ReloadFinished(BralezoLifeCycleManager.Runner);
            });
        }

        /// <summary>
        /// Counts by enumeration because ActivePlayers is only iterated here. It is clamped to at
        /// least 1 so an empty player list never makes zero votes count as enough.
        /// </summary>
        private int GetRequiredPlayerCount()
        {
            var count = 0;

            foreach (var _ in Runner.ActivePlayers)
            {
                count++;
            }

            return Math.Max(count, 1);
        }

        private void OnPlayersVotedToRetryChanged()
        {
            PlayersVotedToRetryChanged?.Invoke(PlayersVotedToRetry);
        }
    }
}
