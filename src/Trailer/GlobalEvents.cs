/*
 * Relays item equip and unequip notifications from whatever raises them to every registered
 * callback, passing the player, item and slot through unchanged. The events are private, so
 * subscribing and raising go only through these methods.
 */
using System;
using Fusion;
using Bralezo.Scripts.Utils;
using Opsive.UltimateCharacterController.Items;
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
    /// <summary>
    /// The very low execution order makes this singleton's lifecycle methods run ahead of scripts
    /// with a higher order.
    /// </summary>
    [DefaultExecutionOrder(-20000000)]
    public class GlobalEvents : SingletonMonoBehaviour<GlobalEvents>
    {
        private event Action<PlayerRef, CharacterItem, int> _onItemEquipped;
        private event Action<PlayerRef, CharacterItem, int> _onItemUnequipped;

        public void RegisterOnItemEquipped(Action<PlayerRef, CharacterItem, int> callback)
        {
            _onItemEquipped += callback;
        }
        
        public void RegisterOnItemUnequipped(Action<PlayerRef, CharacterItem, int> callback)
        {
            _onItemUnequipped += callback;
        }
        
        public void UnregisterOnItemEquipped(Action<PlayerRef, CharacterItem, int> callback)
        {
            _onItemEquipped -= callback;
        }
        
        public void UnregisterOnItemUnequipped(Action<PlayerRef, CharacterItem, int> callback)
        {
            _onItemUnequipped -= callback;
        }

        public void ItemEquipped(PlayerRef playerRef, CharacterItem item, int slot)
        {
            // With no subscribers, the null-conditional makes raising a no-op; otherwise callbacks
            // run in the order they were registered.
            _onItemEquipped?.Invoke(playerRef, item, slot);
        }
        
        public void ItemUnequipped(PlayerRef playerRef, CharacterItem item, int slot)
        {
            _onItemUnequipped?.Invoke(playerRef, item, slot);
        }
    }
}
