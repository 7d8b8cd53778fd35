// Stand-in for the FMOD core API's C# wrapper as callers use it (plain: handles name objects kept in a table
// here; sounds, channel groups and DSPs hold what is set on them; no audio is mixed, metering reports no
// channels; the recording drivers are those a test plugs in (System.RecordDrivers), none by default, and
// nothing is recorded).
using System;
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM
    }

    [Flags]
    public enum MODE : uint
    {
        LOOP_NORMAL = 0x00000002,
        OPENUSER = 0x00000008,
        CREATESAMPLE = 0x00000100,
        OPENMEMORY = 0x00000800
    }

    public enum SOUND_FORMAT
    {
        NONE,
        PCM8,
        PCM16
    }

    public enum SPEAKERMODE
    {
        DEFAULT
    }

    [Flags]
    public enum DRIVER_STATE : uint
    {
        CONNECTED = 0x00000001,
        DEFAULT = 0x00000002
    }

    public enum DSP_TYPE
    {
        SEND,
        RETURN,
        SFXREVERB
    }

    public enum DSP_SEND
    {
        RETURNID,
        LEVEL
    }

    public enum DSP_RETURN
    {
        ID
    }

    public enum DSP_SFXREVERB
    {
        DECAYTIME,
        EARLYDELAY,
        LATEDELAY,
        HFREFERENCE,
        HFDECAYRATIO,
        DIFFUSION,
        DENSITY,
        LOWSHELFFREQUENCY,
        LOWSHELFGAIN,
        HIGHCUT,
        EARLYLATEMIX,
        WETLEVEL,
        DRYLEVEL
    }

    public struct CHANNELCONTROL_DSP_INDEX
    {
        public const int HEAD = -1;
        public const int FADER = -2;
        public const int TAIL = -3;
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
    }

    [Serializable]
    public struct GUID
    {
        public int Data1;
        public int Data2;
        public int Data3;
        public int Data4;

        public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;
    }

    public struct CREATESOUNDEXINFO
    {
        public int cbsize;
        public uint length;
        public int numchannels;
        public int defaultfrequency;
        public SOUND_FORMAT format;
    }

    public struct DSP_METERING_INFO
    {
        public int numsamples;
        public float[] peaklevel;
        public float[] rmslevel;
        public short numchannels;
    }

    /// <summary>
    /// The table behind every handle of the stand-in: a handle is a number that names a state object.
    /// </summary>
    internal static class Handles
    {
        private static readonly Dictionary<IntPtr, object> s_states = new Dictionary<IntPtr, object>();
        private static long s_next;

        public static IntPtr Create(object state)
        {
            var handle = new IntPtr(++s_next);
            s_states[handle] = state;
            return handle;
        }

        public static T Get<T>(IntPtr handle) where T : class =>
            handle != IntPtr.Zero && s_states.TryGetValue(handle, out object state) ? state as T : null;

        public static void Remove(IntPtr handle) => s_states.Remove(handle);
    }

    public struct System
    {
        public IntPtr handle;

        public System(IntPtr ptr)
        {
            handle = ptr;
        }

        /// <summary>
        /// The recording drivers (microphones) a test plugs in: name and state.
        /// </summary>
        internal static readonly List<(string Name, DRIVER_STATE State)> RecordDrivers = new List<(string, DRIVER_STATE)>();

        /// <summary>
        /// Works on any handle, even a default one, unlike FMOD, which rejects a system that was
        /// never created; the same holds for every method of this struct.
        /// </summary>
        public RESULT getRecordNumDrivers(out int numdrivers, out int numconnected)
        {
            numdrivers = RecordDrivers.Count;
            numconnected = RecordDrivers.FindAll(driver => (driver.State & DRIVER_STATE.CONNECTED) != 0).Count;
            return RESULT.OK;
        }

        public RESULT getRecordDriverInfo(int id, out string name, int namelen, out Guid guid, out int systemrate,
            out SPEAKERMODE speakermode, out int speakermodechannels, out DRIVER_STATE state)
        {
            bool known = id >= 0 && id < RecordDrivers.Count;
            name = known ? RecordDrivers[id].Name : null;
            // The GUID, native rate and channel count come back empty or zero even for a known
            // driver, unlike FMOD, which reports the driver's own values.
            guid = Guid.Empty;
            systemrate = 0;
            speakermode = SPEAKERMODE.DEFAULT;
            speakermodechannels = 0;
            state = known ? RecordDrivers[id].State : 0;
            return known ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
        }

        /// <summary>
        /// Fails for every driver id, even one a test plugged in, unlike FMOD, which starts
        /// recording into the sound on a valid driver; recordStop fails the same way.
        /// </summary>
        public RESULT recordStart(int id, Sound sound, bool loop) => RESULT.ERR_INVALID_PARAM;

        public RESULT recordStop(int id) => RESULT.ERR_INVALID_PARAM;

        public RESULT createSound(string name, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
        {
            // The name, mode and info are ignored and a handle is always given, unlike FMOD, which
            // reads the data as the mode says and fails on bad input.
            sound = new Sound(Handles.Create(new SoundState()));
            return RESULT.OK;
        }

        public RESULT createSound(byte[] data, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
        {
            sound = new Sound(Handles.Create(new SoundState()));
            return RESULT.OK;
        }

        public RESULT createChannelGroup(string name, out ChannelGroup channelgroup)
        {
            channelgroup = ChannelGroup.Create();
            return RESULT.OK;
        }

        public RESULT createDSPByType(DSP_TYPE type, out DSP dsp)
        {
            dsp = DSP.Create(type);
            return RESULT.OK;
        }
    }

    internal sealed class SoundState
    {
    }

    public struct Sound
    {
        public IntPtr handle;

        public Sound(IntPtr ptr)
        {
            handle = ptr;
        }

        public RESULT release()
        {
            if (Handles.Get<SoundState>(handle) == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            Handles.Remove(handle);
            return RESULT.OK;
        }
    }

    internal sealed class ChannelGroupState
    {
        public DSP Fader;
        public readonly List<DSP> Dsps = new List<DSP>();
        public readonly List<ChannelGroup> Groups = new List<ChannelGroup>();
    }

    public struct ChannelGroup
    {
        public IntPtr handle;

        public ChannelGroup(IntPtr ptr)
        {
            handle = ptr;
        }

        internal static ChannelGroup Create()
        {
            var state = new ChannelGroupState { Fader = DSP.Create(null) };
            return new ChannelGroup(Handles.Create(state));
        }

        private ChannelGroupState State => Handles.Get<ChannelGroupState>(handle);

        public bool hasHandle() => handle != IntPtr.Zero;

        public void clearHandle() => handle = IntPtr.Zero;

        public RESULT release()
        {
            if (State == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            Handles.Remove(handle);
            return RESULT.OK;
        }

        public RESULT getDSP(int index, out DSP dsp)
        {
            dsp = default;
            ChannelGroupState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            if (index == CHANNELCONTROL_DSP_INDEX.FADER)
            {
                dsp = state.Fader;
                return RESULT.OK;
            }

            // The fader is kept apart from Dsps, so HEAD on a group with nothing added gives
            // ERR_INVALID_PARAM and indices count only added DSPs; in FMOD the fader sits in the
            // chain, so a new group's head is its fader.
            int position = index == CHANNELCONTROL_DSP_INDEX.HEAD ? 0 : index == CHANNELCONTROL_DSP_INDEX.TAIL ? state.Dsps.Count - 1 : index;
            if (position < 0 || position >= state.Dsps.Count)
            {
                return RESULT.ERR_INVALID_PARAM;
            }

            dsp = state.Dsps[position];
            return RESULT.OK;
        }

        public RESULT addDSP(int index, DSP dsp)
        {
            ChannelGroupState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            int position = index == CHANNELCONTROL_DSP_INDEX.TAIL ? state.Dsps.Count : Math.Clamp(index, 0, state.Dsps.Count);
            state.Dsps.Insert(position, dsp);
            return RESULT.OK;
        }

        public RESULT removeDSP(DSP dsp)
        {
            ChannelGroupState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            return state.Dsps.Remove(dsp) ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
        }

        public RESULT addGroup(ChannelGroup group, bool propagatedspclock = true)
        {
            ChannelGroupState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Groups.Add(group);
            return RESULT.OK;
        }
    }

    internal sealed class DspState
    {
        public DSP_TYPE? Type;
        public readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        public readonly Dictionary<int, int> Ints = new Dictionary<int, int>();
        public bool InputMetering;
        public bool OutputMetering;
    }

    public struct DSP
    {
        private static int s_nextReturnId;

        public IntPtr handle;

        public DSP(IntPtr ptr)
        {
            handle = ptr;
        }

        // A return DSP gets its own return id, which sends then target.
        internal static DSP Create(DSP_TYPE? type)
        {
            var state = new DspState { Type = type };
            if (type == DSP_TYPE.RETURN)
            {
                state.Ints[(int)DSP_RETURN.ID] = s_nextReturnId++;
            }

            return new DSP(Handles.Create(state));
        }

        private DspState State => Handles.Get<DspState>(handle);

        public bool hasHandle() => handle != IntPtr.Zero;

        public void clearHandle() => handle = IntPtr.Zero;

        public RESULT release()
        {
            if (State == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            Handles.Remove(handle);
            return RESULT.OK;
        }

        public RESULT setParameterFloat(int index, float value)
        {
            DspState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            // Any index and value are kept as given, and an unset parameter later reads as zero;
            // FMOD checks the index against the DSP type and starts every parameter at its
            // default.
            state.Floats[index] = value;
            return RESULT.OK;
        }

        public RESULT setParameterInt(int index, int value)
        {
            DspState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Ints[index] = value;
            return RESULT.OK;
        }

        public RESULT getParameterInt(int index, out int value)
        {
            value = 0;
            DspState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Ints.TryGetValue(index, out value);
            return RESULT.OK;
        }

        internal RESULT getParameterFloat(int index, out float value)
        {
            value = 0f;
            DspState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Floats.TryGetValue(index, out value);
            return RESULT.OK;
        }

        public RESULT setMeteringEnabled(bool inputEnabled, bool outputEnabled)
        {
            DspState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.InputMetering = inputEnabled;
            state.OutputMetering = outputEnabled;
            return RESULT.OK;
        }

        public RESULT getMeteringEnabled(out bool inputEnabled, out bool outputEnabled)
        {
            DspState state = State;
            inputEnabled = state != null && state.InputMetering;
            outputEnabled = state != null && state.OutputMetering;
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        // No audio flows, so the meter reports no channels.
        public RESULT getMeteringInfo(out DSP_METERING_INFO inputInfo, IntPtr zero)
        {
            inputInfo = new DSP_METERING_INFO { peaklevel = new float[32], rmslevel = new float[32] };
            return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        // Nothing is connected in the stand-in's mixer.
        public RESULT getNumInputs(out int numinputs)
        {
            numinputs = 0;
            return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getNumOutputs(out int numoutputs)
        {
            numoutputs = 0;
            return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
