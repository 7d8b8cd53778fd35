// Stand-in for FMOD for Unity's EventHandler and StudioEventEmitter (plain: the emitter plays and stops its
// event instance on its play/stop triggers or when called, passes on parameters and attenuation overrides,
// and stops and releases its instance when destroyed; nothing is heard).
using System;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>
    /// Emitter events come only from Unity's start, destroy, enable and disable messages and 3D
    /// trigger messages, unlike FMOD for Unity's emitter, which also reacts to collisions and 2D
    /// triggers that this enum has no values for.
    /// </summary>
    public enum EmitterGameEvent
    {
        None,
        ObjectStart,
        ObjectDestroy,
        TriggerEnter,
        TriggerExit,
        ObjectEnable,
        ObjectDisable
    }

    [Serializable]
    public class ParamRef
    {
        public string Name;
        public float Value;
        public PARAMETER_ID ID;
    }

    public abstract class EventHandler : MonoBehaviour
    {
        public string CollisionTag = "";

        protected virtual void Start() => HandleGameEvent(EmitterGameEvent.ObjectStart);

        protected virtual void OnDestroy() => HandleGameEvent(EmitterGameEvent.ObjectDestroy);

        private void OnEnable() => HandleGameEvent(EmitterGameEvent.ObjectEnable);

        private void OnDisable() => HandleGameEvent(EmitterGameEvent.ObjectDisable);

        private void OnTriggerEnter(Collider other)
        {
            if (string.IsNullOrEmpty(CollisionTag) || other.CompareTag(CollisionTag))
            {
                HandleGameEvent(EmitterGameEvent.TriggerEnter);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (string.IsNullOrEmpty(CollisionTag) || other.CompareTag(CollisionTag))
            {
                HandleGameEvent(EmitterGameEvent.TriggerExit);
            }
        }

        protected abstract void HandleGameEvent(EmitterGameEvent gameEvent);
    }

    public class StudioEventEmitter : EventHandler
    {
        public EventReference EventReference;
        public EmitterGameEvent EventPlayTrigger = EmitterGameEvent.None;
        public EmitterGameEvent EventStopTrigger = EmitterGameEvent.None;
        public bool AllowFadeout = true;
        public bool NonRigidbodyVelocity;
        public ParamRef[] Params = new ParamRef[0];
        public bool OverrideAttenuation;
        public float OverrideMinDistance = -1f;
        public float OverrideMaxDistance = -1f;

        protected EventDescription eventDescription;
        protected EventInstance instance;

        public EventInstance EventInstance => instance;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (instance.isValid())
            {
                RuntimeManager.DetachInstanceFromGameObject(instance);
                instance.stop(STOP_MODE.IMMEDIATE);
                instance.release();
                instance.clearHandle();
            }
        }

        protected override void HandleGameEvent(EmitterGameEvent gameEvent)
        {
            if (EventPlayTrigger == gameEvent)
            {
                Play();
            }

            if (EventStopTrigger == gameEvent)
            {
                Stop();
            }
        }

        // The emitter's one instance is made on the first play and started again on later ones.
        public void Play()
        {
            if (EventReference.IsNull)
            {
                return;
            }

            if (!eventDescription.isValid())
            {
                eventDescription = RuntimeManager.GetEventDescription(EventReference);
            }

            // Each new instance is attached to the emitter's object here, unlike FMOD for Unity,
            // which attaches it only when the event is 3D and, for a one-shot event, lets the
            // previous instance play out and makes a new one on each Play.
            if (!instance.isValid())
            {
                eventDescription.createInstance(out instance);
                RuntimeManager.AttachInstanceToGameObject(instance, gameObject, NonRigidbodyVelocity);
            }

            foreach (ParamRef param in Params)
            {
                eventDescription.getParameterDescriptionByName(param.Name, out PARAMETER_DESCRIPTION description);
                param.ID = description.id;
                instance.setParameterByID(param.ID, param.Value);
            }

            if (OverrideAttenuation)
            {
                instance.setProperty(EVENT_PROPERTY.MINIMUM_DISTANCE, OverrideMinDistance);
                instance.setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, OverrideMaxDistance);
            }

            instance.start();
        }

        public void Stop()
        {
            if (instance.isValid())
            {
                instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
            }
        }

        public bool IsPlaying()
        {
            if (!instance.isValid())
            {
                return false;
            }

            instance.getPlaybackState(out PLAYBACK_STATE state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            if (instance.isValid())
            {
                instance.setParameterByName(name, value, ignoreseekspeed);
            }
        }

        public void SetParameter(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            if (instance.isValid())
            {
                instance.setParameterByID(id, value, ignoreseekspeed);
            }
        }
    }
}
