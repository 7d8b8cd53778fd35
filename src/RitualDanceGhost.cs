/*
 * Keeps a networked ghost that asks one target player to perform a given emote and shows its
 * progress only to one viewer player. Setup and cleanup requests from any peer are forwarded by
 * RPC to the state authority. The authority writes the networked assignment and subscribes to the
 * emote evaluator's correct and incorrect events. On the state authority, FixedUpdateNetwork fills
 * _ghostFill while the target emotes correctly and drains it otherwise, raising
 * OnTargetCorrectStarted and OnTargetCorrectInterrupted as the target's correct state changes.
 * Render runs on every peer but drives the indicator only on the viewer's machine, and it uses
 * AssignmentVersion to replay the appear animation when a new assignment arrives.
 */
using System;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Rituals;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts
{
    public partial class RitualDanceGhost : NetworkBehaviour
    {
        /// <summary>
        /// Seconds of continuous correct emoting needed to go from the starting fill to full; also
        /// the time a full fill takes to drain back to zero.
        /// </summary>
        [SerializeField, Min(0.01f)] private float _ghostFillTime = 3f;
        [SerializeField] private RitualDanceGhostIndicator _indicator;
        [SerializeField] private PlayerEmoteEvaluator _playerEmoteEvaluator;

        [Networked] private NetworkId ViewerPlayerObjectId { get; set; }
        [Networked] private NetworkId TargetPlayerObjectId { get; set; }
        [Networked] private int RequiredEmoteId { get; set; }
        [Networked] private bool IsActive { get; set; }
        [Networked] private float _ghostFill { get; set; }
        /// <summary>
        /// Incremented on every setup so Render can tell a new assignment from the old one even
        /// while the ghost stays visible.
        /// </summary>
        [Networked] private int AssignmentVersion { get; set; }
        /// <summary>
        /// Networked copy of _targetIsCurrentlyCorrect so non-authority peers can show the correct
        /// or incorrect visual.
        /// </summary>
        [Networked] private bool TargetIsCorrect { get; set; }

        public event Action<RitualDanceGhost> OnTargetCorrectStarted;
        public event Action<RitualDanceGhost> OnTargetCorrectInterrupted;

        /// <summary>
        /// These fields are only kept up to date on the state authority, where the evaluator events
        /// and FillGhost are handled.
        /// </summary>
        private bool _targetIsEmotingCorrectly;
        /// <summary>
        /// Latch that makes the started and interrupted events fire once per change instead of
        /// every tick.
        /// </summary>
        private bool _targetIsCurrentlyCorrect;
        private bool _isSubscribedToEvaluator;
        private float _correctEmoteElapsedTime;
        /// <summary>
        /// Fill value when the current correct streak began; the fill interpolates from here to 1.
        /// </summary>
        private float _ghostFillAtEmoteStart;
        private bool _isSpawned;
        private bool _presentationInitialized;
        private bool _isVisible;
        /// <summary>
        /// AssignmentVersion that the indicator was last set up for.
        /// </summary>
        private int _visibleAssignmentVersion;

        public override void Spawned()
        {
            _isSpawned = true;
            _presentationInitialized = false;
            // Leaving _presentationInitialized false forces the first Render to push the hidden
            // state to the indicator.
            _isVisible = false;
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            _isSpawned = false;
            UnsubscribeEvaluator();
        }

        private void OnDestroy()
        {
            _isSpawned = false;
            // Calling this after Despawned does nothing extra, because UnsubscribeEvaluator
            // returns early once already unsubscribed.
            UnsubscribeEvaluator();
        }

        public void SetupGhost(PlayerActor viewerPlayer, PlayerActor targetPlayer, int emoteId)
        {
            if (!_isSpawned)
                return;

            if (viewerPlayer == null || viewerPlayer.Object == null || targetPlayer == null || targetPlayer.Object == null)
            {
                Debug.LogError("RitualDanceGhost setup failed: viewer/target player is missing.");
                return;
            }

            // Only the state authority may write the networked properties, so other peers send the
            // players' network ids instead of the PlayerActor references.
            if (!HasStateAuthority)
            {
                RPC_RequestSetupGhost(viewerPlayer.Object.Id, targetPlayer.Object.Id, emoteId);
                return;
            }

            SetupGhostOnStateAuthority(viewerPlayer, targetPlayer, emoteId);
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_RequestSetupGhost(NetworkId viewerPlayerObjectId, NetworkId targetPlayerObjectId, int emoteId)
        {
            // Both ids are resolved again on the authority; if either object can no longer be
            // found, the request is dropped.
            if (!TryResolvePlayer(viewerPlayerObjectId, out PlayerActor viewerPlayer) ||
                !TryResolvePlayer(targetPlayerObjectId, out PlayerActor targetPlayer))
            {
                Debug.LogError("RitualDanceGhost setup failed: viewer/target player is missing.");
                return;
            }

            SetupGhostOnStateAuthority(viewerPlayer, targetPlayer, emoteId);
        }

        private void SetupGhostOnStateAuthority(PlayerActor viewerPlayer, PlayerActor targetPlayer, int emoteId)
        {
            ViewerPlayerObjectId = viewerPlayer.Object.Id;
            TargetPlayerObjectId = targetPlayer.Object.Id;
            RequiredEmoteId = emoteId;
            IsActive = true;
            // Changing the version makes the viewer's Render replay the appear animation even if
            // the previous assignment was still on screen.
            AssignmentVersion++;
            TargetIsCorrect = false;
            _targetIsEmotingCorrectly = false;
            _targetIsCurrentlyCorrect = false;
            _correctEmoteElapsedTime = 0f;
            _ghostFillAtEmoteStart = 0f;
            _ghostFill = 0f;

            SubscribeEvaluator();

            // Hands the required emote to the evaluator whose correct and incorrect events drive
            // the fill.
            _playerEmoteEvaluator.SetEmoteId(RequiredEmoteId);
        }

        public void CleanupGhost()
        {
            if (!_isSpawned)
                return;

            if (!HasStateAuthority)
            {
                RPC_RequestCleanupGhost();
                return;
            }

            // Listeners hear about the interruption before the state is cleared, so a ghost
            // cleaned up while its target was correct does not leave them in the correct state.
            if (_targetIsCurrentlyCorrect)
            {
                _targetIsCurrentlyCorrect = false;
                OnTargetCorrectInterrupted?.Invoke(this);
            }

            IsActive = false;
            TargetIsCorrect = false;
            _targetIsEmotingCorrectly = false;
            _correctEmoteElapsedTime = 0f;
            _ghostFillAtEmoteStart = 0f;
            _ghostFill = 0f;
            // Default ids make TryResolvePlayer fail, so every peer's Render hides the indicator.
            ViewerPlayerObjectId = default;
            TargetPlayerObjectId = default;
            RequiredEmoteId = 0;

            UnsubscribeEvaluator();
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_RequestCleanupGhost()
        {
            CleanupGhost();
        }

        private void SubscribeEvaluator()
        {
            // The flag prevents a double subscription when setup runs again for a new assignment
            // without a cleanup in between.
            if (_isSubscribedToEvaluator || _playerEmoteEvaluator == null)
                return;

            _playerEmoteEvaluator.OnCorrectEmoteEvent += OnEmoteCorrect;
            _playerEmoteEvaluator.OnIncorrectEmoteEvent += OnEmoteIncorrect;
            _isSubscribedToEvaluator = true;
        }

        private void UnsubscribeEvaluator()
        {
            if (!_isSubscribedToEvaluator || _playerEmoteEvaluator == null)
                return;

            _playerEmoteEvaluator.OnCorrectEmoteEvent -= OnEmoteCorrect;
            _playerEmoteEvaluator.OnIncorrectEmoteEvent -= OnEmoteIncorrect;
            _isSubscribedToEvaluator = false;
        }

        private void OnEmoteCorrect(PlayerActor player, bool a) 
        {
            if (!_isSpawned || !HasStateAuthority || !IsActive)
                return;

            if (!IsTargetPlayer(player))
                return;

            // Each correct event restarts the streak timer from the current fill. Example: with
            // fill 0.4 and a 3 second fill time, the fill reaches 0.7 after 1.5 seconds and 1
            // after 3.
            _targetIsEmotingCorrectly = true;
            _correctEmoteElapsedTime = 0f;
            _ghostFillAtEmoteStart = _ghostFill;
        }

        private void OnEmoteIncorrect(PlayerActor player, bool a)
        {
            if (!_isSpawned || !HasStateAuthority || !IsActive)
                return;

            if (!IsTargetPlayer(player))
                return;

            _targetIsEmotingCorrectly = false;
            _correctEmoteElapsedTime = 0f;
            // Ends the correct state at once; the fill then drains in FillGhost.
            MarkTargetIncorrect();
        }

        public override void FixedUpdateNetwork()
        {
            // Only the authority simulates the fill; other peers receive _ghostFill through
            // networking.
            if (!HasStateAuthority)
                return;

            FillGhost();
        }

        public override void Render()
        {
            if (!_isSpawned)
                return;

            // Shown only where the local player is the viewer; all other peers take the hide path.
            bool shouldShow = IsActive &&
                              TryResolvePlayer(ViewerPlayerObjectId, out PlayerActor viewerPlayer) &&
                              GameManager.LocalPlayer == viewerPlayer;

            PlayerActor targetPlayer = null;
            if (!shouldShow || !TryResolvePlayer(TargetPlayerObjectId, out targetPlayer))
            {
                // Hide calls are made only on the first render or when the ghost was visible, not
                // on every frame it stays hidden.
                if (!_presentationInitialized || _isVisible)
                {
                    _indicator.SetFill(0f);
                    _indicator.SetNameVisible(false);
                    _indicator.PlayerExited();
                    _indicator.GhostDisappearTween();
                }

                _presentationInitialized = true;
                _isVisible = false;
                return;
            }

            // Runs when the ghost becomes visible or when a new assignment replaces the one on
            // screen.
            if (!_isVisible || _visibleAssignmentVersion != AssignmentVersion)
            {
                _indicator.SetupGhost();
                _indicator.PlayerExited();
                _indicator.GhostAppearTween();
                _indicator.GhostAnimator.SetInteger("AbilityIndex", 23);
                // Passes the required emote to the ghost's animator alongside the fixed ability
                // index.
                _indicator.GhostAnimator.SetInteger("AbilityIntData", RequiredEmoteId);
                _visibleAssignmentVersion = AssignmentVersion;
            }

            _presentationInitialized = true;
            _isVisible = true;
            _indicator.NameText.text = targetPlayer.PlayerName;
            _indicator.SetNameVisible(true);
            _indicator.SetFill(_ghostFill);

            if (TargetIsCorrect)
            {
                _indicator.SetGhostVisualCorrect();
            }
            else
            {
                _indicator.SetGhostVisualIncorrect();
            }

            // The target counts as present only when it is among the actors inside the evaluator's
            // trigger area.
            bool inArea = false;
            foreach (PlayerActor actor in _playerEmoteEvaluator.PlayerTriggerArea.ItemsInArea)
            {
                if (actor == targetPlayer)
                {
                    inArea = true;
                    break;
                }
            }

            if (inArea)
            {
                _indicator.PlayerEntered();
            }
            else
            {
                _indicator.PlayerExited();
            }
        }

        private bool IsTargetPlayer(PlayerActor player)
        {
            return _isSpawned && player != null && player.Object != null &&
                   player.Object.Id == TargetPlayerObjectId;
        }

        private bool TryResolvePlayer(NetworkId objectId, out PlayerActor player)
        {
            player = null;

            // A default id means no assignment, so resolution fails before asking the runner.
            if (!_isSpawned || Runner == null || objectId == default)
                return false;

            if (!Runner.TryFindObject(objectId, out NetworkObject playerObject) || playerObject == null)
                return false;

            return playerObject.TryGetComponent(out player);
        }

        private void FillGhost()
        {
            // Also guards against a zero or negative fill time, since the Min attribute only
            // limits values set in the Inspector.
            float fillTime = Mathf.Max(_ghostFillTime, 0.01f);
            if (IsActive && _targetIsEmotingCorrectly)
            {
                _correctEmoteElapsedTime += Runner.DeltaTime;
                // Progress is measured from the streak's start, so the correct state is reached
                // only after the whole fill time, no matter where the fill started.
                float correctEmoteProgress = Mathf.Clamp01(_correctEmoteElapsedTime / fillTime);
                _ghostFill = Mathf.Lerp(_ghostFillAtEmoteStart, 1f, correctEmoteProgress);
            }
            else
            {
                // Drains at 1/fillTime per second: with 3 seconds, a full ghost empties in 3
                // seconds.
                _ghostFill = Mathf.MoveTowards(_ghostFill, 0f, Runner.DeltaTime / fillTime);
            }

            // Elapsed time grows only during a correct streak and is reset by every emote event,
            // setup and cleanup; the latch makes this fire once until an incorrect event or
            // cleanup clears it.
            if (_correctEmoteElapsedTime >= fillTime && !_targetIsCurrentlyCorrect)
            {
                _targetIsCurrentlyCorrect = true;
                TargetIsCorrect = true;
                OnTargetCorrectStarted?.Invoke(this);
            }
        }

        private void MarkTargetIncorrect()
        {
            if (!_targetIsCurrentlyCorrect)
            {
                return;
            }

            _targetIsCurrentlyCorrect = false;
            TargetIsCorrect = false;
            OnTargetCorrectInterrupted?.Invoke(this);
        }
    }
}
