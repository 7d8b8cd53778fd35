/*
 * Collects action entries from every provider component under the player actor and keeps them
 * sorted by display order. A refresh unsubscribes from the old entries, clears the list, finds the
 * providers in children, lets each one register entries, subscribes to the new entries' order
 * values and sorts. UpdateActionContextInfo only reaches the providers found at the last refresh,
 * so it does nothing before the first refresh. Re-sorting then happens through the order-change
 * callback, not through the update call.
 */
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.CharacterController;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI.PlayerActions
{
    [RequireComponent(typeof(PlayerActor))]
    public class PlayerActionContextInfoGetter : MonoBehaviour
    {
        /// <summary>
        /// Overwritten by GetComponentsInChildren on each refresh. Between refreshes this is the
        /// set that UpdateActionContextInfo iterates.
        /// </summary>
        private readonly List<IPlayerActionContextInfoProvider> _contextInfoProviders = new();
        
        private readonly List<PlayerActionContextInfo> _contextInfoList = new();
        
        private PlayerActor _actor;
        
        public IReadOnlyList<PlayerActionContextInfo> ContextInfoList => _contextInfoList;
        
        private void Awake()
        {
            _actor = GetComponent<PlayerActor>();
        }

        public void RefreshActionContextInfoList()
        {
            RefreshContextInfo(_actor);
        }

        public void UpdateActionContextInfo()
        {
            foreach (IPlayerActionContextInfoProvider contextInfoProvider in _contextInfoProviders)
            {
                contextInfoProvider.UpdateActionContextInfo();
            }
        }

        private void RefreshContextInfo(ActorController actor)
        {
            // Unsubscribe from currently watched list
            foreach (PlayerActionContextInfo contextInfo in _contextInfoList)
            {
                // Without this step, entries dropped from the list would still trigger sorts of
                // the new list.
                contextInfo.DisplayOrder.Unsubscribe(OnDisplayOrderModified);
            }
            
            _contextInfoList.Clear();
            
            // Generate current list
            actor.GetComponentsInChildren(_contextInfoProviders);
            foreach (var provider in _contextInfoProviders)
            {
                provider.RegisterActionContextInfo(_contextInfoList);
            }

            // Subscribe to the new list
            foreach (PlayerActionContextInfo contextInfo in _contextInfoList)
            {
                contextInfo.DisplayOrder.Subscribe(OnDisplayOrderModified, false);
            }
            
            // We're sorting after that because the update event will cause the whole list to be sorted again anyway
            SortContextInfoList();
        }

        private void OnDisplayOrderModified(int _)
        {
            SortContextInfoList();
        }

        private void SortContextInfoList()
        {
            // Ascending by DisplayOrder value. List.Sort is not stable, so entries with equal
            // order may swap places between sorts.
            _contextInfoList.Sort((l, r) => l.DisplayOrder.Value.CompareTo(r.DisplayOrder.Value));
        }

        /// <summary>
        /// Because the list is kept sorted, this returns the lowest-order entry that matches both
        /// group and style, or null when none matches.
        /// </summary>
        public PlayerActionContextInfo GetFirst(PlayerActionContextInfoGroup group, PlayerActionContextInfoStyle style)
        {
            return _contextInfoList.FirstOrDefault(ci => ci.InfoGroup == group && ci.DisplayStyle == style);
        }
    }
}
