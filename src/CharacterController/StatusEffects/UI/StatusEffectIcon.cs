/*
 * Shows one status effect as a base image in its passive color, with an overlay in its active
 * color whose fill follows the effect's remaining time.
 */
using Fusion;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.CharacterController.StatusEffects.UI
{
    public class StatusEffectIcon : MonoBehaviour
    {
        [SerializeField]
        private Image _image;

        [SerializeField]
        private Image _overlay;

        public void SetStatusEffect(StatusEffectData data, NetworkRunner runner)
        {
            gameObject.SetActive(true);
            _image.sprite = data.StatusEffect.Icon;
            _image.color = data.StatusEffect.PassiveColor;
            _overlay.sprite = data.StatusEffect.Icon;
            _overlay.color = data.StatusEffect.ActiveColor;
            // Up fills as time runs out: 10 seconds with 2.5 left gives 0.75, where Down would
            // give 0.25.
            if (data.StatusEffect.TimerDisplayDirection == StatusEffectConfiguration.StatusEffectTimerDirection.Up)
            {
                _overlay.fillAmount = 1f - data.GetNormalizedTimeRemaining(runner);
            }
            else
            {
                _overlay.fillAmount = data.GetNormalizedTimeRemaining(runner);
            }
        }
    }
}
