/*
 * A modal prompt shown while an interactive rebind waits for input. It names the action being
 * rebound and picks its instruction text by whether a gamepad or a keyboard is in use.
 */
using Bralezo.Scripts.Gameplay;

using TMPro;

using UnityEngine;


namespace Bralezo.Scripts.Input.ControlRebinding.UI
{
    public class ControlRebindingOverlay : MonoBehaviour
    {
         #region Fields

        [SerializeField] private TMP_Text _description;
        [SerializeField] private string _keyboardText;
        [SerializeField] private string _gamepadText;
        [SerializeField] private TMP_Text _controlLabel;
        
        #endregion

        #region Methods

        /// <summary>
        /// The prompt text is chosen once, when the prompt is shown. The panel calls this at the
        /// start of a rebind and calls Hide when the rebind completes or is cancelled.
        /// </summary>
        public void Show(InputActionConfig inputAction)
        {
            this._description.text = GameManager.Input.IsGamepadControlled ? this._gamepadText : this._keyboardText;
            this._controlLabel.text = inputAction.Label;
            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        #endregion
    }
}
