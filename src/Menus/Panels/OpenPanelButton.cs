/*
 * Opens an inspector-assigned BaseUIPanel when the ClickableElement on the same object is clicked,
 * subscribing in Awake and unsubscribing in OnDestroy.
 */
using System;
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts.Menus.Panels
{
    [RequireComponent(typeof(ClickableElement))]
    public class OpenPanelButton : MonoBehaviour
    {
        /// <summary>
        /// Unlike the close button's target, this panel can be anywhere in the scene.
        /// </summary>
        [SerializeField]
        private BaseUIPanel _panelToOpen;
        
        private ClickableElement _clickable;

        private void Awake()
        {
            _clickable = GetComponent<ClickableElement>();
            _clickable.Clicked += Clickable_Clicked;
        }

        private void OnDestroy()
        {
            _clickable.Clicked -= Clickable_Clicked;
        }

        private void Clickable_Clicked(object sender, EventArgs e)
        {
            _panelToOpen?.Open();
        }
    }
}
