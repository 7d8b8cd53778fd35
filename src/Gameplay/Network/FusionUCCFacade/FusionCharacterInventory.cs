/*
 * Replicates a UCC inventory's equipped item over Fusion through one networked item definition ID,
 * where uint.MaxValue means nothing is equipped. On the state-authority peer, Spawned seeds the ID
 * from slot 0's active item and subscribes to inventory add, equip and unequip events. Those
 * handlers write the ID, raise global events, and after a pickup schedule an end-of-frame equip.
 * On other peers, Spawned removes the body item from the default loadout. Each replicated ID
 * change then runs OnEquippedItemChanged, which adds the identifier to the local inventory once
 * and shows or hides item visuals instead of running a real equip.
 */
using System;
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Trailer;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Attributes;
using Bralezo.Scripts.Utils.Extensions;
using Opsive.Shared.Inventory;
using Opsive.UltimateCharacterController.Events;
using Opsive.UltimateCharacterController.Inventory;
using Opsive.UltimateCharacterController.Items;
using Opsive.UltimateCharacterController.Items.Actions;
using Opsive.UltimateCharacterController.Items.Actions.Impact;
using Opsive.UltimateCharacterController.Items.Actions.Modules;
using Opsive.UltimateCharacterController.Items.Actions.Modules.Melee;
using Opsive.UltimateCharacterController.Items.Actions.Modules.Shootable;
using Opsive.UltimateCharacterController.Networking.Game;
using Opsive.UltimateCharacterController.Networking.Inventory;
using UnityEngine;
using Inventory = Opsive.UltimateCharacterController.Inventory.Inventory;

namespace Bralezo.Scripts.Gameplay.Network.FusionUCCFacade
{
    [Obsolete]
    public class FusionCharacterInventory : NetworkBehaviour, INetworkCharacterInventory
    {
        /// <summary>
        /// Spawned and Despawned dereference this without a null check, so it must be assigned
        /// before the object spawns.
        /// </summary>
        [SerializeField] [AutoAssign(false, false)] private Opsive.UltimateCharacterController.Inventory.Inventory _playerInventory;
        /// <summary>
        /// Treated as the character's own body. Remote peers zero it in the default loadout, and
        /// when the replicated ID resolves to it, OnEquippedItemChanged hides the current item
        /// instead of showing one.
        /// </summary>
        [SerializeField] private ItemDefinitionBase _bodyItem;

        /// <summary>
        /// Replicated item definition ID. Every change invokes OnEquippedItemChanged at render
        /// time, which does nothing on the state-authority peer.
        /// </summary>
        [Networked]
        [OnChangedRender(nameof(OnEquippedItemChanged))]
        public uint EquippedItemId { get; set; } = uint.MaxValue;
        /// <summary>
        /// ID 1 is excluded as well as the uint.MaxValue sentinel; for example, EquippedItemId 1
        /// gives false.
        /// </summary>
        public bool HasItemEquipped =>
            EquippedItemId != uint.MaxValue && EquippedItemId != 1u;

        public UnityItemIntEvent OnEquipItemEvent;
        
        /// <summary>
        /// Keyed by replicated ID so that each item is added to this peer's inventory only once,
        /// even if the ID switches back to it later.
        /// </summary>
        private readonly Dictionary<uint, IItemIdentifier> _generatedItemIdentifiers =
            new Dictionary<uint, IItemIdentifier>();
        /// <summary>
        /// The item whose visuals are currently shown on a remote peer, kept so it can be hidden
        /// before another is shown.
        /// </summary>
        private CharacterItem _currentlyEquippedItem;
        private IItemIdentifier _currentlyEquippedItemIdentifier;

        public override void Spawned()
        {
            // Only the authority reads the real inventory state and listens to its events; other
            // peers follow the networked ID.
            if (HasStateAuthority)
            {
                var activeCharacterItem = _playerInventory.GetActiveCharacterItem(0);
                EquippedItemId = activeCharacterItem != null ? activeCharacterItem.ItemDefinition.ID : uint.MaxValue;
                
                _playerInventory.OnAddItemEvent.AddListener(OnAddItem);
                _playerInventory.OnEquipItemEvent.AddListener(OnEquipItem);
                _playerInventory.OnUnequipItemEvent.AddListener(OnUnequipItem);
            }
            else
            {
                // Sets the amount of only the first loadout entry matching the body item to 0,
                // then writes that element back into the DefaultLoadout array.
                for (var i = 0; i < _playerInventory.DefaultLoadout.Length; i++)
                {
                    var loadout = _playerInventory.DefaultLoadout[i];
                    if (loadout.ItemDefinition != _bodyItem) continue;

                    loadout.Amount = 0;
                    _playerInventory.DefaultLoadout[i] = loadout;
                    break;
                }
            }

            // Enabled on every peer, after the remote loadout edit above.
            _playerInventory.enabled = true;
            
            // Applies a value that is already present at spawn, because OnChangedRender reacts to
            // changes and may not fire for the initial state. On the state-authority peer the call
            // returns at once.
            if (EquippedItemId != uint.MaxValue)
            {
                OnEquippedItemChanged();
            }
        }
        
        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // Listeners were added only on state authority, so only that peer removes them.
            if (!HasStateAuthority)
            {
                return;
            }

