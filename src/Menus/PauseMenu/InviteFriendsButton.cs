/*
 * Opens the Steam invite overlay through the shared SteamMultiplayerService instance when the
 * ClickableElement on the same object is clicked.
 */
using System;
using Bralezo.Scripts.SteamIntegration;
using Bralezo.Scripts.Utils;
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts.Menus.PauseMenu
{
    [RequireComponent(typeof(ClickableElement))]
    public class InviteFriendsButton : MonoBehaviour
    {
        private ClickableElement _clickableElement;

        private void Awake()
        {
            _clickableElement = GetComponent<ClickableElement>();
            _clickableElement.Clicked += _clickableElement_Clicked;
        }

        private void OnDestroy()
        {
            _clickableElement.Clicked -= _clickableElement_Clicked;
        }

        private void _clickableElement_Clicked(object sender, EventArgs e)
        {
            // No lobby check is made here; PauseMenuPanel hides this button when there is no lobby
            // or Steam integration is off.
            SteamMultiplayerService.Instance.OpenInviteOverlay();
        }
    }
}
