/*
 * Shows the item-equipped message only while the local player is holding an item, checking every
 * frame once a local player has been assigned.
 */
using Bralezo.Scripts.Gameplay.LocalPlayer;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UCC.UI
{
    public class ContextActionMessages : LocalPlayerMonoBehaviour
    {
        [SerializeField] private GameObject _itemEquipped;

        private bool _shouldUpdate = false;

        protected override void OnLocalPlayerAssigned()
        {
            _shouldUpdate = true;
        }

        private void Update()
        {
            // The flag is tested first, so LocalPlayer is never read before it is assigned.
            _itemEquipped.SetActive(_shouldUpdate
                                 && GameManager.LocalPlayer.Inventory.IsHoldingItem);
        }
    }
}
