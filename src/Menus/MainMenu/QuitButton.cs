/*
 * Quits the application when the ClickableElement on the same object is clicked, subscribing in
 * Awake and unsubscribing in OnDestroy.
 */
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts.Menus.MainMenu
{
    [RequireComponent(typeof(ClickableElement))]
    public class QuitButton : MonoBehaviour
    {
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

        private void Clickable_Clicked(object sender, System.EventArgs e)
        {
            // Application.Quit is ignored in the Unity editor, so this only takes effect in a
            // built player.
            Application.Quit();
        }
    }
}
