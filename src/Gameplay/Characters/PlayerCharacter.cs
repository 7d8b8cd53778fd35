/*
 * Reports whether the player has an item equipped by asking the inventory component that Spawned
 * finds among the character's children, inactive ones included.
 */
using Fusion.Addons.KCC;
using Bralezo.Scripts.Gameplay.Network.FusionUCCFacade;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.Characters
{
    public class PlayerCharacter : GameCharacter
    {
        private FusionCharacterInventory _inventory;
        /// <summary>
        /// Valid only after Spawned has cached the inventory.
        /// </summary>
        public bool HasItemEquipped => _inventory.HasItemEquipped;

        public override void Spawned()
        {
            _inventory = GetComponentInChildren<FusionCharacterInventory>(true);
        }
    }
}
