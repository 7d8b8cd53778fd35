/*
 * A networked jukebox that plays for a fixed time once a coin is inserted. Money filling, item
 * interaction and RequestPlay all lead to RPC_StartPlaying on the state authority. The authority
 * sets IsPlaying and a tick timer, and it ends playback in FixedUpdateNetwork once the timer
 * expires. Every peer reacts to IsPlaying through the change callback, which starts or stops the
 * pulse tween, sound, music ducking and effect. Render checks the timer each frame and makes every
 * NPC look at the jukebox during the opening part of a play.
 */
using System.Collections.Generic;
using Fusion;
using GodspearP.GTween;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.ItemInteraction;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.MoneyThrow;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Interactables
{
    public partial class Jukebox : NetworkBehaviour, IMoneyFillable, IDetectableObject, ISpawnAware, IItemInteractionTarget
    {
        /// <summary>
        /// Key passed to SetLookAt and ClearLookAt on each NPC's look-at source.
        /// </summary>
        private const int JukeboxLookAt = 2147481647;

        [SerializeField]
        private float _overallPlayDuration = 180;

        [SerializeField]
        private float _npcDistractionDuration = 10;

        [SerializeField]
        private Transform _npcLookAtPoint;

        [SerializeField]
        private ActorInteractionDestination _npcInteractionDestination;

        [SerializeField]
        private ItemData _coin;

        [SerializeField]
        private GameObject _model;

        [SerializeField]
        private BaseSoundEvent _jukeboxAudioSource;

        [SerializeField]
        private GameObject _vfxJukebox;

        [Networked, OnChangedRender(nameof(OnIsPlayingChangedRender))]
        public bool IsPlaying { get; private set; }

        [Networked]
        private TickTimer RemainingPlayTime { get; set; }
        /// <summary>
        /// Local to each peer: records whether this peer has already set the NPC look-at, so
        /// setting and clearing happen once per change rather than every frame.
        /// </summary>
        private bool _npcDistracted;

        public bool IsSpawned => IsValid;

        public NetworkBehaviourId NetworkBehaviourId => Id;

        public bool CanBeFilled => !IsPlaying;

        public ActorInteractionDestination NpcInteractionDestination => _npcInteractionDestination;

        public string FillActionName => "Play Jukebox";

        private LTDescr _animationTween;

        public bool CanInteractWith(Item item)
        {
            // Only the configured coin item works, and not while a play is running.
            return !IsPlaying && item.Data == _coin;
        }

        public void UpdateActionContextInfo(Item item, PlayerActionContextInfo primary,
            PlayerActionContextInfo secondary)
        {
            if (CanInteractWith(item))
            {
                primary.Label = "put coin in";
                primary.DisplayStyle = PlayerActionContextInfoStyle.Possible;
            }
            else
            {
                primary.DisplayStyle = PlayerActionContextInfoStyle.Hidden;
            }
        }

        public void PerformInteraction(Item item)
        {
            RequestPlay();
        }

        public bool CanBeDetectedBy(ActorController actor)
        {
            return true;
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            contextInfo.IsVisible = true;
            contextInfo.DisplayName = "Jukebox";

            // The coin hint shows only when the jukebox is idle and the actor is not already
            // holding a usable coin.
            if (
                !(contextInfo.Actor.Inventory.IsHoldingItem && CanInteractWith(contextInfo.Actor.Inventory.HeldItem)) &&
                !IsPlaying)
            {
                contextInfo.ContextMessages.Add("Needs a coin to play...");
            }

            contextInfo.HighlightMode = DetectableHighlightMode.Neutral;
        }

        public override void FixedUpdateNetwork()
        {
            // Only the authority ends playback; other peers learn of it through the IsPlaying
            // change.
            if (!HasStateAuthority)
            {
                return;
            }

            if (IsPlaying)
            {
                if (RemainingPlayTime.Expired(Runner))
                {
                    IsPlaying = false;
                }
            }
        }

        public override void Spawned()
        {
            OnIsPlayingChangedRender();
        }

        private void OnEnable()
        {
            // Re-applies the current state on re-enable, because OnDisable stopped everything; the
            // IsSpawned guard avoids reading networked state before the object is spawned.
            if (IsSpawned)
            {
                OnIsPlayingChangedRender();
            }
        }

        private void OnDisable()
        {
            StopPlaying();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            StopPlaying();
        }

        private void OnIsPlayingChangedRender()
        {
            if (IsPlaying)
            {
                StartPlaying();
            }
            else
            {
                StopPlaying();
            }
        }

        private void StartPlaying()
        {
            if (_animationTween != null)
            {
                // Any running tween is cancelled first, so repeated starts don't stack two
                // ping-pong scales.
                LeanTween.cancel(_animationTween.uniqueId);
            }

            // Pulses the model between its normal scale and 2% larger, 0.2 seconds each way.
            _animationTween = LeanTween.scale(_model, Vector3.one * 1.02f, 0.2f)
                .setEaseInOutSine().setLoopPingPong();

            _jukeboxAudioSource.Play();
            MusicManager.SetDuckingSource(_jukeboxAudioSource, true);
            _vfxJukebox.SetActive(true);
        }

        private void StopPlaying()
        {
            // Runs from the change callback, OnDisable and Despawned, so it may run when nothing
            // is playing; it resets the scale to one and drops the tween in either case.
            MusicManager.SetDuckingSource(_jukeboxAudioSource, false);

            if (_animationTween != null)
            {
                LeanTween.cancel(_animationTween.uniqueId);
            }

            _animationTween = null;
            _model.transform.localScale = Vector3.one;
            _jukeboxAudioSource.Stop();
            _vfxJukebox.SetActive(false);
        }

        public override void Render()
        {
            CheckNpcDistraction();
        }

        private void CheckNpcDistraction()
        {
            var remainingPlayDuration = RemainingPlayTime.RemainingTime(Runner);
            bool shouldDistractNpc = false;
            // Distraction covers the opening part of a play. With the defaults of 180 and 10, it
            // holds while 170 or more seconds remain, that is, for the first 10 seconds. No
            // remaining-time value means no distraction.
            if (remainingPlayDuration != null &&
                remainingPlayDuration.Value >= _overallPlayDuration - _npcDistractionDuration)
            {
                shouldDistractNpc = true;
            }

            // Only changes in state act, so look-at targets are set once when distraction begins
            // and cleared once when it ends.
            if (_npcDistracted && !shouldDistractNpc)
            {
                foreach (var npc in GetAllNpcs())
                {
                    npc.LookAtSource.ClearLookAt(JukeboxLookAt);
                }

                _npcDistracted = false;
            }
            else if (!_npcDistracted && shouldDistractNpc)
            {
                foreach (var npc in GetAllNpcs())
                {
                    npc.LookAtSource.SetLookAt(_npcLookAtPoint, JukeboxLookAt);
                }

                _npcDistracted = true;
            }
        }

        private IEnumerable<NpcActor> GetAllNpcs()
        {
            // Searches the scene for NpcActor at each change, so NPCs that appear later are
            // included at the next one.
            return FindObjectsByType<NpcActor>();
        }

        public void RequestFillWithMoney(Vector3 lookatPoint)
        {
            RequestPlay();
        }

        public bool RequestPlay()
        {
            RPC_StartPlaying();
            return IsPlaying;
        }

        /// <summary>
        /// The state authority starts a play of _overallPlayDuration; every peer follows through
        /// the IsPlaying change callback.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_StartPlaying()
        {
            // Requests that arrive while a play is running are ignored, so a second coin doesn't
            // restart the timer.
            if (IsPlaying)
            {
                return;
            }

            IsPlaying = true;
            RemainingPlayTime = TickTimer.CreateFromSeconds(Runner, _overallPlayDuration);
        }
    }
}
