// Stand-in for Unity Services Analytics and Core (plain: InitializeAsync completes at once; the analytics
// service records the events it is sent, in order, and sends nothing).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Analytics
{
    public abstract class Event
    {
        // Parameters in the order they were added; a key added twice is kept twice.
        private readonly List<KeyValuePair<string, object>> _parameters = new List<KeyValuePair<string, object>>();

        protected Event(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal IReadOnlyList<KeyValuePair<string, object>> Parameters => _parameters;

        internal void AddParameter(string name, object value) => _parameters.Add(new KeyValuePair<string, object>(name, value));
    }

    public class CustomEvent : Event
    {
        public CustomEvent(string name) : base(name)
        {
        }

        public void Add(string key, object value) => AddParameter(key, value);
    }

    public interface IAnalyticsService
    {
        void RecordEvent(Event e);
    }

    public static class AnalyticsService
    {
        private static readonly Recorder s_recorder = new Recorder();

        public static IAnalyticsService Instance => s_recorder;

        internal static IReadOnlyList<Event> RecordedEvents => s_recorder.Events;

        internal static void ClearRecordedEvents() => s_recorder.Events.Clear();

        private sealed class Recorder : IAnalyticsService
        {
            public readonly List<Event> Events = new List<Event>();

            public void RecordEvent(Event e) => Events.Add(e);
        }
    }
}
