/*
 * Turns the ClickableElement on the same GameObject into a button that opens the how-to-play
 * popup.
 */
using System;
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts.Menus.Popups.Implementations
{
    /// <summary>
    /// RequireComponent guarantees that the GetComponent call in Awake finds the element.
    /// </summary>
    [RequireComponent(typeof(ClickableElement))]
    public class HowToPlayPopupOpenButton : MonoBehaviour
    {
        #region Instance Fields
        
        private ClickableElement _openButton;
        #endregion

        #region Methods

        protected void Awake()
        {
            _openButton = GetComponent<ClickableElement>();
            _openButton.Clicked += OpenButton_Clicked;
        }

        private void OnDestroy()
        {
            _openButton.Clicked -= OpenButton_Clicked;
        }

        private void OpenButton_Clicked(object sender, EventArgs e)
        {
            PopupManager.OpenPopup(PopupType.HowToPlay);
        }

        #endregion
    }
}
