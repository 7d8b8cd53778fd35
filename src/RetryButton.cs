/*
 * Drives a retry-vote button. A click sends a reload vote, disables the button and raises the
 * shown count by one. The reloader's vote-changed event sets the label to the text followed by
 * votes over player count. That subscription is made only once the game reports it is ready to
 * start. Appearing re-enables the button and silently resets the count to zero, and every label
 * change cancels and replays the retry animation.
 */
using System;
using GodspearP.TweeningAnimations;
using GodspearP.UIElements;
using Bralezo.Scripts.Gameplay;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts
{
    [RequireComponent(typeof(ClickableElement))]
    [RequireComponent(typeof(AppearableElement))]
    public class RetryButton : MonoBehaviour
    {
        [SerializeField]
        private string _retryTextString = "Try Again";
        [SerializeField]
        private AnimationSequence _retrySequence;
        [SerializeField]
        private TextMeshProUGUI _retryText;

        private ClickableElement _clickableElement;
        private AppearableElement _appearableElement;
        /// <summary>
        /// Last shown vote count; starting at -1 means the first SetRetryText call, even with 0, is
        /// never skipped.
        /// </summary>
        private int _localVoteAmount = -1;

        private void Awake()
        {
            _clickableElement = GetComponent<ClickableElement>();
            _appearableElement = GetComponent<AppearableElement>();

            _clickableElement.Clicked += ClickableElement_Clicked;
            _appearableElement.Appeared += AppearableElement_Appeared;

            _retrySequence.InitialSetup(gameObject, this);

            GameManager.OnGameReadyToStart.Subscribe(GameManager_GameReadyToStart);
        }

        private void GameManager_GameReadyToStart()
        {
            GameManager.Reloader.PlayersVotedToRetryChanged += Reloader_PlayersVotedToRetryChanged;
        }

        private void Reloader_PlayersVotedToRetryChanged(int value)
        {
            SetRetryText(value);
        }

        private void SetRetryText(int value, bool isSilent = false)
        {
            // Equal values are ignored, so the +1 shown right after a click and a matching count
            // from the reloader animate only once.
            if (value == _localVoteAmount) { return; }

            _retrySequence.Cancel();
            _retrySequence.Animate(null, isSilent);

            _localVoteAmount = value;
            _retryText.text = $"{_retryTextString} ({value}/{GameManager.Players.PlayerCount})";
        }

        private void OnDestroy() {
            _clickableElement.Clicked -= ClickableElement_Clicked;
            _appearableElement.Appeared -= AppearableElement_Appeared;

            // The element handlers above are always detached, but without a GameManager instance
            // the unsubscriptions on it are skipped.
            if(GameManager.Instance == null) { return; }

            GameManager.OnGameReadyToStart.Unsubscribe(GameManager_GameReadyToStart);
            GameManager.Reloader.PlayersVotedToRetryChanged -= Reloader_PlayersVotedToRetryChanged;
        }

        private void AppearableElement_Appeared(object sender, EventArgs e)
        {
            _clickableElement.IsInteractable = true;
            SetRetryText(0, true);
        }

        private void ClickableElement_Clicked(object sender, EventArgs e)
        {
            GameManager.Reloader.VoteForReload();
            _clickableElement.IsInteractable = false;
            SetRetryText(_localVoteAmount + 1);
        }
    }
}
