/*
 * Plays the assigned FMOD Studio event emitter each time the base reactor reports a click on this
 * element.
 */
using FMODUnity;
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class ClickAudioPlayer : ClickableElementReactor
    {
        [SerializeField]
        private StudioEventEmitter _buttonClickSound;

        protected override void OnClicked()
        {
            _buttonClickSound?.Play();
        }
    }
}
