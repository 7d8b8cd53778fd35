/*
 * Stops spoilage for items inside a drop area. On spawn it subscribes to the area's enter and exit
 * events, and it unsubscribes on despawn. An entering item's SpoilableItem, found among its
 * children, gets BlockSpoiling set, and leaving clears it. Items with no SpoilableItem are
 * ignored. Network objects passed to RegisterOnSpawn have spoiling blocked the same way. Every
 * actor can detect it, and it shows a neutral highlight with a fixed name and message.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemSpoiling;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Interactables
{
    public class Freezer : NetworkBehaviour, IDetectableObject, ISpawnAware
    {
        [SerializeField]
        private ItemDropArea _itemDropArea;

        public bool IsSpawned => IsValid;

        public NetworkBehaviourId NetworkBehaviourId => Id;

        public override void Spawned()
        {
            _itemDropArea.OnItemEnter += OnItemEnter;
            _itemDropArea.OnItemExit += OnItemExit;
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // Removes the handlers added in Spawned; if a later spawn subscribed again without
            // this, the handlers would be attached twice.
            _itemDropArea.OnItemEnter -= OnItemEnter;
            _itemDropArea.OnItemExit -= OnItemExit;
        }

        private void OnItemEnter(Item item)
        {
            var spoilable = item.GetComponentInChildren<SpoilableItem>();

            if (spoilable != null)
            {
                spoilable.BlockSpoiling = true;
            }
        }

        private void OnItemExit(Item item)
        {
            var spoilable = item.GetComponentInChildren<SpoilableItem>();

            if (spoilable != null)
            {
                spoilable.BlockSpoiling = false;
            }
        }

        public void RegisterOnSpawn(NetworkObject networkObject)
        {
            var spoilable = networkObject.GetComponentInChildren<SpoilableItem>();

            if (spoilable != null)
            {
                Debug.Log($"Registering spoilable inside the freezer: {networkObject}");
                spoilable.BlockSpoiling = true;
            }
        }

        public bool CanBeDetectedBy(ActorController actor)
        {
            return true;
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            contextInfo.IsVisible = true;
            contextInfo.DisplayName = "Freezer";
            contextInfo.HighlightMode = DetectableHighlightMode.Neutral;
            // Assign clears ContextMessages before calling this, so the message appears once per
            // detection.
            contextInfo.ContextMessages.Add("Items in the freezer don't spoil between rituals.");
        }
    }
}
