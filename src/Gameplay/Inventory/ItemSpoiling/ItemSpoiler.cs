/*
 * On the server, spoils every active item that has a SpoilableItem once the game state becomes
 * RitualCompleted, except when the current ritual number is 0. Awake passes the component to
 * GameManager.EnableIfGameBusy, and the component follows the game state only while it is enabled.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemSpoiling
{
    public class ItemSpoiler : MonoBehaviour
    {
        private void Awake()
        {
            GameManager.EnableIfGameBusy(this);
        }

        private void OnEnable()
        {
            GameManager.Instance.GameStateManager.CurrentGameState.Subscribe(OnGameStateChanged, true);
        }

        private void OnDisable()
        {
            GameManager.Instance.GameStateManager.CurrentGameState.Unsubscribe(OnGameStateChanged);
        }

        private void OnGameStateChanged(GameStateManager.GameState state)
        {
            // Clients stop here, so spoiling is started only on the server.
            if (!GameManager.Runner.IsServer || state != GameStateManager.GameState.RitualCompleted)
                return;
            if (GameManager.Ritual.CurrentRitualNumber == 0)
                return;

            SpoilAllItems();
        }

        private void SpoilAllItems()
        {
            foreach (Item item in GameManager.Items.ActiveItems)
            {
                if (item.TryGetComponent(out SpoilableItem spoilableItem))
                {
                    spoilableItem.Spoil();
                }
            }
        }

        
        private static void SpoilAllItemsCommand()
        {
            foreach (Item item in GameManager.Items.ActiveItems)
            {
                if (item.TryGetComponent(out SpoilableItem spoilableItem))
                {
                    spoilableItem.Spoil();
                }
            }
        }
    }
}
