/*
 * Tracks a networked fuel level that drains every network tick while the grill is burning and is
 * refilled by money, by each entry into the ritual-selection game state, and by player sacrifices.
 * Only the state authority writes Fuel and IsBurning, so refills and drains always end in SetFuel,
 * which ignores other peers. Every peer raises FuelChanged, IsEmptyChanged and IsBurningChanged
 * from the render change callbacks, plus one silent round in Spawned. Money comes in through the
 * input trigger's event and is sent by RPC to the state authority, which adds fuel and raises
 * MoneyAddedVisually there. FixedUpdateNetwork also publishes networked "empty" and "almost empty"
 * events once per crossing, with two bool flags acting as latches.
 */
using System;
using Fusion;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.GrillDomain
{
	/// <summary>
	/// Controls the grills current fuel.
	/// </summary>
	public class GrillFuel : NetworkBehaviour
	{

		#region Configs

		[SerializeField] GrillOpener _grillOpener;
		
		/// <summary>
		/// Written straight to Fuel by the state authority in Spawned.
		/// </summary>
		[SerializeField] float _startingFuelAmount = 0f;

		/// <summary>
		/// Upper bound of SetFuel's clamp and the denominator of the fill ratio that
		/// FixedUpdateNetwork compares against one segment.
		/// </summary>
		[SerializeField] float _maxFuelAmount = 0f;

		[FormerlySerializedAs("_closeOnRefillDelay")]
		[SerializeField] [Tooltip("Time before the grill closes after a sacrifice.")]
		float _closeOnSacrificeDelay = .5f;

		/// <summary>
		/// Used only for the almost-empty threshold: with 5 segments it is 1/5 = 0.2 of the maximum
		/// fuel.
		/// </summary>
		[SerializeField] int _segmentCount = 5;

		/// <summary>
		/// Base fuel lost per second of network time, before the difficulty, global and
		/// first-ritual multipliers.
		/// </summary>
		[SerializeField] float _fuelDecreaseOverTime = 0.2777778f;

		[SerializeField] float _burnRateMultiplierFirstRitual = 0.75f;

		[SerializeField] float _fuelFillAmountPerMoney = 40f;

		[SerializeField] float _fuelFillAmountPerRitual = 40f;

		[SerializeField] float _fuelFillAmountPerSacrifice = 40f;

		[SerializeField] GrillMoneyInputTrigger _fuelInputTrigger;

		[SerializeField] NetworkedEventConfig _almostEmptyEventConfig;

		[FormerlySerializedAs("_emptyEventConfig")]
		[SerializeField] NetworkedEventConfig _multiplayerEmptyEventConfig;
		[SerializeField] NetworkedEventConfig _singleplayerEmptyEventConfig;

		#endregion

		#region Properties
		[Networked, OnChangedRender(nameof(OnFuelChangedRender))] public float Fuel { get; private set; }

		[Networked, OnChangedRender(nameof(OnIsBurningChanged))] public NetworkBool IsBurning { get; private set; }
		
		/// <summary>
		/// Set to a short timer when fuel rises from empty, set to _closeOnSacrificeDelay after a
		/// sacrifice refill, and cleared once it has expired.
		/// </summary>
		TickTimer _closeGrillTimer = TickTimer.None;

		public bool IsEmpty => Fuel <= 0.0f;

		public event Action<GrillFuelChangedArgs> FuelChanged;

		public event Action<GrillEmptyChangedArgs> IsEmptyChanged;
		
		public event Action<GrillBurningChangedArgs> IsBurningChanged;

		/// <summary>
		/// Latch that keeps the almost-empty event to one publish until the fill ratio rises above
		/// one segment again.
		/// </summary>
		bool _almostEmptyEventTriggered = false;

		bool _emptyEventTriggered = false;
		
		/// <summary>
		/// Counts player deaths requested by this grill's network object; FixedUpdateNetwork uses
		/// them only on empty ticks after the empty event has been published.
		/// </summary>
		int _sacrifices = 0;

		#endregion


		#region Events

		public event Action<Vector3> MoneyAddedVisually;

		#endregion

		private void Awake()
		{
			_fuelInputTrigger.MoneyFillRequested += FuelInputTrigger_MoneyFillRequested;
		}


		private void OnDestroy()
		{
			_fuelInputTrigger.MoneyFillRequested -= FuelInputTrigger_MoneyFillRequested;
		}

		public override void Spawned()
		{
			// Seeding fuel and subscribing to game-state and life-state events happen only here,
			// because every path they lead to ends in SetFuel, which does nothing on other peers.
			if (HasStateAuthority)
			{
				Fuel = _startingFuelAmount;
				GameManager.Instance.GameStateManager.CurrentGameState.Subscribe(OnGameStateChanged);
				GameEvent.AddListener<LifeStateChangedEvent>(OnActorLifeStateChanged);
			}
			
			// Previous and current amounts are equal and isSilent is true, so listeners can set up
			// their display without treating it as a real change.
			FuelChanged?.Invoke(new GrillFuelChangedArgs(Fuel, Fuel, _maxFuelAmount, true));
			IsEmptyChanged?.Invoke(new GrillEmptyChangedArgs(Fuel, Fuel, _maxFuelAmount, true));
			IsBurningChanged?.Invoke(new GrillBurningChangedArgs(IsBurning, true));

		}

		public override void Despawned(NetworkRunner runner, bool hasState)
		{
			if (HasStateAuthority)
			{
				GameEvent.RemoveListener<LifeStateChangedEvent>(OnActorLifeStateChanged);
				GameManager.Instance.GameStateManager.CurrentGameState.Unsubscribe(OnGameStateChanged);
			}
		}

		void OnGameStateChanged(GameStateManager.GameState gameState)
		{
			if (gameState == GameStateManager.GameState.WaitingForPlayersToSelectRitual)
			{
				// Adds on top of the current fuel, e.g. 30 + 40 = 70, and SetFuel clamps the sum
				// to the maximum.
				SetFuel(Fuel + _fuelFillAmountPerRitual);
			}
		}
		

		void FuelInputTrigger_MoneyFillRequested(Vector3 lookatPoint)
		{
			// Any peer may call this; the RPC runs on the state authority, which applies one
			// money's worth of fuel to its own value.
			RPC_ChangeFuel(Fuel + _fuelFillAmountPerMoney, lookatPoint);
		}

		void OnFuelChangedRender(NetworkBehaviourBuffer previous)
		{
			// Reads the value from before the change out of the buffer, so listeners get both the
			// old and the new amount.
			var oldFuelValue = GetPropertyReader<float>(nameof(Fuel)).Read(previous);
			FuelChanged?.Invoke(new GrillFuelChangedArgs(oldFuelValue, Fuel, _maxFuelAmount, false));

			// Raised only when fuel crosses zero in either direction, e.g. 5 → 0 or 0 → 40, and
			// not for 40 → 30.
			if ((Fuel <= 0.0f && oldFuelValue > 0.0f) || (Fuel > 0.0f && oldFuelValue <= 0.0f))
			{
				IsEmptyChanged?.Invoke(new GrillEmptyChangedArgs(oldFuelValue, Fuel, _maxFuelAmount, false));
			}
		}

		public override void FixedUpdateNetwork()
		{
			if (!IsBurning)
				return;

			var segmentSize = 1 / (float)_segmentCount;
			var burnSpeed = _fuelDecreaseOverTime;
			var burnRateGlobalMultiplier = GameManager.Settings.SharedGameValues.MoneyBurnRate.Value;

			if (GameManager.Ritual.CurrentRitualNumber == 1)
			{
				burnRateGlobalMultiplier *= _burnRateMultiplierFirstRitual;
			}

			float difficultyBurnRateMultiplier = GetDifficultyBurnRateMultiplier();

			// Example: 0.2777778 per second × 0.8 (two-player difficulty) × global rate 1 removes
			// about 0.222 fuel per second of ticks; SetFuel stops the value at 0.
			SetFuel(Fuel - (burnSpeed * difficultyBurnRateMultiplier) * Runner.DeltaTime * burnRateGlobalMultiplier);

			if (_closeGrillTimer.Expired(Runner)) // close sequence for sacrifice
			{
				_closeGrillTimer = TickTimer.None;
			}

			// On the first empty tick the empty event is published, picked by single-player mode,
			// and the almost-empty latch is set as well; later empty ticks turn any pending
			// sacrifices into fuel.
			if (IsEmpty)
			{
				if (!_emptyEventTriggered)
				{
					GameManager.NetworkedEvents.PublishEvent(GameManager.Settings.SharedGameValues.SinglePlayerMode
						? _singleplayerEmptyEventConfig
						: _multiplayerEmptyEventConfig);

					_emptyEventTriggered = true;
					_almostEmptyEventTriggered = true;
				}
				else
				{
					if (_sacrifices > 0)
					{
						// This sets the fuel rather than adding to it: two sacrifices at 40 each
						// set it to 80, clamped to the maximum.
						SetFuel(_fuelFillAmountPerSacrifice * _sacrifices);
						_sacrifices = 0;
						
						_closeGrillTimer = TickTimer.CreateFromSeconds(Runner, _closeOnSacrificeDelay);
					}
				}
			}
			else
			{
				// Clearing the latch whenever there is fuel lets the next drain to zero publish
				// the empty event again.
				_emptyEventTriggered = false;
			}

			// Fill ratio, e.g. 15 / 100 = 0.15, which is ≤ 0.2 and publishes once; the latch
			// clears only when the ratio goes back above the segment size.
			var wantedSegmentsAmount = Fuel / _maxFuelAmount;
			if (wantedSegmentsAmount <= segmentSize && !_almostEmptyEventTriggered)
			{
				_almostEmptyEventTriggered = true;

				GameManager.NetworkedEvents.PublishEvent(_almostEmptyEventConfig);
			}
			else
			{
				if (wantedSegmentsAmount > segmentSize)
				{
					_almostEmptyEventTriggered = false;
				}
			}
		}

		/// <summary>
		/// Single-player mode takes precedence over player count; otherwise a DifficultyPlayerCount
		/// of 1, 2 or 3 gives 0.7, 0.8 or 0.9, and any other value burns at full speed.
		/// </summary>
		private float GetDifficultyBurnRateMultiplier()
		{
			if (GameManager.Settings.SharedGameValues.SinglePlayerMode.Value)
			{
				return 0.6f; // 3/5ths the speed in single player
			}
			
			switch ((int)GameManager.DifficultyPlayerCount)
			{
				case 1:
					return 0.7f;
				case 2:
					return 0.8f;
				case 3:
					return 0.9f;
				default:
					return 1f;
			}
		}

		/// <summary>
		/// Called when an actor (player) dies
		/// </summary>
		/// <param name="lifeStateChanged"></param>
		void OnActorLifeStateChanged(LifeStateChangedEvent lifeStateChanged)
		{
			// Deaths of actors that are not players never count as sacrifices.
			if (lifeStateChanged.Actor is not PlayerActor)
			{
				return;
			}

			// this isn't sacrificed!
			if (lifeStateChanged.ChangeData.RequesterId != Object.Id)
			{
				return;
			}

			_sacrifices++;
		}

		/// <summary>
		/// Clamps the amount to 0 to _maxFuelAmount; when fuel rises from empty to above zero it
		/// also starts a 0.1 second close timer.
		/// </summary>
		public void SetFuel(float amount)
		{
			if (!HasStateAuthority)
				return;

			var wasEmpty = IsEmpty;

			Fuel = Mathf.Clamp(amount, 0.0f, _maxFuelAmount);
			
			if (wasEmpty && !IsEmpty)
			{
				_closeGrillTimer = TickTimer.CreateFromSeconds(Runner, 0.1f);
			}
		}

		public void FillFuel()
		{
			if (!HasStateAuthority)
				return;

			// Goes through SetFuel, so the empty-to-filled timer rule applies here too.
			SetFuel(_maxFuelAmount);
		}

		/// <summary>
		/// Besides setting the networked flag, this forces the opener open while burning and hands
		/// lever control back when burning stops.
		/// </summary>
		public void SetBurning(bool isBurning)
		{
			if (!HasStateAuthority)
				return;
			
			IsBurning = isBurning;

			_grillOpener.SetForcedOpen(IsBurning);
		}

		private void OnIsBurningChanged()
		{
			IsBurningChanged?.Invoke(new GrillBurningChangedArgs(IsBurning));
		}

		#region RPCs

		[Rpc(RpcSources.All, RpcTargets.StateAuthority, Channel = RpcChannel.Unreliable)]
		private void RPC_ChangeFuel(float amount, Vector3 lookatPos)
		{
			// the state authority applies one money's worth of fuel to its own current value
			SetFuel(Fuel + _fuelFillAmountPerMoney);
			// Raised only on the state authority, because that is where this RPC runs.
			MoneyAddedVisually?.Invoke(lookatPos);
		}

		#endregion
	}

}
