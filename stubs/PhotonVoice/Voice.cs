// Stand-in for Photon Voice's core types as callers use them (plain: nothing is recorded, encoded or sent;
// a voice client has no local voices and a logger writes to the Unity console).
using System;
using System.Collections.Generic;
using Photon.Voice.AudioUtil;
using UnityEngine;

namespace Photon.Voice
{
    public enum LogLevel
    {
        Error,
        Warning,
        Info
    }

    public interface ILogger
    {
        void Log(LogLevel level, string fmt, params object[] args);
    }

    // Writes a voice component's log lines to the console at their level.
    internal sealed class UnityLogger : ILogger
    {
        private readonly string _prefix;

        public UnityLogger(string prefix)
        {
            _prefix = prefix;
        }

        public void Log(LogLevel level, string fmt, params object[] args)
        {
            string message = "[" + _prefix + "] " + (args.Length > 0 ? string.Format(fmt, args) : fmt);
            switch (level)
            {
                case LogLevel.Error:
                    Debug.LogError(message);
                    break;
                case LogLevel.Warning:
                    Debug.LogWarning(message);
                    break;
                default:
                    Debug.Log(message);
                    break;
            }
        }
    }

    public struct DeviceInfo
    {
        public DeviceInfo(int id, string name)
        {
            IDInt = id;
            Name = name;
        }

        public int IDInt { get; }

        public string Name { get; }
    }

    public struct VoiceInfo
    {
        public int SamplingRate { get; set; }

        public int Channels { get; set; }
    }

    public interface IAudioDesc : IDisposable
    {
        int SamplingRate { get; }

        int Channels { get; }

        string Error { get; }
    }

    public interface IAudioReader<T> : IAudioDesc
    {
    }

    public interface IAudioOut<T>
    {
    }

    public class AudioOutDummy<T> : IAudioOut<T>
    {
    }

    public static class AudioOutDelayControl
    {
        [Serializable]
        public class PlayDelayConfig
        {
        }
    }

    public interface IProcessor<T> : IDisposable
    {
        T[] Process(T[] buf);
    }

    public interface ILocalVoiceAudio
    {
        ILevelMeter LevelMeter { get; }
    }

    public class LocalVoice
    {
        internal LocalVoice()
        {
        }

        public VoiceInfo Info { get; internal set; }
    }

    public class LocalVoiceFramed<T> : LocalVoice
    {
        private readonly List<IProcessor<T>> _processors = new List<IProcessor<T>>();

        internal LocalVoiceFramed()
        {
        }

        public void AddPreProcessor(params IProcessor<T>[] processors) => _processors.InsertRange(0, processors);

        public void RemoveProcessor(IProcessor<T> processor) => _processors.Remove(processor);
    }

    public class VoiceClient
    {
        private readonly List<LocalVoice> _localVoices = new List<LocalVoice>();

        internal VoiceClient()
        {
        }

        /// <summary>
        /// Nothing in this stub adds to the list, so callers never see a voice. Photon Voice lists
        /// here each local voice created through the client.
        /// </summary>
        public IEnumerable<LocalVoice> LocalVoices => _localVoices;
    }
}

namespace Photon.Voice.AudioUtil
{
    public interface ILevelMeter
    {
    }
}
