/*
 * Shows or hides a popup with two tween sequences, driven by players entering a trigger, by game
 * state changes and by outside SetSelected calls. While the ritual selection phase is active,
 * players in the trigger bring the popup up. A selected popup stays up through the ritual states
 * and does not hide when players leave. _isVisible guards TryTweenUp and Hide so that a tween
 * starts only when visibility actually changes.
 */
using System.Collections.Generic;
using GodspearP.TweeningAnimations;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
	public class RitualSelectionUIPopup : MonoBehaviour
	{
		[SerializeField] private AnimationSequence _tweenUpSequence;
		[SerializeField] private AnimationSequence _tweenDownSequence;

		private readonly List<GameObject> _playersPresent = new List<GameObject>();
		private bool _isVisible;
		private bool _isSelected;
		private bool _isRitualSelectionPhase = true;

		private void OnEnable()
		{
			_tweenDownSequence.InitialSetup(gameObject, this);
			_tweenUpSequence.InitialSetup(gameObject, this);
			// The up sequence is reset and the down sequence played, so each enable starts with
			// the popup tweened down.
			_tweenUpSequence.Reset();
			TweenDown();
			SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Subscribe(OnGameStateChanged, true);
		}

		private void OnDisable()
		{
			// The null-conditional chain lets this run when the game manager or its state holder
			// is already gone.
			SingletonMonoBehaviour<GameManager>.Instance?.GameStateManager?.CurrentGameState?.Unsubscribe(OnGameStateChanged);
		}

		private void OnGameStateChanged(GameStateManager.GameState gameState)
		{
			if (gameState == GameStateManager.GameState.RitualSelection)
			{
				SetRitualSelectionActive();
				return;
			}
			// A selected popup stays up through these three states; any other state ends the
			// selection phase and hides it.
			if (_isSelected && gameState is GameStateManager.GameState.RitualInProgress or GameStateManager.GameState.WaitingForPlayersToCompleteRitual or GameStateManager.GameState.RitualReadyToComplete)
			{
				return;
			}
			_isRitualSelectionPhase = false;
			Hide();
		}

		public void SetRitualSelectionActive()
		{
			_isSelected = false;
			_isRitualSelectionPhase = true;
			if (_playersPresent.Count > 0)
			{
				TryTweenUp();
			}
			else
			{
				Hide();
			}
		}

		public void SetSelected(bool isSelected)
		{
			_isSelected = isSelected;
			// Selecting or deselecting both end the phase, so later trigger entries don't bring
			// the popup up until SetRitualSelectionActive runs again.
			_isRitualSelectionPhase = false;
			if (isSelected)
			{
				if (!_isVisible)
				{
					TweenUp();
				}
				_isVisible = true;
			}
			else
			{
				Hide();
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			// The tag is checked on the collider's root, but the collider's own object is stored,
			// so a player whose colliders sit on two objects is listed twice and must leave with
			// both.
			if (!other.transform.root.CompareTag("Player"))
			{
				return;
			}
			if (!_playersPresent.Contains(other.gameObject))
			{
				_playersPresent.Add(other.gameObject);
			}
			TryTweenUp();
		}

		private void OnTriggerExit(Collider other)
		{
			// Exit doesn't check the tag; only objects that were added on enter can be removed.
			if (_playersPresent.Contains(other.gameObject))
			{
				_playersPresent.Remove(other.gameObject);
				TryTweenDown();
			}
		}

		private void TryTweenUp()
		{
			if (!_isVisible && _playersPresent.Count > 0 && _isRitualSelectionPhase)
			{
				TweenUp();
				_isVisible = true;
			}
		}

		private void TryTweenDown()
		{
			// A selected popup stays up even after every player has left.
			if (!_isSelected && _playersPresent.Count <= 0)
			{
				Hide();
			}
		}

		private void Hide()
		{
			if (!_isVisible)
			{
				return;
			}
			TweenDown();
			_isVisible = false;
		}

		private void TweenUp()
		{
			InterruptPlayingTween();
			_tweenUpSequence.Animate();
		}

		private void TweenDown()
		{
			InterruptPlayingTween();
			_tweenDownSequence.Animate();
		}

		private void InterruptPlayingTween()
		{
			// Both sequences are stopped before either starts, so reversing mid-tween doesn't
			// leave two sequences driving the same object.
			_tweenDownSequence.StopAnimating(true);
			_tweenUpSequence.StopAnimating(true);
		}
	}
}
