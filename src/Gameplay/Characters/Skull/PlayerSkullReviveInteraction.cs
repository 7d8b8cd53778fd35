/*
 * Lets a player revive a fallen player's skull by using a band-aid on it. Using the item sends an
 * RPC to the state authority, which stores that band-aid and starts a networked countdown. Each
 * forward tick, the authority keeps an unheld band-aid in its holder; on expiry it respawns the
 * player at the skull's pose and despawns the band-aid. Render shows the countdown as a progress
 * bar on every peer.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.ItemInteraction;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.Characters.Skull
{
    public partial class PlayerSkullReviveInteraction : NetworkBehaviour, IItemInteractionTarget, IUnityObject, IDetectableObjectDelegate
    {
        [SerializeField] private ItemData _bandAid;
        /// <summary>
        /// Seconds passed to NetworkTimer.CreateFromSeconds when a band-aid is applied.
        /// </summary>
        [SerializeField] private float _bandAidReviveDuration = 3f;

        [SerializeField] private Transform _bandAidHolder;
        [SerializeField] private PlayerSkull _skull;

        [SerializeField] private GameObject _progressBar;
        [SerializeField] private Image _fillImage;
        
        [Networked] [DrawIf(nameof(IsEditorWritable), true)] private NetworkTimer RespawnTimer { get; set; } = NetworkTimer.None;
        /// <summary>
        /// Set only inside the RPC, which runs on the state authority, so other peers never hold
        /// this reference.
        /// </summary>
        private Item _activeBandAid;

        public bool CanBeDetected(ActorController actor)
        {
            // Detectable only if the skull itself is, no countdown is running, and the actor is
            // empty-handed or holding the band-aid.
            return _skull.CanBeDetected(actor) && !RespawnTimer.IsRunning && (!actor.Inventory.IsHoldingItem || actor.Inventory.HeldItem.Data == _bandAid);
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
        }

        public bool CanInteractWith(Item item)
        {
            // Any item other than the band-aid is rejected; the band-aid is rejected while a
            // countdown runs.
            if (item.Data == _bandAid)
            {
                return !RespawnTimer.IsRunning;
            }

            return false;
        }

        public void UpdateActionContextInfo(Item item, PlayerActionContextInfo primary,
            PlayerActionContextInfo secondary)
        {
            if (CanInteractWith(item))
            {
                primary.Label = "Use the Band-Aid to resurrect";
                primary.DisplayStyle = PlayerActionContextInfoStyle.Possible;
            }
            else
            {
                primary.DisplayStyle = PlayerActionContextInfoStyle.Hidden;
            }
        }

        public override void FixedUpdateNetwork()
        {
            // Restricted to the authority and forward ticks, so the respawn and despawn happen
            // once and not again during resimulation.
            if(!HasStateAuthority || !Runner.IsForward) return;

            // Once let go of, the band-aid sits in its holder for the countdown.
            if (RespawnTimer.IsRunning && _activeBandAid.IsValidNetworkObject() && !_activeBandAid.IsHeld)
            {
                _activeBandAid.SetPositionAndRotation(_bandAidHolder.position, _bandAidHolder.rotation);
            }
            
            if (RespawnTimer.Expired(Runner))
            {
                // The timer is reset first, so later ticks do not handle the expiry again.
                RespawnTimer = NetworkTimer.None;

                _skull.RespawnPlayer(_skull.transform.position, _skull.transform.rotation);
                // The band-aid may already be gone, so it is despawned only if still valid.
                if (_activeBandAid.IsValidNetworkObject())
                {
                    _activeBandAid.Despawn();
                }

                _activeBandAid = null;
            }
        }

        public override void Render()
        {
            if (RespawnTimer.IsRunning)
            {
                _progressBar.SetActive(true);
                // The bar fills by the timer's normalized progress.
                _fillImage.fillAmount = RespawnTimer.Normalized(Runner);
            }
            else
            {
                _progressBar.SetActive(false);
            }
        }

        public void PerformInteraction(Item item)
        {
            // Sent even though the countdown may have started meanwhile; the RPC checks again on
            // the authority.
            RPC_ApplyBandAid(item);
        }

        /// <summary>
        /// The state authority starts the revive countdown and keeps the band-aid, which
        /// FixedUpdateNetwork holds in place and despawns when the player respawns.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_ApplyBandAid(Item item)
        {
            // A second band-aid during a countdown is ignored and the first one is kept.
            if (RespawnTimer.IsRunning)
            {
                return;
            }

            _activeBandAid = item;
            RespawnTimer = NetworkTimer.CreateFromSeconds(Runner, _bandAidReviveDuration);
        }
    }
}
