/*
 * Drives the sibling FmodVoiceSpeaker's pitch toward a requested value, either instantly or with a
 * LeanTween whose duration and settings come from _pitchChangeData.
 */
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts.Audio.VoiceChat
{
    [RequireComponent(typeof(FmodVoiceSpeaker))]
    public class VoiceChatLocalPitchSetter : MonoBehaviour
    {
        [SerializeField] private LeanTweenData _pitchChangeData;
        
        private int _pitchChangeTweenId;
        
        private float _currentWantedPitch = 1f;
        private float _currentPitch = 1f;
        
        private FmodVoiceSpeaker _fmodVoiceSpeaker;

        private void Awake()
        {
            _fmodVoiceSpeaker = GetComponent<FmodVoiceSpeaker>();
        }

        internal void ResetVoicePitch(bool isSilent = false)
        {
            SetVoicePitch(1f, isSilent);
        }

        internal void SetVoicePitch(float pitch, bool isSilent = false)
        {
            // The check is against the target rather than the live pitch, so repeated requests for
            // the same target do not restart a running tween.
            if (pitch == _currentWantedPitch) return; //no need to set the same pitch again
            _currentWantedPitch = pitch;
            
            // Cancels any running tween first, so two tweens never write pitch at once.
            LeanTween.cancel(_pitchChangeTweenId);
            
            if (isSilent)
            {
                //we don't want to tween it, no awards for guessing why
                SetEventInstancePitch(pitch);
                return;
            }
            
            // Tweens from the live pitch, so retargeting mid-tween continues smoothly; for
            // example, at 1.3 on the way to 1.5, a new target of 1 starts from 1.3.
            _pitchChangeTweenId = LeanTween.value(
                gameObject,
                _currentPitch,
                pitch,
                _pitchChangeData.Duration
            ).setData(_pitchChangeData).setOnUpdate(SetEventInstancePitch).id;
        }

        private void SetEventInstancePitch(float pitch)
        {
            _currentPitch = pitch;
            _fmodVoiceSpeaker.Pitch = pitch;
        }
    }
}
