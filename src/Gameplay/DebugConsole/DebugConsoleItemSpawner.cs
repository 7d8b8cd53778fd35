/*
 * Console commands that spawn items in front of the local player and despawn them, with the state
 * authority doing the work through RPCs. spawnmoney spawns the serialized money item and sets its
 * charge count during spawning. spawnitem and spawnallitems look items up by asset name in the
 * ResourceBank. Update tracks the item under the local player's look-at raycast for
 * despawnlookatitem. The spawn commands are instance methods that call the RPCs directly, while
 * the static despawn commands go through Instance.
 */
using System;
using System.Linq;
using Fusion;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.MoneyThrow;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using QFSW.QC;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    public partial class DebugConsoleItemSpawner : DebugConsoleCommandSender<DebugConsoleItemSpawner>
    {
        [SerializeField] private ItemData _moneyItemData;
        private GameObject _lastLookatObject;
        /// <summary>
        /// Static so the static despawn command can read what the instance's Update recorded.
        /// </summary>
        public static Item LastLookatItem { get; private set; }

        [Command("spawnmoney"), DisableInRelease]
        public void SpawnMoney(int charges)
        {
            if (!CanSendCommands) return;
            RPC_SpawnMoney(GameManager.LocalPlayer.Object, charges);
        }

        [Command("spawnallitems"), DisableInRelease]
        public void SpawnAllItems()
        {
            if (!CanSendCommands) return;
            // Each ItemData is sent as its own RPC by name and looked up again on the state
            // authority.
            foreach (var item in SingletonMonoBehaviour<GameManager>.Instance.ResourceBank.GetAllResources<ItemData>())
                RPC_SpawnItem(GameManager.LocalPlayer.Object, item.name);
        }

        [Command("spawnitem"), DisableInRelease]
        public void SpawnItem([ItemNameSuggestor] string itemName)
        {
            if (!CanSendCommands) return;
            RPC_SpawnItem(GameManager.LocalPlayer.Object, itemName);
        }

        [Command("despawnlookatitem"), DisableInRelease]
        public static void DespawnLookatItem()
        {
            if (!CanSendCommands) return;
            if (!LastLookatItem.IsValidNetworkObject())
            {
                Debug.LogWarning("No valid last looked at item found.");
                return;
            }

            Instance?.RPC_DespawnItem(LastLookatItem.Object);
        }

        [Command("despawnallitems"), DisableInRelease]
        public static void DespawnAllItems()
        {
            if (!CanSendCommands) return;

            // The list is copied first so the loop does not enumerate ActiveItems while despawn
            // RPCs run.
            foreach (var item in GameManager.Items.ActiveItems.ToArray())
                if (item.IsValidNetworkObject())
                    Instance?.RPC_DespawnItem(item.Object);
        }

        private void Update()
        {
            if (GameManager.LocalPlayer == null ||
                GameManager.LocalPlayer.LookAt == null) return;

            var lookatObject = GameManager.LocalPlayer.LookAt.RaycastObject;
            if (lookatObject == null ||
                lookatObject == _lastLookatObject) return;

            _lastLookatObject = lookatObject;
            // Passing true also finds Item components on inactive parents.
            var item = lookatObject.GetComponentInParent<Item>(true);
            if (item is not null) LastLookatItem = item;
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_SpawnMoney(NetworkObject spawnPlayer, int charges)
        {
            if (!HasStateAuthority) return;

            // Two units ahead at chest height: a player at the origin facing +Z gets the item at
            // (0, 0.8, 2).
            var spawnPos = spawnPlayer.transform.position + spawnPlayer.transform.forward * 2f +
                           Vector3.up * 0.8f;

            Runner.Spawn(_moneyItemData.ItemPrefab, spawnPos, Quaternion.identity, null,
                (_, networkObject) =>
                {
                    // The callback runs on the new object during Spawn, so the charge count is in
                    // place as the item is spawned.
                    networkObject.GetComponent<MoneyThrowItemAction>().SetMaxCharges(charges);
                });
        }

        /// <summary>
        /// The state authority spawns the item of that name from the ResourceBank, at the same spot
        /// in front of the player as spawnmoney.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_SpawnItem(NetworkObject spawnPlayer, string itemName)
        {
            var itemData = SingletonMonoBehaviour<GameManager>.Instance.ResourceBank.GetAllResources<ItemData>()
                .FirstOrDefault(item => item.name == itemName);
            if (itemData == null)
            {
                Debug.LogWarning("No item named " + itemName + " found.");
                return;
            }

            var spawnPos = spawnPlayer.transform.position + spawnPlayer.transform.forward * 2f +
                           Vector3.up * 0.8f;

            Runner.Spawn(itemData.ItemPrefab, spawnPos, Quaternion.identity);
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_DespawnItem(NetworkObject item)
        {
            Runner.Despawn(item);
        }

        private static object[] GetItemNames()
        {
            // Reads ItemData from the root of Resources rather than the ResourceBank, and sorts
            // the names alphabetically.
            return Resources.LoadAll<ItemData>("")
                .Select(item => item.name)
                .OrderBy(name => name)
                .ToArray();
        }
    }
}
