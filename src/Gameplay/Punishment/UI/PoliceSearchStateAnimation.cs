/*
 * Pulses a text label once by scaling it to 1.2 and back with a short ping-pong tween. On
 * completion the scale is forced to one, so the label ends at unit size whatever size it started
 * at.
 */
using GodspearP.GTween;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Punishment.UI
{
    public class PoliceSearchStateAnimation : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;
        
        public void PlayAnimation()
        {
            LeanTween.scale(_text.rectTransform, new Vector3(1.2f, 1.2f, 1), 0.1f)
                .setEaseInOutSine()
                .setLoopPingPong(2)
                .setOnComplete(() =>
                {
                    _text.rectTransform.localScale = Vector3.one;
                });
        }
    }
}
