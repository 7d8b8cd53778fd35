/*
 * Opens or closes a ritual room from three inputs: the game state, the grill's open state and the
 * shared ToggleHallwayFire value. The room closes whenever the game is outside the four
 * ritual-related states, or when the grill is opened and the toggle allows closing. Subclasses
 * supply the actual Open and Close. Each input handler updates its flag and calls UpdateState,
 * which acts only when the closed state changes.
 */
#region

using System;
using DistantLands.Cozy;
using Bralezo.Scripts.Gameplay.GrillDomain;
using Bralezo.Scripts.Utils;
using UnityEngine;

#endregion

namespace Bralezo.Scripts.Gameplay.Rituals
{
	public abstract class RitualRoomCloser : MonoBehaviour
	{
		private bool _ritualWantsToClose;
		private bool _grillWantsToClose;
		private bool _grillAllowedToClose;
		private bool _isClosed;
		
		
		/// <summary>
		/// Open and Close are called only from UpdateState, on a change of the closed state or when
		/// forced.
		/// </summary>
		protected abstract void Open();
		protected abstract void Close();
		private Grill Grill => GameManager.Grill;

		
		protected virtual void Awake()
		{
			// The game-state and toggle subscriptions fire immediately, but the grill flag stays
			// false until the grill reports a change.
			GameManager.Instance.GameStateManager.CurrentGameState.Subscribe(GameStateManager_GameStateChanged, invokeImmediately: true);
			
			GameManager.Grill.Opener.GrillOpenStateChanged += Opener_GrillOpenStateChanged;
			
			GameManager.Settings.SharedGameValues.ToggleHallwayFire.Subscribe(ToggleHallwayFireChanged, invokeImmediately: true);
		}

		private void ToggleHallwayFireChanged(bool toggleHallwayFire)
		{
			_grillAllowedToClose = toggleHallwayFire;
			UpdateState();
		}

		private void Start()
		{
			// Forcing the update makes Open or Close run once even when _isClosed already matches,
			// for example the initial open state, which the Awake callbacks never act on.
			UpdateState(forceUpdate: true);
		}

		private void OnDestroy()
		{
			// Skips unsubscribing once the game manager is already gone.
			if (GameManager.Instance == null)
				return;
			
			GameManager.Instance.GameStateManager.CurrentGameState.Unsubscribe(GameStateManager_GameStateChanged);
			Grill.Opener.GrillOpenStateChanged -= Opener_GrillOpenStateChanged;
			
			GameManager.Settings.SharedGameValues.ToggleHallwayFire.Unsubscribe(ToggleHallwayFireChanged);
		}

		private void GameStateManager_GameStateChanged(GameStateManager.GameState gameState)
		{
			// Any state outside these four ritual states asks for the room to close.
			_ritualWantsToClose = gameState is not (
				GameStateManager.GameState.RitualInProgress or
				GameStateManager.GameState.WaitingForPlayersToCompleteRitual or
				GameStateManager.GameState.RitualFailed or
				GameStateManager.GameState.WaitingForPlayersToSelectRitual);
			
			UpdateState();
		}

		private void Opener_GrillOpenStateChanged(bool grillOpened)
		{
			_grillWantsToClose = grillOpened;
			UpdateState();
		}
		
		private void UpdateState(bool forceUpdate = false)
		{
			// An open grill closes the room only if the toggle allows it, while leaving the ritual
			// states closes it regardless.
			if ((_grillWantsToClose && _grillAllowedToClose) || _ritualWantsToClose)
			{
				if (!_isClosed || forceUpdate == true)
				{
					_isClosed = true;
					Close();
				}
			}
			else
			{
				if (_isClosed || forceUpdate == true)
				{
					_isClosed = false;
					Open();
				}
			}
		}

	}
}