            _playerInventory.OnAddItemEvent.RemoveListener(OnAddItem);
            _playerInventory.OnEquipItemEvent.RemoveListener(OnEquipItem);
            _playerInventory.OnUnequipItemEvent.RemoveListener(OnUnequipItem);
        }
        
        private void OnUnequipItem(CharacterItem item, int slot)
        {
            // Reports the runner's local player as the acting player, together with the unequipped
            // item and slot.
            GlobalEvents.Instance.ItemUnequipped(Runner.LocalPlayer, item, slot);
        }

        private void OnAddItem(CharacterItem item)
        {
            // Runs the equip check at the end of the frame rather than inside the add event
            // handler.
            TaskScheduler.ScheduleEndOfFrame(() => EnsurePickedUpItemIsEquipped(item), false);
        }

        private void EnsurePickedUpItemIsEquipped(CharacterItem item)
        {
            // Equips into slot 0 only when the picked-up item is not already active there, so an
            // item that is already active is not equipped again.
            if (_playerInventory.GetActiveCharacterItem(0) != item)
            {
                _playerInventory.EquipItem(item.ItemIdentifier, 0, true);
            }
        }

        private void OnEquipItem(CharacterItem item, int slotId)
        {
            if (HasStateAuthority)
            {
                // Writing the networked ID here is what carries the equip to the other peers.
                EquippedItemId = item.ItemDefinition.ID;
                GlobalEvents.Instance.ItemEquipped(Runner.LocalPlayer, item, slotId);
            }

            // Raised for every equip on this peer, whether or not it holds state authority.
            OnEquipItemEvent.Invoke(item, slotId);
        }
        
        [Rpc]
        private void RPC_DespawnItem(NetworkId itemId)
        {
            // Does nothing when no object with that ID is found.
            NetworkObject networkObject = Runner.FindObject(itemId);
            if (networkObject != null)
            {
                Runner.Despawn(networkObject);
            }
        }
        
        private void OnEquippedItemChanged()
        {
            if (HasStateAuthority)
            {
                return;
            }
            
            Debug.Log($"Remote equipping item: {EquippedItemId} on {this.name}");
            
            uint equippedItemId = EquippedItemId;
            // A null lookup result, or the body item, takes the else branch and only hides the
            // current item.
            IItemIdentifier itemIdentifier = ItemIdentifierTracker.GetItemIdentifier(equippedItemId);
            
            if (itemIdentifier != null && itemIdentifier.ID != _bodyItem.ID)
            {
                // The first time an ID is seen, its identifier is cached and one unit is added to
                // the inventory; later changes to the same ID reuse the cached identifier.
                if (!_generatedItemIdentifiers.TryGetValue(equippedItemId, out _currentlyEquippedItemIdentifier))
                {
                    _currentlyEquippedItemIdentifier = itemIdentifier;
                    _generatedItemIdentifiers.Add(equippedItemId, _currentlyEquippedItemIdentifier);
                    _playerInventory.AddItemIdentifierAmount(_currentlyEquippedItemIdentifier, 1);
                }
                
                // Looked up in slot 0. If no character item exists for it, the previous item stays
                // visible and no event fires.
                CharacterItem instantiatedCharacterItem =
                    _playerInventory.GetCharacterItem(_currentlyEquippedItemIdentifier, 0);
                if (instantiatedCharacterItem != null)
                {
                    // Hides the previous item before showing the new one, so at most one item is
                    // visible at a time.
                    DisableCurrentItem();
                    instantiatedCharacterItem.SetVisibleObjectActive(true, true, true);
                    _currentlyEquippedItem = instantiatedCharacterItem;

                    OnEquipItemEvent.Invoke(instantiatedCharacterItem, 0);
                }
            }
            else
            {
                DisableCurrentItem();
            }
        }

        private void DisableCurrentItem()
        {
            // The reference is cleared after hiding, so a second call does nothing.
            if (_currentlyEquippedItem != null)
            {
                _currentlyEquippedItem.SetVisibleObjectActive(false, true, true);
                _currentlyEquippedItem = null;
            }
        }

