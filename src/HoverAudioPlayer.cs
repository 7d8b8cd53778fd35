/*
 * Plays the assigned FMOD Studio event emitter whenever the base reactor reports that this element
 * is hovered.
 */
using FMODUnity;
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class HoverAudioPlayer : HoverableElementReactor
    {
        [SerializeField]
        private StudioEventEmitter _buttonHoverSound;

        protected override void OnHover()
        {
            _buttonHoverSound?.Play();
        }
    }
}
