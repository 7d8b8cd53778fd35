/*
 * Networked player character built on ActorController, adding access to input, voice,
 * customization and action context. It joins GameManager.Players when spawned and leaves it on
 * despawn. On the peer with input authority, it builds the action context list once the KCC has
 * spawned and updates that context in each AfterUpdate. Other actors may detect it, but its
 * context info always marks it as not visible.
 */
using Fusion;
using Fusion.Addons.KCC;
using Bralezo.Scripts.Audio.VoiceChat;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.CharacterController.LookAt;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Locations;
using Bralezo.Scripts.Gameplay.Network.Characters.Player;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.CharacterController
{
    public class PlayerActor :
        ActorController,
        IDetectableObject,
        IAfterUpdate,
        ILocationAware
    {
        [FormerlySerializedAs("_lookTarget")]
        [SerializeField] private PlayerLookAtSource _lookAtSource;
        [SerializeField] private ActorPlayerInput _playerInput;
        [SerializeField] private FmodVoiceSpeaker _playerVoiceSpeaker;
        [FormerlySerializedAs("_playerAbilityContextInfoGetter")]
        [SerializeField] private PlayerActionContextInfoGetter playerActionContextInfoGetter;
        [SerializeField] private PlayerCustomizationControls _customizationControls;

        public NetworkBehaviourId NetworkBehaviourId => Id;
        
        public Bralezo.Scripts.Gameplay.Characters.LookTarget LookTarget { get; private set; }

        public ActorPlayerInput Input => _playerInput;

        public PlayerActionContextInfoGetter ActionContextInfo => playerActionContextInfoGetter;
        
        public FmodVoiceSpeaker VoiceSpeaker => _playerVoiceSpeaker;

        public PlayerCustomizationControls Customization => _customizationControls;

        protected override void Awake()
        {
            base.Awake();
            // Fetched once here. LookTarget stays null if no such component sits on the same
            // object.
            LookTarget = GetComponent<Bralezo.Scripts.Gameplay.Characters.LookTarget>();
        }

        public override void Spawned()
        {
            base.Spawned();
            GameManager.Players.Register(this);

            // Deferred through KCC.InvokeOnSpawn so the list is built only after the KCC has
            // spawned. Peers without input authority never build it.
            if(HasInputAuthority) KCC.InvokeOnSpawn(_ => ActionContextInfo.RefreshActionContextInfoList());
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // Leaves the player registry before the base despawn logic runs.
            GameManager.Players.Unregister(this);
            
            base.Despawned(runner, hasState);
        }

        /// <summary>
        /// Ignores quaternions that IsValidQuaternion rejects. After applying the rotation, it
        /// copies the KCC's resulting look rotation into the input so both agree on the new facing.
        /// </summary>
        public override void SetRotation(Quaternion rotation)
        {
            if (!IsValidQuaternion(rotation))
                return;
            
            base.SetRotation(rotation);
            Input.OverrideLookRotation(KCC.GetLookRotation(true, true));
        }

        /// <summary>
        /// Any actor except this one may detect it.
        /// </summary>
        public bool CanBeDetectedBy(ActorController actor)
        {
            return actor != this;
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            // Marks this player as not visible in the detection context, regardless of the
            // observer.
            contextInfo.IsVisible = false;   
        }

        /// <summary>
        /// Updates action context only for the player this peer controls.
        /// </summary>
        public void AfterUpdate()
        {
            if(HasInputAuthority)
                ActionContextInfo.UpdateActionContextInfo();   
        }

        #region Player Info

        /// <summary>
        /// Created once per instance. Callers change the held value, while the property itself is
        /// never replaced.
        /// </summary>
        public ValueReference<string> PlayerName { get; } = new();

        #endregion
        
        #region Location Awareness

        public ValueReference<Location> Location { get; } = new();

        #endregion
    }
}
