/*
 * Clicking the attached element opens a confirmation popup with the serialized title and message
 * and Yes/No labels. The callback passed to the popup starts a single-player game.
 */
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Menus.Popups.Implementations;
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts.Menus.MainMenu
{
    /// <summary>
    /// This reactor responds to a ClickableElement, so Unity is made to add one to the same
    /// GameObject.
    /// </summary>
    [RequireComponent(typeof(ClickableElement))]
    public class SinglePlayerButton : ClickableElementReactor
    {
        [SerializeField] private string _confirmationTitle = "Start Single Player Game";
        [SerializeField] private string _confirmationMessage = "Are you sure you want to start a single player game?";
        
        protected override void OnClicked()
        {
            PopupManager.OpenPopup(PopupType.Confirmation,
                new ConfirmationPopupOpenData(_confirmationTitle, _confirmationMessage, "Yes", "No",
                    () => { BralezoLifeCycleManager.StartSinglePlayerGame(); }));
        }
    }
}
