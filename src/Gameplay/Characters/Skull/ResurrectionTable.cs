/*
 * Drives a resurrection table: with a skull and any one of the listed items on its drop location,
 * a 5 second countdown starts, after which the player respawns at the skull's pose and that item
 * is despawned. Removing the skull or the item cancels the countdown. With a skull but no listed
 * item, any extra item causes the cannon to shoot items back. Render shows the countdown as a fill
 * bar.
 */
using Fusion;
using Bralezo.Scripts.Gameplay.GrillDomain;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Systems;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.Characters.Skull
{
    public class ResurrectionTable : NetworkBehaviour
    {
        [SerializeField] private ItemPutDownLocation _dropLocation;
        [SerializeField] private ItemCannon _itemCannon;
        [SerializeField, Tooltip("ANY of these items completes the revive")]
        private ItemData[] _requiredAdditionalItems;

        [SerializeField] private GameObject _progressBar;
        [SerializeField] private Image _fillImage;

        [Networked] [DrawIf(nameof(IsEditorWritable), true)] private TickTimer RespawnTimer { get; set; } = TickTimer.None;

        private void Awake()
        {
            // Installed before any network tick so the cannon uses this check from the start.
            _itemCannon.ShouldIgnoreItemCallback = ShouldIgnoreItem;
        }

        private bool ShouldIgnoreItem(Item item)
        {
            // Returns true for any item the drop location could accept.
            return _dropLocation.CanPutDown(item, null);
        }

        public override void FixedUpdateNetwork()
        {
            // Only the authority on forward ticks changes the timer, respawns and despawns.
            if(!HasStateAuthority || !Runner.IsForward) return;

            if (!HasSkull(out PlayerSkull skull))
            {
                if (RespawnTimer.IsRunning)
                {
                    RespawnTimer = TickTimer.None;
                }
                return;
            }

            if (!HasCorrectItem(out Item ingredient))
            {
                // More than one anchored item beside the skull means something other than a listed
                // item is present.
                if (HasOtherItem())
                {
                    _itemCannon.ShootBackItems(false);
                }

                if (RespawnTimer.IsRunning)
                {
                    RespawnTimer = TickTimer.None;
                }
                return;
            }

            // The first tick with both skull and item starts the timer; later ticks only check for
            // expiry.
            if (!RespawnTimer.IsRunning)
            {
                RespawnTimer = TickTimer.CreateFromSeconds(Runner, 5f);
            }
            else
            {
                if (RespawnTimer.Expired(Runner))
                {
                    RespawnPlayer(skull, ingredient);
                    RespawnTimer = TickTimer.None;
                }
            }
        }

        private void RespawnPlayer(PlayerSkull skull, Item ingredient)
        {
            skull.RespawnPlayer(skull.transform.position, skull.transform.rotation);
            Runner.Despawn(ingredient.Object);
        }

        private bool HasSkull(out PlayerSkull skull)
        {
            return _dropLocation.TryGetItem(out skull);
        }

        private bool HasOtherItem()
        {
            // The skull takes one slot, so a count above 1 means another item lies there.
            return _dropLocation.AnchoredItems.Count > 1;
        }

        private bool HasCorrectItem(out Item correctItem)
        {
            correctItem = null;

            // When several listed items are present, the first one in array order is used and
            // despawned.
            foreach (ItemData iData in _requiredAdditionalItems)
            {
                if (_dropLocation.TryGetItemByData(iData, out Item item))
                {
                    correctItem = item;
                    return true;
                }
            }

            return false;
        }

        public override void Render()
        {
            if (RespawnTimer.IsRunning)
            {
                _progressBar.SetActive(true);
                // The 5 must match the duration used when the timer starts; with 2 seconds left,
                // fill is 1 minus 0.4, or 0.6, and a missing remaining time counts as 0, giving a
                // full bar.
                _fillImage.fillAmount = 1f-Mathf.Clamp01(RespawnTimer.RemainingTime(Runner).GetValueOrDefault() / 5f);
            }
            else
            {
                _progressBar.SetActive(false);
            }
        }
    }
}
