/*
 * Announces to every player the first time each ritual-ingredient item type is added during a
 * ritual. Only the instance with state authority listens for GameManager.Items.OnItemAdded. It
 * filters by game state and item tag, records the item type in a static set, and sends an RPC with
 * the item's network resource id. Every peer resolves that id back to ItemData and opens an
 * achievement popup.
 */
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Menus.Popups.Implementations.AchievementPopup;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Achievements
{    public partial class IngredientDiscoveredManager : NetworkBehaviour
    {
        /// <summary>
        /// Static, so discoveries are remembered across instances and runs until the next play-mode
        /// start; Add returning false marks an already announced type.
        /// </summary>
        private static readonly HashSet<ItemData> Registered = new();
        private bool _subscribed;
        
        /// <summary>
        /// Subscribing only on the state authority means a single peer decides on and sends each
        /// announcement.
        /// </summary>
        public override void Spawned()
        {
            if (!HasStateAuthority)
                return;
            
            GameManager.Items.OnItemAdded += OnItemAdded;
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (!HasStateAuthority)
                return;
            
            GameManager.Items.OnItemAdded -= OnItemAdded;
        }

        private void OnItemAdded(Item item)
        {
            // Items added outside a ritual in progress are not recorded, so they can still be
            // announced later.
            if (SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Value != GameStateManager.GameState.RitualInProgress)
                return;
            
            if (!item.Data.HasTag(ItemTag.RitualIngredient))
                return;

            if (!Registered.Add(item.Data))
                return;
            
            RPC_ShowIngredientDiscoveredPopup(item.Data.ToNetworkResourceId());
        }

        /// <summary>
        /// Sends the RPC directly, without the state, tag or duplicate checks of OnItemAdded.
        /// </summary>
        private void ShowIngredientDiscoveredPopup(ItemData item)
        {
            RPC_ShowIngredientDiscoveredPopup(item.ToNetworkResourceId());
        }

        /// <summary>
        /// Only the state authority may send; all peers, the sender included, run the body.
        /// </summary>
        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_ShowIngredientDiscoveredPopup(ushort itemId)
        {
            var item = GameManager.GetResource<ItemData>(itemId);
            // An id that matches no local resource opens no popup.
            if (item == null)
                return;

            PopupManager.OpenPopup(PopupType.Achievement, new AchievementPopupOpenData
            {
                Title = "Ingredient Discovered",
                Message = item.Name,
                Icon = item.Icon,
            });
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            Registered.Clear();
        }
    }
}
