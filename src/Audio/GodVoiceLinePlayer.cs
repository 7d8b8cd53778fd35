/*
 * Plays a per-god voice line through a BaseSoundEvent emitter on the same object. Calling Play
 * without an argument uses the god from GameManager; each entry point looks up the god's path in
 * the assigned VoiceLineGodConfig and passes it to the base player's PlayClip with the chosen FMOD
 * event. The base player calls the PrepareEventInstance override with the instance, and this class
 * hands that instance to the room emitter. IsVoiceLinePlaying and StopVoiceLine combine the base
 * player's pending-line state with the emitter's own playback.
 */
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Audio
{
    [RequireComponent(typeof(BaseSoundEvent))]
    public class GodVoiceLinePlayer : VoicelinePlayer
    {
        [SerializeField] private VoiceLineGodConfig _voiceLineGodConfig;
        [SerializeField] private BaseSoundEvent _roomSoundEvent;
        [SerializeField] private FMODUnity.EventReference _allSeeingRibEyeVoiceLineEvent;

        /// <summary>
        /// True while the base player reports pending lines or the emitter still sounds; a missing
        /// emitter counts as silent.
        /// </summary>
        public bool IsVoiceLinePlaying => HasPendingVoiceLines || (_roomSoundEvent != null && _roomSoundEvent.IsPlaying());

        private void Awake()
        {
            // Resolution order is the serialized reference, then a BaseSoundEvent already on this
            // object, and only then a newly added one.
            if (_roomSoundEvent == null)
            {
                TryGetComponent(out _roomSoundEvent);
            }

            if (_roomSoundEvent == null)
            {
                _roomSoundEvent = gameObject.AddComponent<BaseSoundEvent>();
            }
        }

        public override void Play()
        {
            Play(GameManager.God.CurrentGod);
        }

        public void Play(Gods god)
        {
            // Without a config there is no path to look up, so the call logs and plays nothing.
            if (_voiceLineGodConfig == null)
            {
                Debug.LogError("No god voice-line config has been assigned.", this);
                return;
            }

            PlayClip(_voiceLineGodConfig.GetVoiceLinePath(god), GetVoiceLineEvent(god));
        }

        public void PlayAtPosition(Gods god, Vector3 position)
        {
            if (_voiceLineGodConfig == null)
            {
                Debug.LogError("No god voice-line config has been assigned.", this);
                return;
            }

            PlayClip(_voiceLineGodConfig.GetVoiceLinePath(god), position, GetVoiceLineEvent(god));
        }

        public void SetVoiceLine(VoiceLineGodConfig voiceLineGodConfig)
        {
            _voiceLineGodConfig = voiceLineGodConfig;
        }

        public void StopVoiceLine()
        {
            CancelPendingVoiceLines();
            _roomSoundEvent?.Stop();
        }

        /// <summary>
        /// The dedicated AllSeeingRibEye event is used only when one is assigned; every other god,
        /// or an unassigned reference, uses the base VoiceLineEvent.
        /// </summary>
        private FMODUnity.EventReference GetVoiceLineEvent(Gods god)
        {
            return god == Gods.AllSeeingRibEye && !_allSeeingRibEyeVoiceLineEvent.IsNull
                ? _allSeeingRibEyeVoiceLineEvent
                : VoiceLineEvent;
        }

        protected override void PrepareEventInstance(
            FMOD.Studio.EventInstance instance,
            Vector3 position,
            FMODUnity.EventReference voiceLineEvent)
        {
            // With no emitter the instance is not adopted by any room emitter.
            if (_roomSoundEvent == null)
            {
                return;
            }

            // The emitter's EventReference is set to the event that was chosen before the instance
            // is adopted, so both refer to the same event.
            _roomSoundEvent.EventReference = voiceLineEvent;
            _roomSoundEvent.AdoptEventInstance(instance, position);
        }
    }
}
