/*
 * Plays door animation sequences and sounds for the open and close requests coming from
 * RitualRoomCloser. Each direction first cancels the opposite sequence, so the two animations
 * never run at once. The sound events are optional and skipped when unassigned.
 */
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Gameplay.Rituals;
using GodspearP.TweeningAnimations;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class RitualShackDoor : RitualRoomCloser
    {
        [SerializeField]
        private AnimationSequence _closeAnimation;

        [SerializeField]
        private AnimationSequence _openAnimation;

        [SerializeField]
        private BaseSoundEvent _doorOpenSound;

        [SerializeField]
        private BaseSoundEvent _doorCloseSound;

        protected override void Awake()
        {
            base.Awake();
            _closeAnimation.InitialSetup(gameObject, this);
            _openAnimation.InitialSetup(gameObject, this);
        }

        protected override void Close()
        {
            _doorCloseSound?.Play();
            _openAnimation.Cancel();
            _closeAnimation.Animate();
        }

        protected override void Open()
        {
            _doorOpenSound?.Play();
            _closeAnimation.Cancel();
            _openAnimation.Animate();
        }
    }
}
