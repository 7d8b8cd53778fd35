/*
 * Makes a guide book item that does nothing on the network side when used. On the render side it
 * publishes OpenGuideBookEvent, but only on the client with input authority over the acting
 * character. It is always possible and always stoppable and never reports itself busy, so nothing
 * limits how often it can be opened.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Items
{
    public class GuideBook : ItemNetworkComponent, IItemUseAction
    {
        public NetworkBehaviourId NetworkBehaviourId => Id;

        public bool IsPossible => true;

        public bool IsStoppable => true;

        public bool IsBusy => false;

        [SerializeField]
        private ItemActionContextInfoSettings _actionInfoSettings = new ItemActionContextInfoSettings();

        public void StartUse(ActorController actor) { }

        public void StartUseRender(ActorController actor)
        {
            if (!actor.HasInputAuthority)
            {
                return;
            }
            new OpenGuideBookEvent().Publish();
        }

        public void UpdateActionContextInfo(PlayerActionContextInfo primary, PlayerActionContextInfo secondary)
        {
            _actionInfoSettings.Apply(primary, secondary);
        }
    }
}
