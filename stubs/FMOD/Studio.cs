// Stand-in for the FMOD Studio API's C# wrapper as callers use it (plain: an event instance keeps its
// parameters, 3D attributes, volume, properties, user data and play state: start() plays, stop() stops, and
// a released instance goes away once stopped; a bus keeps its volume; global parameters keep their label.
// Nothing is heard, no timeline runs and callbacks are stored but never called).
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public enum EVENT_PROPERTY
    {
        MINIMUM_DISTANCE,
        MAXIMUM_DISTANCE
    }

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        CREATE_PROGRAMMER_SOUND = 0x00000080,
        DESTROY_PROGRAMMER_SOUND = 0x00000100,
        DESTROYED = 0x00020000
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

    public struct PARAMETER_ID
    {
        public uint data1;
        public uint data2;
    }

    public struct PARAMETER_DESCRIPTION
    {
        public PARAMETER_ID id;
    }

    public struct PROGRAMMER_SOUND_PROPERTIES
    {
        public IntPtr sound;
        public int subsoundIndex;
    }

    /// <summary>
    /// Parameter names and their ids: every name is a parameter of every event here, and keeps one id.
    /// </summary>
    internal static class ParameterIds
    {
        private static readonly Dictionary<string, PARAMETER_ID> s_ids = new Dictionary<string, PARAMETER_ID>();
        private static readonly Dictionary<uint, string> s_names = new Dictionary<uint, string>();

        public static PARAMETER_ID IdOf(string name)
        {
            if (!s_ids.TryGetValue(name, out PARAMETER_ID id))
            {
                id = new PARAMETER_ID { data1 = (uint)s_ids.Count + 1 };
                s_ids[name] = id;
                s_names[id.data1] = name;
            }

            return id;
        }

        public static string NameOf(PARAMETER_ID id) => s_names.TryGetValue(id.data1, out string name) ? name : null;
    }

    internal sealed class EventDescriptionState
    {
        public string Path;
    }

    internal sealed class EventInstanceState
    {
        public EventDescription Description;
        public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
        public readonly Dictionary<EVENT_PROPERTY, float> Properties = new Dictionary<EVENT_PROPERTY, float>();
        public ATTRIBUTES_3D Attributes;
        public float Volume = 1f;
        public PLAYBACK_STATE PlaybackState = PLAYBACK_STATE.STOPPED;
        public bool Released;
        public IntPtr UserData;
        public EVENT_CALLBACK Callback;
        public ChannelGroup ChannelGroup;
    }

    public struct EventDescription
    {
        private static readonly Dictionary<string, EventDescription> s_byPath = new Dictionary<string, EventDescription>();

        public IntPtr handle;

        public EventDescription(IntPtr ptr)
        {
            handle = ptr;
        }

        // One description for each event path, made when first asked for.
        internal static EventDescription ForPath(string path)
        {
            if (!s_byPath.TryGetValue(path, out EventDescription description))
            {
                description = new EventDescription(Handles.Create(new EventDescriptionState { Path = path }));
                s_byPath[path] = description;
            }

            return description;
        }

        public bool isValid() => Handles.Get<EventDescriptionState>(handle) != null;

        public RESULT createInstance(out EventInstance instance)
        {
            instance = default;
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            instance = new EventInstance(Handles.Create(new EventInstanceState { Description = this }));
            return RESULT.OK;
        }

        // Events carry no attenuation data here.
        public RESULT getMinMaxDistance(out float min, out float max)
        {
            min = 0f;
            max = 0f;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = default;
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            // Any name gets an id, unlike FMOD, which fails when the event has no parameter of
            // that name.
            parameter.id = ParameterIds.IdOf(name);
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        public IntPtr handle;

        public EventInstance(IntPtr ptr)
        {
            handle = ptr;
        }

        private EventInstanceState State => Handles.Get<EventInstanceState>(handle);

        public bool isValid() => State != null;

        public void clearHandle() => handle = IntPtr.Zero;

        public RESULT getDescription(out EventDescription description)
        {
            EventInstanceState state = State;
            description = state?.Description ?? default;
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        /// <summary>
        /// The state turns to PLAYING at once and stays there, unlike FMOD, which passes through
        /// STARTING and lets an event end by itself.
        /// </summary>
        public RESULT start() => Apply(state => state.PlaybackState = PLAYBACK_STATE.PLAYING);

        public RESULT stop(STOP_MODE mode)
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            // The stop mode is ignored, so ALLOWFADEOUT stops at once, with no STOPPING state as
            // FMOD has during a fade.
            state.PlaybackState = PLAYBACK_STATE.STOPPED;
            if (state.Released)
            {
                Handles.Remove(handle);
            }

            return RESULT.OK;
        }

        // As in FMOD, a playing instance stays until it stops; a stopped one goes at once.
        public RESULT release()
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Released = true;
            if (state.PlaybackState == PLAYBACK_STATE.STOPPED)
            {
                Handles.Remove(handle);
            }

            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            EventInstanceState instance = State;
            state = instance?.PlaybackState ?? PLAYBACK_STATE.STOPPED;
            return instance == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        /// <summary>
        /// Any name is stored with the value as given, unlike FMOD, which fails on a name the event
        /// lacks and keeps the value within the parameter's range.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) =>
            Apply(state => state.Parameters[name] = value);

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            string name = ParameterIds.NameOf(id);
            return name == null ? RESULT.ERR_INVALID_PARAM : setParameterByName(name, value, ignoreseekspeed);
        }

        internal RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Parameters.TryGetValue(name, out value);
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => Apply(state => state.Attributes = attributes);

        internal RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
        {
            EventInstanceState state = State;
            attributes = state?.Attributes ?? default;
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setVolume(float volume) => Apply(state => state.Volume = volume);

        internal RESULT getVolume(out float volume)
        {
            EventInstanceState state = State;
            volume = state?.Volume ?? 0f;
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setProperty(EVENT_PROPERTY index, float value) => Apply(state => state.Properties[index] = value);

        // The instance's own distance properties when set, else the event's.
        public RESULT getMinMaxDistance(out float min, out float max)
        {
            min = 0f;
            max = 0f;
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Description.getMinMaxDistance(out min, out max);
            min = state.Properties.TryGetValue(EVENT_PROPERTY.MINIMUM_DISTANCE, out float ownMin) ? ownMin : min;
            max = state.Properties.TryGetValue(EVENT_PROPERTY.MAXIMUM_DISTANCE, out float ownMax) ? ownMax : max;
            return RESULT.OK;
        }

        public RESULT getChannelGroup(out ChannelGroup group)
        {
            EventInstanceState state = State;
            if (state == null)
            {
                group = default;
                return RESULT.ERR_INVALID_HANDLE;
            }

            // A group is made on first ask, even for an instance never started, where FMOD gives
            // an error until the instance is playing and its group created.
            if (!state.ChannelGroup.hasHandle())
            {
                state.ChannelGroup = ChannelGroup.Create();
            }

            group = state.ChannelGroup;
            return RESULT.OK;
        }

        public RESULT setUserData(IntPtr userdata) => Apply(state => state.UserData = userdata);

        public RESULT getUserData(out IntPtr userdata)
        {
            EventInstanceState state = State;
            userdata = state?.UserData ?? IntPtr.Zero;
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        /// <summary>
        /// The mask is not kept; only the callback is stored.
        /// </summary>
        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask) =>
            Apply(state => state.Callback = callback);

        private RESULT Apply(Action<EventInstanceState> change)
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            change(state);
            return RESULT.OK;
        }
    }

    internal sealed class BusState
    {
        public float Volume = 1f;
        public ChannelGroup ChannelGroup;
    }

    public struct Bus
    {
        private static readonly Dictionary<string, Bus> s_byPath = new Dictionary<string, Bus>();

        public IntPtr handle;

        public Bus(IntPtr ptr)
        {
            handle = ptr;
        }

        // One bus for each path, made when first asked for.
        internal static Bus ForPath(string path)
        {
            if (!s_byPath.TryGetValue(path, out Bus bus))
            {
                bus = new Bus(Handles.Create(new BusState { ChannelGroup = ChannelGroup.Create() }));
                s_byPath[path] = bus;
            }

            return bus;
        }

        private BusState State => Handles.Get<BusState>(handle);

        public RESULT setVolume(float volume)
        {
            BusState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Volume = volume;
            return RESULT.OK;
        }

        internal RESULT getVolume(out float volume)
        {
            BusState state = State;
            volume = state?.Volume ?? 0f;
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getChannelGroup(out ChannelGroup group)
        {
            BusState state = State;
            group = state?.ChannelGroup ?? default;
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    public struct System
    {
        private static readonly Dictionary<string, string> s_labels = new Dictionary<string, string>();

        public IntPtr handle;

        public System(IntPtr ptr)
        {
            handle = ptr;
        }

        internal static string GetLabel(string name) => s_labels.TryGetValue(name, out string label) ? label : null;

        public RESULT getBus(string path, out Bus bus)
        {
            // Any path gives a bus, made on first ask, and the system handle is never checked,
            // unlike FMOD, which fails on a path that no loaded bank holds.
            bus = Bus.ForPath(path);
            return RESULT.OK;
        }

        public RESULT setParameterByNameWithLabel(string name, string label, bool ignoreseekspeed = false)
        {
            // Any name and label are kept without a check, unlike FMOD, which fails on an unknown
            // parameter or a label it does not define.
            s_labels[name] = label;
            return RESULT.OK;
        }
    }
}
