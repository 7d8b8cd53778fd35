/*
 * Runs a networked vote to reload the game. Each peer votes once through RPC_AddVoteToReload; the
 * state authority counts distinct voters and, once the count reaches the number of active players,
 * tells all peers to begin the transition. Each peer then plays the transition in, reports ready
 * and opens the loading screen. When all are ready the authority reloads the game, and a static
 * RPC closes the loading screen and plays the transition out. Only the authority advances these
 * stages in FixedUpdateNetwork.
 */
using System;
using System.Collections.Generic;
using Fusion;
using GodspearP.SceneTransitions;

namespace Bralezo.Scripts.SceneManagement
{
    public partial class BralezoReloadManager : NetworkBehaviour
    {
        public event Action<int> PlayersVotedToRetryChanged;

        /// <summary>
        /// Keyed by RPC source, so repeated RPCs from one player count once.
        /// </summary>
        private readonly HashSet<PlayerRef> _votedPlayers = new();
        private readonly HashSet<PlayerRef> _readyPlayers = new();
        private bool _localVotedForReload;
        private bool _transitionStarted;
        private bool _reloadTriggered;

        /// <summary>
        /// Networked so every peer sees the count; the change callback raises
        /// PlayersVotedToRetryChanged locally.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnPlayersVotedToRetryChanged))]
        private int PlayersVotedToRetry { get; set; }
        [Networked] private int PlayersReadyToRetry { get; set; }

        public override void Spawned()
        {
            _localVotedForReload = false;
            _transitionStarted = false;
            _reloadTriggered = false;
            _votedPlayers.Clear();
            _readyPlayers.Clear();
        }

        public override void FixedUpdateNetwork()
        {
            // _reloadTriggered stops the reload from being started twice.
            if (!Object.HasStateAuthority || _reloadTriggered)
            {
                return;
            }

            if (!_transitionStarted)
            {
                TryStartReloadTransition();
                return;
            }

            TryReloadIfEveryoneReady();
        }

        public void VoteForReload()
        {
            if (_localVotedForReload)
            {
                return;
            }

            _localVotedForReload = true;
            RPC_AddVoteToReload();
        }

        private void SendReadyAndOpenLoadingScreen()
        {
            RPC_AddReadyToReload();
            BralezoLifeCycleManager.OpenLoadingScreen();
        }

        private void TryStartReloadTransition()
        {
            // With 3 active players, 2 votes keep waiting and 3 votes start the transition.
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

            _reloadTriggered = true;
            BralezoLifeCycleManager.ReloadGame(() =>
            {
                // Runs after the reload has completed, through the static RPC, because this
                // instance does not outlive the old scene.
                RPC_ReloadFinished(BralezoLifeCycleManager.Runner);
            });
        }

        private int GetRequiredPlayerCount()
        {
            var count = 0;

            foreach (var _ in Runner.ActivePlayers)
            {
                count++;
            }

            // Never below 1, so with no active players a single vote or ready is still enough.
            return Math.Max(count, 1);
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_AddVoteToReload(RpcInfo info = default)
        {
            // info.Source is the sending player.
            _votedPlayers.Add(info.Source);
            PlayersVotedToRetry = _votedPlayers.Count;
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_AddReadyToReload(RpcInfo info = default)
        {
            _readyPlayers.Add(info.Source);
            PlayersReadyToRetry = _readyPlayers.Count;
        }

        /// <summary>
        /// Every peer marks the coming load as a retry of the same run, covers the screen and then
        /// reports ready.
        /// </summary>
        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_BeginReloadTransition()
        {
            BralezoLifeCycleManager.SceneWasReloaded = true;
            // SendReadyAndOpenLoadingScreen is the transition callback, so a peer reports ready
            // only after its screen is covered.
            TransitionManager.TransitionIn("Pentagram", SendReadyAndOpenLoadingScreen, false);
        }

        /// <summary>
        /// Static, because the manager that sent it was destroyed with the old scene.
        /// </summary>
        [Rpc]
        private static void RPC_ReloadFinished(NetworkRunner runner)
        {
            BralezoLifeCycleManager.CloseLoadingScreen();
            TransitionManager.TransitionOut("Pentagram", (Action)null, true);
        }

        private void OnPlayersVotedToRetryChanged()
        {
            PlayersVotedToRetryChanged?.Invoke(PlayersVotedToRetry);
        }
    }
}
