/*
 * Drives one NPC voice emitter, starting it with FMOD parameters "Sex" and "Voice_Type" set from
 * the actor's sex and the requested voice event, and doing nothing for dead actors.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;

namespace Bralezo.Scripts.Audio
{
    public class NpcActorVoice : ActorComponent<NpcActor>
    {
        [SerializeField] private BaseSoundEvent _voiceEvent;

        public void PlayVoiceEvent(NpcActorVoiceEvent voiceEvent)
        {
            if (Actor.LifeStatus.LifeState == LifeState.Dead)
            {
                return;
            }

            Actor.Debug.Log($"Starting voice event {voiceEvent} / sex = {Actor.Sex}");
            _voiceEvent.Play();
            // Both enums are cast to float because FMOD parameters take float values.
            _voiceEvent.SetParameter("Sex", (float) Actor.Sex);
            _voiceEvent.SetParameter("Voice_Type", (float) voiceEvent);
        }

        public void StopVoiceEvent(NpcActorVoiceEvent voiceEvent)
        {
            Actor.Debug.Log($"Stopping voice event {voiceEvent} / sex = {Actor.Sex}");
            // Only one emitter exists, so the argument is used only in the log and whatever is
            // playing stops.
            _voiceEvent.Stop();
        }
    }
}
