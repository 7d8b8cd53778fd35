/*
 * Inflates a player's head bone while the helium curse is on and makes it pulse with that player's
 * voice. SetBalloonHeadActive cancels the running scale tween, then ActivateBalloon or
 * DeactivateBalloon either sets _heliumScale straight to its target when silent or tweens it
 * between 1 and _scaleUpFactor. LateUpdate applies _heliumScale every frame. While the curse is
 * active, it adds a voice term read from the recorder extractor for the input-authority player or
 * from the FMOD extractor for remote players.
 */
using System;
using Fusion;
using GodspearP.GTween;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Audio.VoiceChat;
using Bralezo.Scripts.Utils;
using Photon.Voice.Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Rituals.GodEvents.HeliumCurse
{
    [RequireComponent(typeof(VoiceNetworkObject))]
    [RequireComponent(typeof(RecorderAnalysisValueExtractor))]
    [RequireComponent(typeof(FmodAnalysisValueExtractor))]
    public class PlayerVoiceBalloonHead : MonoBehaviour
    {
        [SerializeField]
        private GameObject _headBone;

        [SerializeField] 
        private float _scaleUpFactor = 1.5f;

        [SerializeField, Min(0f)]
        private float _talkScaleMultiplier = 0.2f;

        [SerializeField]
        private LeanTweenData _scaleUpData;
        [SerializeField]
        private LeanTweenData _scaleDownData;
        
        private int _scaleTweenId;

        private bool _isHeliumActive;
        private float _heliumScale = 1f;

        private VoiceNetworkObject _voiceNetworkObject;
        private RecorderAnalysisValueExtractor _recorderExtractor;
        private FmodAnalysisValueExtractor _soundEventExtractor;

        private void Awake()
        {
            _voiceNetworkObject = GetComponent<VoiceNetworkObject>();
            _recorderExtractor = GetComponent<RecorderAnalysisValueExtractor>();
            _soundEventExtractor = GetComponent<FmodAnalysisValueExtractor>();
        }

        internal void SetBalloonHeadActive(bool isBalloonActive, bool isSilent)
        {
            // Stops the earlier tween so that its update callback cannot overwrite _heliumScale
            // after the new state has been set.
            LeanTween.cancel(_scaleTweenId);

            if (isBalloonActive)
            {
                ActivateBalloon(isSilent);
                return;
            }

            DeactivateBalloon(isSilent);
        }

        private void LateUpdate()
        {
            float talkValue = 0f;

            if (_isHeliumActive)
            {
                // Voice pulsing grows as the head inflates. With _scaleUpFactor 1.5 and
                // _heliumScale 1.25, progress is 0.5, so an analysis value of 1 with a multiplier
                // of 0.2 adds 0.1, giving a scale of 1.35.
                float heliumProgress = Mathf.InverseLerp(1f, _scaleUpFactor, _heliumScale);
                talkValue = GetAnalysisValue() * _talkScaleMultiplier * heliumProgress;
            }

            // Runs every frame, so outside the curse the bone is held at uniform scale 1 or at the
            // value of the shrinking tween. The talk term is already zero while the head shrinks,
            // because _isHeliumActive is cleared first.
            _headBone.transform.localScale = Vector3.one * (_heliumScale + talkValue);
        }

        private void ActivateBalloon(bool isSilent)
        {
            // Only a change of state goes on from here.
            if (_isHeliumActive)
            {
                return;
            }

            _isHeliumActive = true;

            if (isSilent)
            {
                _heliumScale = _scaleUpFactor;
                return;
            }
            
            // The tween starts from the current _heliumScale, so reversing mid-shrink continues
            // from the head's present size instead of snapping back to 1.
            _scaleTweenId = LeanTween.value(gameObject, _heliumScale, _scaleUpFactor, _scaleUpData.Duration)
                .setData(_scaleUpData).setOnUpdate(value => { _heliumScale = value; }).id;
        }

        private void DeactivateBalloon(bool isSilent)
        {
            if (!_isHeliumActive)
            {
                return;
            }

            _isHeliumActive = false;

            if (isSilent)
            {
                _heliumScale = 1f;
                return;
            }

            _scaleTweenId = LeanTween.value(gameObject, _heliumScale, 1f, _scaleDownData.Duration)
                .setData(_scaleDownData).setOnUpdate(value => { _heliumScale = value; }).id;
        }

        private float GetAnalysisValue()
        {
            if (_voiceNetworkObject != null && _voiceNetworkObject.Object != null && _voiceNetworkObject.Object.HasInputAuthority)
            {
                return _recorderExtractor == null ? 0f : _recorderExtractor.GetAnalysisValue();
            }

            if (_voiceNetworkObject != null && _voiceNetworkObject.Object != null)
            {
                return _soundEventExtractor == null ? 0f : _soundEventExtractor.GetAnalysisValue();
            }

            // Without a spawned network object it is unknown whose voice this is, so the louder of
            // both sources is used.
            float recorderValue = _recorderExtractor == null ? 0f : _recorderExtractor.GetAnalysisValue();
            float soundEventValue = _soundEventExtractor == null ? 0f : _soundEventExtractor.GetAnalysisValue();
            return Mathf.Max(recorderValue, soundEventValue);
        }
    }
}
