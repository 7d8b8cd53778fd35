/*
 * Opens the serialized URL through Application.OpenURL each time the base clickable reactor
 * reports a click on this element.
 */
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class ExternalUrlButton : ClickableElementReactor
    {
        [SerializeField]
        private string _urlToOpen;

        protected override void OnClicked()
        {
            OpenExternalUrl();
        }

        private void OpenExternalUrl()
        {
            Application.OpenURL(_urlToOpen);
        }
    }
}
