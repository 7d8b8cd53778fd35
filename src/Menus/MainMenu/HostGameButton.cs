/*
 * Opens a confirmation popup when the button is clicked. Accepting either opens the host-game
 * panel, when the build settings allow custom player names, or starts hosting directly. While
 * hosting starts, the parent panel's interactables stay disabled.
 */
using GodspearP.UIElements;
using UnityEngine;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Menus.Popups.Implementations;

namespace Bralezo.Scripts.Menus.MainMenu
{
    [RequireComponent(typeof(ClickableElement))]
    public class HostGameButton : ClickableElementReactor
    {
        [SerializeField] private BaseUIPanel _parentPanel;
        [SerializeField] private BaseUIPanel _hostGamePanel;
        [SerializeField] private string _confirmationTitle = "Host Game";
        [SerializeField] private string _confirmationMessage = "Are you sure you want to host a game?";
        [SerializeField] private string _confirmationButtonText;
        [SerializeField] private string _declineText;

        protected override void OnClicked()
        {
            PopupManager.OpenPopup(
             PopupType.Confirmation,
             new ConfirmationPopupOpenData(
                 _confirmationTitle,
                 _confirmationMessage,
                 _confirmationButtonText,
                 _declineText,
                 HostPopupAccepted,
                 null
             )
         );
        }

        private void HostPopupAccepted()
        {
            if (BuildSettings.Current.AllowCustomPlayerNames)
            {
                // If no host panel is assigned, accepting does nothing in this branch.
                _hostGamePanel?.Open();
            }
            else
            {
                _parentPanel.EnableInteractables(false);
                // Interactables are re-enabled only from the callback passed to HostGame, so the
                // parent panel stays unusable until HostGame reports back.
                BralezoLifeCycleManager.HostGame(() =>
                {
                    _parentPanel.EnableInteractables(true);
                });
            }
        }
    }
}
