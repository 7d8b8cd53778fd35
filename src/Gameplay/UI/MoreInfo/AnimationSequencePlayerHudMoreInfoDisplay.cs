/*
 * Shows and hides a HUD panel by playing one of two animation sequences, cancelling the other one
 * first so the two do not overlap.
 */
using GodspearP.TweeningAnimations;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI.MoreInfo
{
    public class AnimationSequencePlayerHudMoreInfoDisplay : MonoBehaviour, IPlayerHudMoreInfoDisplay
    {
        [SerializeField] private AnimationSequence _showAnimation;
        [SerializeField] private AnimationSequence _hideAnimation;

        private void Awake()
        {
            _showAnimation.InitialSetup(gameObject, this);
            _hideAnimation.InitialSetup(gameObject, this);
        }

        private void Start()
        {
            // Puts the show sequence back to its start before any input arrives.
            _showAnimation?.Reset();
        }

        public void HideMoreInfo()
        {
            _showAnimation.Cancel();
            _hideAnimation.Animate(null, false);
        }

        public void ShowMoreInfo()
        {
            _hideAnimation.Cancel();
            _showAnimation.Animate(null, false);
        }
    }
}
