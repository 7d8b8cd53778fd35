/*
 * Switches a player between normal control and a skull ball when their life state changes. On a
 * change to dead, state authority spawns the skull with the player's input authority, starts its
 * movement and makes the player follow it. Any other state removes it. The networked ActiveSkull
 * change callback makes each peer swap the look clamp, link the skull to the player and camera, or
 * reset the look origin and voice. Every tick, look pitch and yaw are stored in networked
 * properties so that remote peers can aim the skull's camera and eyes in LateUpdate.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Audio.VoiceChat;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Utils.Extensions;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Skull
{
    [DefaultExecutionOrder(-1)]
    public class PlayerSkullController: ActorNetworkComponent<PlayerActor>, ILookRotationClamp
    {
        [Header("Skull Camera Look")]
        [SerializeField]
        private float _minPitch = -50f;

        [SerializeField]
        private float _maxPitch = 60f;
        [SerializeField]
        private GameObject _skullPrefab;
        
        [SerializeField]
        private Transform _skullSpawnTransform;
        
        [SerializeField]
        private Transform _lookOrigin;

        /// <summary>
        /// Changes run OnActiveSkullChangedRender on each peer, which keeps camera and voice wiring
        /// in step with the spawned skull.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnActiveSkullChangedRender))] private PlayerSkull ActiveSkull { get; set; }
        [Networked] private float LookPitch { get; set; }
        [Networked] private float LookYaw { get; set; }

        private FmodVoiceSpeaker _voiceSpeaker;
        private Transform _cameraAnchor;

        private ActorPlayerInput _actorPlayerInput;
        private ActorInputProcessor _actorInputProcessor;
        public override void Spawned()
        {
            Actor.LifeStatus.LifeStateChangedLocal += OnLifeStateChanged;
            _voiceSpeaker = Actor.GetComponentInChildren<FmodVoiceSpeaker>();
            
            _actorPlayerInput = GetComponent<ActorPlayerInput>();
            _actorInputProcessor = GetComponent<ActorInputProcessor>();
            // Applies the current skull state at spawn, so a peer that joins while a skull exists
            // wires it up at once.
            OnActiveSkullChangedRender();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            Actor.LifeStatus.LifeStateChangedLocal -= OnLifeStateChanged;

            // Removes a skull that outlives its player.
            if (ActiveSkull.IsValidUnityObject() && ActiveSkull.Item.IsValidNetworkObject())
            {
                Runner.Despawn(ActiveSkull.Object);
            }
        }

        private void OnLifeStateChanged(LifeStateChangedData data)
        {
            if (data.LifeState == LifeState.Dead)
            {
                ActivateSkull();
            }
            else
            {
                DisableSkull();
            }
        }

        private void ActivateSkull()
        {
            // The skull clamp is set on every peer, before the authority check.
            _actorPlayerInput.LookRotationClamp = this;
            if (ActiveSkull != null || !HasStateAuthority)
            {
                return;
            }

            // Gives the skull this player's input authority, so the owning client can also
            // simulate its movement.
            NetworkObject skullObject = Runner.Spawn(_skullPrefab, _skullSpawnTransform.position, _skullSpawnTransform.rotation, Object.InputAuthority);
            ActiveSkull = skullObject.GetComponent<PlayerSkull>();
            ActiveSkull.InitializeMovement(Actor);
            Actor.FollowMode.SetActive(skullObject.transform);
            Actor.SetRotation(_skullSpawnTransform.rotation);
        }
        
        public Vector2 ClampLookRotation(Vector2 lookRotation)
        {
            lookRotation.x = Mathf.Clamp(lookRotation.x, _minPitch, _maxPitch);
            // Wraps yaw into [-180, 180): 190 becomes Repeat(370, 360) - 180 = -170.
            lookRotation.y = Mathf.Repeat(lookRotation.y + 180f, 360f) - 180f;
            return lookRotation;
        }
        
        private void DisableSkull()
        {
            _actorPlayerInput.LookRotationClamp = _actorInputProcessor;
            Actor.FollowMode.SetActive(false);
            // Only state authority clears and despawns the skull; other peers follow through
            // OnActiveSkullChangedRender.
            if (!HasStateAuthority)
            {
                return;
            }

            PlayerSkull skull = ActiveSkull;
            ActiveSkull = null;
            // Applies the cleared state on this peer immediately, before the skull is despawned.
            OnActiveSkullChangedRender();

            if (skull == null)
            {
                return;
            }

            Runner.Despawn(skull.Object);
        }

        public override void FixedUpdateNetwork()
        {
            ActorNetworkInput input = Actor.Input.CurrentInput;
            // Pitch uses the same limits as ClampLookRotation; yaw is stored unwrapped.
            LookPitch = Mathf.Clamp(input.LookRotation.x, _minPitch, _maxPitch);
            LookYaw = input.LookRotation.y;
        }

        private void OnActiveSkullChangedRender()
        {
            _actorPlayerInput.LookRotationClamp = ActiveSkull != null ? this : _actorInputProcessor;

            if (ActiveSkull != null)
            {
                ActiveSkull.AssignPlayer(Actor);
                _cameraAnchor = ActiveSkull.PlayerCameraAnchor;
            }
            else
            {
                _cameraAnchor = null;
                _lookOrigin.transform.localPosition = Vector3.zero;
                _lookOrigin.transform.localRotation = Quaternion.identity;
                _voiceSpeaker.ReattachToDefault();
            }
        }

        /// <summary>
        /// Places the look origin on the skull's camera anchor and turns it by the look input
        /// relative to the skull's yaw origin, then aims the skull's eyes along it.
        /// </summary>
        private void LateUpdate()
        {
            if (_cameraAnchor == null || ActiveSkull == null)
            {
                return;
            }

            _lookOrigin.transform.position = _cameraAnchor.position;

            // The owner uses its local render rotation; other peers use the networked pitch and
            // yaw.
            Vector2 lookRotation = HasInputAuthority
                ? _actorPlayerInput.GetLocalRenderLookRotation()
                : new Vector2(LookPitch, LookYaw);

            Quaternion relativeLook = ActiveSkull.GetCameraLookRotation(lookRotation);

            // While carried, the look is based on the holder's rotation, so the view does not
            // tumble with the ball.
            if (ActiveSkull.Item.IsHeld)
            {
                _lookOrigin.transform.rotation = ActiveSkull.Item.CurrentItemHolder.transform.rotation * relativeLook;
            }
            else
            {
                _lookOrigin.transform.rotation = _cameraAnchor.rotation * relativeLook;
            }

            if (ActiveSkull.RotateWithCameraAnchorParent != null)
            {
                ActiveSkull.SetCameraVisualRotation(_lookOrigin.transform.rotation);
            }

            // The eyes target one unit ahead along the view direction.
            ActiveSkull.LookAt(_lookOrigin.transform.position + _lookOrigin.transform.forward.normalized);
        }
    }
}