        private void SpawnItem(string itemName)
        {
            var itemType = ItemIdentifierTracker.ItemCollectionInstance.GetItemType(itemName);
            if (itemType == null)
            {
                Debug.LogError($"No item found named \"{itemName}\"");
                return;
            }

            // The item type needs at least one prefab; its first prefab must carry a
            // CharacterItem, and that item must have a drop prefab.
            if (itemType.Prefabs.IsNullOrEmpty() ||
                !itemType.Prefabs[0].TryGetComponent<CharacterItem>(out var characterItem) ||
                characterItem.DropPrefab == null)
            {
                Debug.LogError($"Item \"{itemName}\" is improperly setup and cannot be spawned!");
                return;
            }
        }

        private void DespawnItem()
        {
        }

        #region  Networked Character Inventory Interface
        void INetworkCharacterInventory.EnableThrowableObjectMeshRenderers(ActionModule module, bool enable)
        {
        }

        /// <summary>
        /// Maps UCC's equip and unequip onto the networked ID: equip stores the identifier's ID,
        /// and unequip stores uint.MaxValue. slotID is not used.
        /// </summary>
        void INetworkCharacterInventory.EquipUnequipItem(IItemIdentifier itemIdentifier, int slotID, bool equip)
        {
            if (equip)
            {
                EquippedItemId = itemIdentifier.ID;
            }
            else
            {
                EquippedItemId = uint.MaxValue;
            }
        }

        void INetworkCharacterInventory.InvokeGenericEffectModule(ActionModule module)
        {
        }

        void INetworkCharacterInventory.InvokeMagicBeginEndModules(CharacterItemAction itemAction,
            ActionModuleGroupBase moduleGroup, int invokedBitmask, bool start, MagicUseDataStream data)
        {
        }

        void INetworkCharacterInventory.InvokeMagicCastEffectsModules(CharacterItemAction itemAction,
            ActionModuleGroupBase moduleGroup, int invokedBitmask, INetworkCharacterInventory.CastEffectState state,
            MagicUseDataStream data)
        {
        }

        void INetworkCharacterInventory.InvokeMagicImpactModules(CharacterItemAction itemAction,
            ActionModuleGroupBase moduleGroup, int invokedBitmask, ImpactCallbackContext context)
        {
        }

        void INetworkCharacterInventory.InvokeMeleeAttackEffectModule(ActionModule module, MeleeUseDataStream data)
        {
        }

        void INetworkCharacterInventory.InvokeMeleeAttackModule(MeleeAttackModule module, MeleeUseDataStream data)
        {
        }

        void INetworkCharacterInventory.InvokeMeleeImpactModules(CharacterItemAction itemAction,
            ActionModuleGroupBase moduleGroup, int invokedBitmask, MeleeImpactCallbackContext context)
        {
        }

        void INetworkCharacterInventory.InvokeShootableDryFireEffectModules(CharacterItemAction itemAction,
            ActionModuleGroupBase moduleGroup, int invokedBitmask, ShootableUseDataStream data)
        {
        }

        void INetworkCharacterInventory.InvokeShootableFireEffectModules(CharacterItemAction itemAction,
            ActionModuleGroupBase moduleGroup, int invokedBitmask, ShootableUseDataStream data)
        {
        }

        void INetworkCharacterInventory.InvokeShootableImpactModules(CharacterItemAction itemAction,
            ActionModuleGroupBase moduleGroup, int invokedBitmask, ShootableImpactCallbackContext context)
        {
        }

        void INetworkCharacterInventory.InvokeThrowableEffectModules(CharacterItemAction itemAction,
            ActionModuleGroupBase moduleGroup, int invokedBitmask, ThrowableUseDataStream data)
        {
        }

        void INetworkCharacterInventory.InvokeUseAttributeModifierToggleModule(ActionModule module, bool on)
        {
        }

        void INetworkCharacterInventory.ItemIdentifierPickup(IItemIdentifier itemIdentifier, int slotID, int amount,
            bool immediatePickup, bool forceEquip)
        {
        }

        void INetworkCharacterInventory.ItemReloadComplete(ShootableReloaderModule module, bool success,
            bool immediateReload)
        {
        }

        void INetworkCharacterInventory.LoadDefaultLoadout()
        {
        }

        void INetworkCharacterInventory.ReloadItem(ShootableReloaderModule itemAction, bool fullClip)
        {
        }

        void INetworkCharacterInventory.RemoveAllItems()
        {
        }

        void INetworkCharacterInventory.RemoveItemIdentifierAmount(IItemIdentifier itemIdentifier, int slotID,
            int amount, bool drop, bool removeCharacterItem, bool destroyCharacterItem)
        {
        }

        void INetworkCharacterInventory.StartItemReload(ShootableReloaderModule module)
        {
        }
        #endregion
    }
}
