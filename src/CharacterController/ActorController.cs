/*
 * Acts as the hub of a networked actor: it holds references to the KCC character controller and
 * the actor's component set, numbers its abilities, and exposes crouch and speed state through KCC
 * processors. Awake gives each ability its list index as id. Spawned fetches the processors and
 * only then raises OnSpawned, so listeners can rely on them; Despawned raises OnDespawned and then
 * publishes a despawn event. Every network tick it updates all abilities in list order, and
 * teleports go through SetPosition so that HasTeleported listeners are told.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Fusion.Addons.KCC;
using Bralezo.Scripts.CharacterController.Abilities;
using Bralezo.Scripts.CharacterController.Abilities.Interact;
using Bralezo.Scripts.CharacterController.Abilities.SpeedChange;
using Bralezo.Scripts.CharacterController.Debugging;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;
using CrouchProcessor = Bralezo.Scripts.CharacterController.Abilities.Crouch.CrouchProcessor;

namespace Bralezo.Scripts.CharacterController
{
	/// <summary>
	/// Unity runs this script's callbacks before those of scripts with a higher order, such as
	/// ActorInputProcessor at -5.
	/// </summary>
	[DefaultExecutionOrder(-6)]
	public class ActorController : NetworkBehaviour, ISpawnAware
	{
		[SerializeField] private KCC _kcc;
		[SerializeField] private ActorIk _actorIk;
		[SerializeField] private ActorLookDetector _lookAt;
		[SerializeField] private ActorItemUseAbility _itemUseAbility;
		[SerializeField] private ActorInteractAbility _interactAbility;
		[SerializeField] private ActorItemSocketManager _itemSocketManager;
		[SerializeField] private ActorInventory _inventory;
		[SerializeField] private ActorAnimatorController _animatorController;
		[SerializeField] private ActorLifeStatus _lifeStatus;
		[SerializeField] private ActorFollowMode _followMode;
		[SerializeField] private SuspiciousActor _suspiciousActor;

		[Tooltip("Abilities order should be fixed because it will be used to assign a unique id.")]
		[SerializeField] private List<ActorAbilityBase> _abilities = new();

		private readonly ActivatorEvent<ActorController> _spawnStatus = new();

		private ActorAbilityBase _lastRenderedAbility;
		private CrouchProcessor _crouchProcessor;
		private SpeedChangeProcessor _speedChangeProcessor;

		public ActivatorEvent<ActorController>.ActivatorEventReference OnSpawned => _spawnStatus.Active;
		public ActivatorEvent<ActorController>.ActivatorEventReference OnDespawned => _spawnStatus.Inactive;
		public event Action<ActorController> HasTeleported;

		public IActorDebugger Debug { get; set; } = new EmptyActorDebugger();

		public KCC KCC => _kcc;
		public ActorLookDetector LookAt => _lookAt;
		public ActorIk ActorIk => _actorIk;
		public ActorItemUseAbility ItemUseAbility => _itemUseAbility;
		public ActorInteractAbility InteractAbility => _interactAbility;
		public ActorItemSocketManager ItemSocketManager => _itemSocketManager;
		public ActorInventory Inventory => _inventory;
		public ActorAnimatorController AnimatorController => _animatorController;
		public ActorLifeStatus LifeStatus => _lifeStatus;
		public IReadOnlyList<ActorAbilityBase> Abilities => _abilities;

		public bool IsCrouching
		{
			// Before Spawned the processor is null, so this reads false and the setter does
			// nothing.
			get => _crouchProcessor?.IsCrouching == true;
			set => _crouchProcessor?.SetCrouching(value);
		}

		public float MovementSpeedMultiplier
		{
			// Reads 1 until Spawned has fetched the processor, and setting it before then is
			// ignored.
			get => _speedChangeProcessor?.MovementSpeedMultiplier ?? 1f;
			set => _speedChangeProcessor?.SetMovementSpeedMultiplier(value);
		}
		public Animator Animator => _animatorController.Animator;
		public ActorFollowMode FollowMode => _followMode;
		public SuspiciousActor SuspiciousActor => _suspiciousActor;
		public bool IsSpawned => _spawnStatus.IsActivated;

		protected virtual void Awake()
		{
			Assert.Always(_abilities.Count <= 8,
				"More than 8 abilities registered, AbilityId only supports 8 (byte)!");
			// Ids equal list indexes; for example, the third ability gets 2, which GetAbility
			// later uses as an index.
			for (byte i = 0; i < _abilities.Count; i++)
				_abilities[i].AbilityId = i;
		}

		public override void Spawned()
		{
			_crouchProcessor = _kcc.GetProcessor<CrouchProcessor>();
			_speedChangeProcessor = _kcc.GetProcessor<SpeedChangeProcessor>();
			// Only the default debugger is given this actor; a debugger of another type is left as
			// it was set.
			if (Debug is EmptyActorDebugger emptyDebugger)
				emptyDebugger.Actor = this;
			// Activated last, so OnSpawned listeners see the processors already fetched.
			_spawnStatus.Activate(this);
		}

		public override void Despawned(NetworkRunner runner, bool hasState)
		{
			_spawnStatus.Deactivate();
			// Published after the OnDespawned listeners have run.
			Gameplay.GameEvents.NetworkObjectDespawned.Publish(Object);
		}

		public void SetPosition(Transform destination)
		{
			SetPosition(destination.position);
		}

		public void SetPosition(Vector3 position)
		{
			_kcc.SetPosition(position);
			// Raised after the KCC has moved, so listeners read the new position.
			HasTeleported?.Invoke(this);
		}

		public virtual void SetRotation(Quaternion rotation)
		{
			// NaN or all-zero rotations are dropped, and the look rotation stays as it was.
			if (!IsValidQuaternion(rotation)) return;
			_kcc.SetLookRotation(rotation);
		}

		protected bool IsValidQuaternion(Quaternion q) =>
			!q.IsNaN() && !q.IsZero();

		public bool IsInRange(Vector3 position, float rangeDistance) => transform.position.IsInRange(position, rangeDistance);
		
		public override void FixedUpdateNetwork()
		{
			// Runner.IsForward is false on resimulated ticks, which lets each ability tell
			// first-time ticks from replays.
			foreach (var ability in _abilities) ability.UpdateAbilityStatus(Runner.IsForward);
		}

		/// <summary>
		/// There is no bounds check, so an id past the end of the list throws.
		/// </summary>
		public ActorAbilityBase GetAbility(byte abilityId) => _abilities[abilityId];

		public bool TryGetAbility<T>(out T ability) where T : ActorAbilityBase
		{
			// Returns the first ability in list order that is a T or derives from it; when there
			// is none, it returns null and false.
			ability = _abilities.FirstOrDefault(a => a is T) as T;
			return ability != null;
		}
	}
}
