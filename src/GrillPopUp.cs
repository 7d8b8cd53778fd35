/*
 * Shows a timed full-screen message popup. The opening data supplies the text and an optional
 * voice line, and the background contrast volume tweens up. A delayed call later fades the volume
 * back and closes the popup. One stored tween id links each opening to its pending close, so
 * reopening restarts the timer and destruction cancels it.
 */
using GodspearP.GTween;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Menus.Popups;

namespace Bralezo.Scripts
{
    public class FullScreenBlackBackgroundMessagePopupData : BasePopupOpenData
    {
        public string Message { get; set; }
        public VoiceLineGodConfig VoiceLineGodConfig {get; set;}
    }
    
    public class GrillPopUp : BasePopup
    {
        [SerializeField]
        private GodVoiceLinePlayer _voicelinePlayer;
        [SerializeField]
        private float _openTime = 5;
        
        [SerializeField]
        private TMP_Text _text;

        private int _closeTweenID = 0;

        [SerializeField] private Volume _backgroundContrastPPVolume;
        protected override void PopupOpened(BasePopupOpenData openData)
        {
            var fullScreenOpenData = openData as FullScreenBlackBackgroundMessagePopupData;
            // Opening data of any other type is ignored, leaving the text and the close timer
            // unchanged.
            if (fullScreenOpenData == null) return;
            
            if (fullScreenOpenData.VoiceLineGodConfig != null)
            {
                _voicelinePlayer?.SetVoiceLine(fullScreenOpenData.VoiceLineGodConfig);
                _voicelinePlayer?.Play();
            }

            if (_backgroundContrastPPVolume != null)
            {
                // Eases the weight from its current value rather than from zero, reaching 1 after
                // 1.2 seconds.
                LeanTween
                    .value(_backgroundContrastPPVolume.weight, 1f, 1.2f)
                    .setOnUpdate((value) => _backgroundContrastPPVolume.weight = value).setEaseOutElastic();;
            }

            _text.text = fullScreenOpenData.Message;

            // Cancelling the earlier close first means that reopening before it fires restarts the
            // full _openTime countdown instead of closing early.
            LeanTween.cancel(_closeTweenID);
            _closeTweenID = LeanTween.delayedCall(_openTime, () =>
            {
                if (_backgroundContrastPPVolume != null)
                {
                    LeanTween
                        .value(_backgroundContrastPPVolume.weight, 0f, 0.4f)
                        .setOnUpdate((value) => _backgroundContrastPPVolume.weight = value).setEaseInOutSine();;
                }
                
                base.Close();
            }).id;
        }

        private void OnDestroy()
        {
            // Keeps a pending close from firing after this popup is destroyed.
            LeanTween.cancel(_closeTweenID);
        }
    }
}
