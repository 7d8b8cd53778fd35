// Stand-in for Unity Services Analytics' custom event (plain: it keeps its name and its parameters in the order
// they were added). The game sends its events through GodspearP.UAnalytics, which records them.
using System.Collections.Generic;

namespace Unity.Services.Analytics
{
    public class CustomEvent
    {
        // A key added twice is kept twice.
        private readonly List<KeyValuePair<string, object>> _parameters = new List<KeyValuePair<string, object>>();

        public CustomEvent(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal IReadOnlyList<KeyValuePair<string, object>> Parameters => _parameters;

        public void Add(string key, object value) => _parameters.Add(new KeyValuePair<string, object>(key, value));
    }
}
