/*
 * Shows the money the active ritual requires next to the money supplied so far, through a
 * RitualRequirement display. The display is active only while a ritual is in progress. While
 * enabled, the listener follows both the active ritual and the game state. It reuses two
 * RitualItem objects that share the money item data and differ only in amount.
 */
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Gameplay.UI;
using Bralezo.Scripts.Utils;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain
{
    public class RequiredMoneyListener : MonoBehaviour
    {
        [SerializeField] private ItemData _moneyItemData;
        [SerializeField] private TMP_Text _hintText;
        [SerializeField] private string _hint = "Burn Bills";
        [SerializeField] private RitualRequirement _ritualRequirement;

        private readonly RitualItem _requiredMoney = new();
        private readonly RitualItem _suppliedMoney = new();

        private void Awake()
        {
            // Item type is fixed once here, and UpdateRitual later changes only the amounts.
            _requiredMoney.ItemData = _moneyItemData;
            _suppliedMoney.ItemData = _moneyItemData;
        }

        private void OnEnable()
        {
            GameManager.Ritual.ActiveRuntimeRitual.Subscribe(UpdateRitual, true);
            GameManager.Instance.GameStateManager.CurrentGameState.Subscribe(UpdateVisibleState, true);
        }

        private void OnDisable()
        {
            GameManager.Ritual.ActiveRuntimeRitual.Unsubscribe(UpdateRitual);
            GameManager.Instance.GameStateManager.CurrentGameState.Unsubscribe(UpdateVisibleState);
        }

        private void UpdateVisibleState(GameStateManager.GameState gameState)
        {
            // Any state other than RitualInProgress hides the display.
            _ritualRequirement.gameObject.SetActive(gameState == GameStateManager.GameState.RitualInProgress);
        }

        private void UpdateRitual(RuntimeRitual ritual)
        {
            // A null ritual leaves the last shown amounts and hint unchanged.
            if (ritual == null)
            {
                return;
            }

            _requiredMoney.Amount = ritual.MoneyRequired;
            _suppliedMoney.Amount = ritual.MoneySupplied;

            if (_hintText != null)
            {
                _hintText.text = _hint;
            }

            // The same two objects are passed each time, with amounts refreshed just above.
            _ritualRequirement.Show(_requiredMoney, _suppliedMoney);
        }
    }
}
