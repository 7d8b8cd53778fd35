/*
 * A god statue's trigger area, used during ritual selection. Turning selection on or off enables
 * or disables the statue's collider and updates a popup found under the statue's parent.
 * PlayersInArea is the weighted vote count: each player counts once, and once more while holding a
 * player skull.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Characters.Skull;
using Bralezo.Scripts.Trailer;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    public class RitualGodStatue : PlayerTriggerArea
    {
        [SerializeField] private float _roomRotationAmount;
        public float RoomRotationAmount => _roomRotationAmount;

        private Collider _selectionCollider;
        private RitualSelectionUIPopup _selectionPopup;

        /// <summary>
        /// References are looked up on first use; `is null` skips Unity's destroyed-object check,
        /// so a destroyed reference is not fetched again. The popup search includes inactive
        /// children, and if there is no parent the popup stays null.
        /// </summary>
        private void SetupSelectionReferences()
        {
            if (_selectionCollider is null)
                _selectionCollider = GetComponent<Collider>();
            if (_selectionPopup is null)
                _selectionPopup = transform.parent?.GetComponentInChildren<RitualSelectionUIPopup>(true);
        }



        public void SetRitualSelectionActive(bool isActive)
        {
            SetupSelectionReferences();

            _selectionCollider.enabled = isActive;
            if (isActive)
            {
                _selectionPopup.SetRitualSelectionActive();
            }
        }

        public void SetSelected(bool isSelected)
        {
            SetupSelectionReferences();

            // Marking a statue selected or unselected always disables its collider, whatever the
            // value.
            _selectionCollider.enabled = false;
            _selectionPopup.SetSelected(isSelected);
        }

        /// <summary>
        /// For example, three players in the area with one holding a skull gives 4.
        /// </summary>
        public int PlayersInArea
        {
            get
            {
                var count = 0;
                foreach (var player in ItemsInArea)
                {
                    count++;
                    if (player.Inventory.IsHoldingItem && player.Inventory.HeldItem.Is<PlayerSkull>(out _))
                    {
                        count++;
                    }
                }
                return count;
            }
        }
    }
}
