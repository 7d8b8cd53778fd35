using System;
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Menus.Popups.Implementations;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;
using HighlightPlus;
using Opsive.Shared.Inventory;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    public partial class RewardManager : NetworkBehaviour
    {
        private readonly List<RitualRewardConfiguration> _grantedRewards = new();
        public List<RitualRewardConfiguration> GrantedRewards => _grantedRewards;

        private void OnEnable()
        {
            GameEvent.AddListener<GrantRewardEvent>(OnGrantReward);
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<GrantRewardEvent>(OnGrantReward);
        }

        /// <summary>
        /// Received a grant reward event, processes it
        /// </summary>
        /// <param name="grantReward"></param>
        private void OnGrantReward(GrantRewardEvent grantReward)
        {
            // Only the state-authority peer applies rewards, so every client receiving the event
            // does not grant or spawn duplicates.
            if (!HasStateAuthority) return;

            GrantReward(grantReward.Reward, grantReward.Position);
            // The popup is sent by RPC after granting, so it still runs when no position was given
            // and the item spawn was skipped.
            if (!grantReward.Silent) RPC_ShowRewardPopup(grantReward.Reward.ToNetworkResourceId(), grantReward.RewardType, grantReward.God, grantReward.PopupDelay);
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_ShowRewardPopup(ushort rewardId, RewardType rewardType, Gods god, float popupDelay)
        {
            var reward = GameManager.GetResource<RitualRewardConfiguration>(rewardId);
            if (reward != null)
            {
                ShowRewardPopup(reward, rewardType, god, popupDelay);
            }
        }

        public void ShowWrathPopup(RitualRewardConfiguration wrath, Gods god)
        {
            ShowRewardPopup(wrath, RewardType.Wrath, god);
        }

        /// <summary>
        /// Shows the granted reward here; the reward type is the popup's title, and wrath and
        /// punishment are shown as wrath.
        /// </summary>
        public void ShowRewardPopup(RitualRewardConfiguration reward, RewardType rewardType, Gods god, float popupDelay = 0f)
        {
            PopupManager.OpenPopup(PopupType.RewardGranted,
                new RewardGrantedPopupOpenData(rewardType.ToString(), reward.RewardGrantedMessage, god,
                    rewardType is RewardType.Wrath or RewardType.Punishment), popupDelay);
        }

        /// <summary>
        /// Grants the reward to the player based on the provided rewardConfig.
        /// </summary>
        /// /// <param name="rewardConfig">The reward to be granted to the player, containing information about the type of reward and its configuration.</param>
        /// <param name="position"></param>
        public void GrantReward(RitualRewardConfiguration rewardConfig, Vector3 position = default)
        {
            Debug.Log("Reward granted: " + rewardConfig.name);

            // Add reward to Rewards list, once, however many entries its Reward list holds
            AddRewardToGrantedList(rewardConfig);
            foreach (Reward reward in rewardConfig.Reward)
            {
                // Apply the reward based on its type
                ApplyReward(reward, position);
            }
        }

        /// <summary>
        /// Adds the specified reward to the list of granted rewards.
        /// </summary>
        /// /// <param name="reward">The reward to be added to the list of granted rewards.</param>
        private void AddRewardToGrantedList(RitualRewardConfiguration reward)
        {
            _grantedRewards.Add(reward);
        }

        /// <summary>
        /// Apply the reward to the player based on the reward type
        /// </summary>
        /// <param name="reward"></param>
        /// <param name="position"></param>
        private void ApplyReward(Reward reward, Vector3 position = default)
        {
            // Reward types not matched here are recorded as granted but have no effect.
            switch (reward)
            {
                case GameValueModifierReward gameValueModifierReward:
                    // Apply the modifier to player's game value
                    gameValueModifierReward.ApplyModifiers(GameManager.Settings.SharedGameValues);
                    break;
                case ItemReward itemReward:
                    // Spawn the items around the given position
                    SpawnItemReward(itemReward, position);
                    break;
                case EventReward eventReward:
                    GameManager.NetworkedEvents.PublishEvent(eventReward._networkedEvent);
                    break;
            }
        }

        // Spawn all items associated with the item reward
        private void SpawnItemReward(ItemReward itemReward, Vector3 position = default)
        {
            // Runner.Spawn needs state authority; this repeats the check for direct calls to
            // GrantReward that bypass OnGrantReward.
            if (!HasStateAuthority) return;

            // A position of (0,0,0) counts as unassigned, so rewards can never be dropped at the
            // world origin.
            if (position == default)
            {
                Debug.LogError("Item reward spawn point is not assigned.");
                return;
            }

            foreach (var itemAmount in itemReward.ItemsToSpawn)
            {
                if (itemAmount != null)
                {
                    foreach (var item in itemAmount.Items)
                    {
                        if (item == null || item.ItemPrefab == null)
                        {
                            Debug.LogWarning("Invalid item reward entry.");
                            continue;
                        }

                        // An Amount of zero or less spawns nothing for that item.
                        for (var i = 0; i < itemAmount.Amount; i++)
                        {
                            // Random offset from the original position
                            var randomOffset = new Vector3(Random.Range(-0.35f, 0.35f), 0, Random.Range(-0.35f, 0.35f));
                            var spawnPosition = position + randomOffset;

                            Runner.Spawn(item.ItemPrefab, spawnPosition,
                                Quaternion.identity);
                        }
                    }
                }
            }
        }
    }
}
