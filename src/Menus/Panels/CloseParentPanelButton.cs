/*
 * Closes the nearest BaseUIPanel on or above this object whenever its ClickableElement reports a
 * click.
 */
using System;
using UnityEngine;
using GodspearP.UIElements;

namespace Bralezo.Scripts.Menus.Panels
{
    [RequireComponent(typeof(ClickableElement))]
    public class CloseParentPanelButton : MonoBehaviour
    {
        private BaseUIPanel _panelToClose;
        
        private ClickableElement _clickable;

        private void Awake()
        {
            // Resolved once in Awake; if no panel is found, clicks do nothing because Close is
            // called null-conditionally.
            _panelToClose = GetComponentInParent<BaseUIPanel>();
            _clickable = GetComponent<ClickableElement>();
            _clickable.Clicked += Clickable_Clicked;
        }

        private void OnDestroy()
        {
            _clickable.Clicked -= Clickable_Clicked;
        }

        private void Clickable_Clicked(object sender, EventArgs e)
        {
            _panelToClose?.Close();
        }
    }
}
