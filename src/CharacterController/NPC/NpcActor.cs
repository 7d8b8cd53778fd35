/*
 * Networked NPC actor that gathers the NPC's components and exposes them. Behaviour flags live in
 * a local ValueReference that is mirrored into a networked ushort. Detection questions are
 * answered by delegate components on the same object. The actor also wraps locomotion commands,
 * teleporting, resets to a pose, and voice events, and it registers with GameManager while
 * spawned.
 */
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.CharacterController.LookAt;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.CharacterController.StatusEffects;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Brain;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Characters.Expressions;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Bralezo.Scripts.Gameplay.Characters.Roles.Party;
using Bralezo.Scripts.Gameplay.Characters.Traits;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Locations;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.CharacterController.NPC
{
    public class NpcActor : ActorController, IDetectableObject, ISpawnAware, ILocationAware
    {
        [SerializeField] private NpcFieldOfView _fieldOfView;
        [SerializeField] private CompositeLookAtSource _lookAtSource;
        [SerializeField] private ActorLocomotion _locomotion;
        [SerializeField] private SuspicionBrain _suspicion;
        [SerializeField] private NpcLookAround _lookAround;
        [SerializeField] private ActorStatusEffects _statusEffects;
        [SerializeField] private CharacterExpressionController _expressionController;
        [SerializeField] private NpcActorVoice _voice;
        /// <summary>
        /// Serves both as the speed value set by IsRunning and as the threshold IsRunning reads.
        /// </summary>
        [SerializeField] private float _runMultiplier;

        private readonly List<IDetectableObjectDelegate> _detectableObjectDelegates =
            new List<IDetectableObjectDelegate>();

        private readonly ValueReference<NpcBehaviourFlags> _behaviourFlags = new ValueReference<NpcBehaviourFlags>();
        public ValueReference<Location> Location { get; } = new ValueReference<Location>();
        public UnityEvent<NpcActor> OnReset = new UnityEvent<NpcActor>();

        /// <summary>
        /// Flags travel as 16 bits, so any flag bits above that are lost in the cast. Render-time
        /// changes refresh the local copy through OnBehaviourFlagsChanged.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnBehaviourFlagsChanged)), DrawIf(nameof(IsEditorWritable))]
        private ushort NetworkedBehaviourFlags { get; set; }

        private Vector3 _spawnPosition;
        private Quaternion _spawnRotation;


        public NpcFieldOfView FieldOfView => _fieldOfView;


        public CompositeLookAtSource LookAtSource => _lookAtSource;

        public SuspicionBrain Suspicion => _suspicion;

        public NpcLookAround LookAround => _lookAround;

        public ActorStatusEffects StatusEffects => _statusEffects;

        public CharacterExpressionController Expression => _expressionController;

        public IReadonlyValueReference<NpcBehaviourFlags> BehaviourFlags => _behaviourFlags;

        public ActorLocomotion Locomotion => _locomotion;

        public NpcActorParty Party { get; set; }

        /// <summary>
        /// Reads CustomerData, which is found in Awake and is null if no child Customer exists.
        /// </summary>
        public NpcSex Sex => CustomerData.Sex;

        public Customer CustomerData { get; private set; }

        public bool IsMoving => Locomotion.IsMoving;

        public bool IsRunning
        {
            // Example: with _runMultiplier 2, a multiplier of 2 or more counts as running. Setting
            // false always resets the multiplier to 1, even if it was something else such as 1.5.
            get => MovementSpeedMultiplier >= _runMultiplier;
            set => MovementSpeedMultiplier = value ? _runMultiplier : 1.0f;
        }

        public NetworkBehaviourId NetworkBehaviourId => Id;

        public Vector3 SpawnPosition => _spawnPosition;

        /// <summary>
        /// IsSpawned is checked first, so LifeStatus is only read on a spawned actor.
        /// </summary>
        public bool IsAlive => IsSpawned && LifeStatus.LifeState == LifeState.Alive;

        protected override void Awake()
        {
            base.Awake();

            // The true argument includes inactive children in the search.
            CustomerData = GetComponentInChildren<Customer>(true);
        }

        public override void Spawned()
        {
            base.Spawned();

            _spawnPosition = transform.position;
            _spawnRotation = transform.rotation;

            // Only components on this same GameObject are collected as delegates, not those on
            // children.
            GetComponents(_detectableObjectDelegates);

            // Seeds the local flags from whatever the networked property holds at spawn.
            OnBehaviourFlagsChanged();

            GameManager.NpcActors.Register(this);
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // GameManager may already be gone, for example during shutdown, so unregistering is
            // skipped then.
            if (GameManager.HasInstance)
            {
                GameManager.NpcActors.Unregister(this);
            }

            base.Despawned(runner, hasState);
        }

        private void OnBehaviourFlagsChanged()
        {
            _behaviourFlags.Set((NpcBehaviourFlags)NetworkedBehaviourFlags);
        }

        public void ReplaceFlags(NpcBehaviourFlags flags)
        {
            // The local value is updated first, so readers on this peer see the change
            // immediately.
            _behaviourFlags.Set(flags);
            NetworkedBehaviourFlags = (ushort)flags;
        }

        public void SetFlag(NpcBehaviourFlags flag, bool value = true)
        {
            if (value)
            {
                _behaviourFlags.Value |= flag;
            }
            else
            {
                // Example: with flags A|B, SetFlag(B, false) leaves A.
                _behaviourFlags.Value &= ~flag;
            }

            NetworkedBehaviourFlags = (ushort)_behaviourFlags.Value;
        }

        public bool HasFlag(NpcBehaviourFlags flag)
        {
            // All bits of the argument must be set. With only A set, HasFlag(A|B) is false while
            // HasAnyFlag(A|B) is true; HasFlag of zero is always true.
            return (_behaviourFlags.Value & flag) == flag;
        }

        public bool HasAnyFlag(NpcBehaviourFlags flags)
        {
            return (_behaviourFlags.Value & flags) != 0;
        }

        public bool CanBeDetectedBy(ActorController actor)
        {
            // An actor can never detect itself. Any other actor needs every delegate to agree, and
            // with no delegates it is always detectable.
            var actorValid = actor != this;

            if (actorValid)
            {
                foreach (var @delegate in _detectableObjectDelegates)
                {
                    if (!@delegate.CanBeDetected(actor))
                    {
                        return false;
                    }
                }
            }

            return actorValid;
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            // The context starts as not visible and stays that way unless a delegate sets it.
            contextInfo.IsVisible = false;

            foreach (var @delegate in _detectableObjectDelegates)
            {
                @delegate.UpdateDetectableObjectContextInfo(contextInfo);
            }
        }

        public bool Move(ActorMoveCommand moveCommand)
        {
            return Locomotion.Execute(moveCommand);
        }

        public void MoveTo(Transform destination)
        {
            // The result of Execute is discarded here.
            Move(new ActorMoveCommand().To(destination));
        }

        public void TeleportTo(Transform destination)
        {
            TeleportTo(destination, false);
        }

        public void TeleportTo(Transform destination, bool stopActiveMovement)
        {
            TeleportTo(destination.position, destination.rotation, stopActiveMovement);
        }

        public void TeleportTo(Vector3 position, Quaternion rotation, bool stopActiveMovement = false)
        {
            if (stopActiveMovement)
            {
                StopMovement();
            }

            SetPosition(position);
            SetRotation(rotation);
        }

        public void StopMovement()
        {
            Locomotion.Cancel();
        }

        public void ResetToLastSpawn()
        {
            ResetTo(_spawnPosition, _spawnRotation);
        }

        public void ResetTo(Transform destination)
        {
            ResetTo(destination.position, destination.rotation);
        }

        public void ResetTo(Vector3 position, Quaternion rotation)
        {
            // Movement is cancelled before teleporting, and OnReset fires afterwards, so listeners
            // see the new pose.
            Locomotion.Cancel();
            TeleportTo(position, rotation);

            OnReset.Invoke(this);
        }

        public void PlayVoiceEvent(NpcActorVoiceEvent voiceEvent)
        {
            _voice.PlayVoiceEvent(voiceEvent);
        }

        public void StopVoiceEvent(NpcActorVoiceEvent voiceEvent)
        {
            _voice.StopVoiceEvent(voiceEvent);
        }

        public override string ToString()
        {
            // Returns the GameObject name, which makes log output readable.
            return name;
        }
    }
}
