/*
 * Sets one AudioSource's volume as the product of three factors: a full fade multiplier, an
 * other-note fade multiplier, and the chant volume. Each fade multiplier runs its own LeanTween. A
 * new tween cancels the previous one and starts from the current multiplier, so direction changes
 * do not jump. Flags make each fade-in and fade-out act only on a real state change. The clip can
 * be swapped only while the source is stopped.
 */
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Abilities.Chant
{
    [RequireComponent(typeof(AudioSource))]
    public class CharacterChantAudioSource : MonoBehaviour
    {
        [SerializeField]
        private LeanTweenData _fadeInFromOtherNoteData;
        
        [SerializeField]
        private LeanTweenData _fadeOutToOtherNoteData;

        [SerializeField]
        private LeanTweenData _fullFadeInData;
        
        [SerializeField]
        private LeanTweenData _fullFadeOutData;

        private float _chantVolume = 1.0f;
        
        private AudioSource _audioSource;

        private int _fullFadeInTweenId;
        /// <summary>
        /// Starts at 0, as does the other-note multiplier, so the source stays silent until both
        /// have been faded in.
        /// </summary>
        private float _fullFadeInVolumeMultiplier;
        private bool _isFadedInFromFullFade;
        
        private int _fadeFromOtherNoteTweenId;
        private float _fadeFromOtherNoteVolumeMultiplier;
        private bool _isFadedInFromOtherNote;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        public void RestartSource()
        {
            _audioSource.Stop();
            _audioSource.Play();
        }

        public void SetSourceData(AudioClip clip)
        {
            if (!_audioSource.isPlaying)
            {
                // Volume resets to 0 with the new clip. While the source is playing, neither the
                // clip nor the name changes.
                _audioSource.volume = 0;
                _audioSource.clip = clip;
                name = $"ChantAudioSource_{clip.name}";
            }
        }

        public void FadeInSourceFromOtherNote(bool isSilent = false)
        {
            // Repeat fade-in calls are ignored until a fade-out has run.
            if (_isFadedInFromOtherNote)
            {
                return;
            }

            _isFadedInFromOtherNote = true;

            // A silent fade-in sets the multiplier to full at once, so the tween starts from
            // full with no audible ramp-up.
            if (isSilent)
            {
                _fadeFromOtherNoteVolumeMultiplier = 1f;
            }

            FadeSourceFromOtherNote(1f, _fadeInFromOtherNoteData);
        }

        public void FadeOutSourceToOtherNote(bool isSilent = false)
        {
            if (!_isFadedInFromOtherNote)
            {
                return;
            }

            _isFadedInFromOtherNote = false;

            if (isSilent)
            {
                // The tween then runs from 0 to 0, so the first update silences the source
                // immediately.
                _fadeFromOtherNoteVolumeMultiplier = 0f;
            }

            FadeSourceFromOtherNote(0,_fadeOutToOtherNoteData);
        }

        public void FadeSourceFromOtherNote(float volumeToFade, LeanTweenData fadeData)
        {
            // Cancelling stops the previous tween from also writing this multiplier.
            LeanTween.cancel(_fadeFromOtherNoteTweenId);
            // The tween starts from this multiplier alone, not from the combined source volume, so
            // the other factors being below one cause no jump.
            _fadeFromOtherNoteTweenId = LeanTween.value(_fadeFromOtherNoteVolumeMultiplier, volumeToFade, fadeData.Duration)
             .setData(fadeData)
             .setOnUpdate((x)=>
             {
                     _fadeFromOtherNoteVolumeMultiplier = x;
                     UpdateAudioSourceVolume();
             }).id;
        }
        
        public void FullFadeInSource(bool isSilent = false)
        {
            if (_isFadedInFromFullFade)
            {
                return;
            }

            _isFadedInFromFullFade = true;
            
            if (isSilent)
            {
                _fullFadeInVolumeMultiplier = 1f;
            }
            
            FullFadeSource(1f, _fullFadeInData);
        }

        public void FullFadeOutSource(bool isSilent = false)
        {
            if (!_isFadedInFromFullFade)
            {
                return;
            }
            
            _isFadedInFromFullFade = false;

            if (isSilent)
            {
                _fullFadeInVolumeMultiplier = 0f;
            }
            
            FullFadeSource(0f, _fullFadeOutData);
        }

        private void FullFadeSource(float volumeToFade, LeanTweenData fadeData)
        {
            // Kept separate from the other-note tween, so the two fades can overlap without
            // cancelling each other.
            LeanTween.cancel(_fullFadeInTweenId);
            _fullFadeInTweenId = LeanTween.value(_fullFadeInVolumeMultiplier, volumeToFade, fadeData.Duration)
             .setData(fadeData)
             .setOnUpdate((x)=>
             {
                _fullFadeInVolumeMultiplier = x;
                UpdateAudioSourceVolume();
             }).id;
        }

        private void UpdateAudioSourceVolume()
        {
            // Example: a full multiplier of 1, a note multiplier of 0.5 and a chant volume of 0.8
            // give a volume of 0.4.
            _audioSource.volume = _fullFadeInVolumeMultiplier * _fadeFromOtherNoteVolumeMultiplier * _chantVolume;
        }

        internal void SetVolume(float chantVolume)
        {
            // Applied immediately without a tween. Any running fade keeps multiplying against the
            // new value.
            _chantVolume = chantVolume;
            UpdateAudioSourceVolume();
        }
    }
}
