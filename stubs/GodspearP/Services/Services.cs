// Stand-in for GodspearP.UServices and GodspearP.UAnalytics (plain: Setup only marks the services as set up;
// SendEvent records the events it is sent, in order, for the tests to read).
using System.Collections.Generic;
using Unity.Services.Analytics;

namespace GodspearP.UServices
{
    public static class UServicesManager
    {
        internal static bool IsSetUp { get; private set; }

        public static void Setup() => IsSetUp = true;
    }
}

namespace GodspearP.UAnalytics
{
    public static class UAnalytics
    {
        internal static readonly List<CustomEvent> SentEvents = new List<CustomEvent>();

        public static void SendEvent(CustomEvent customEvent) => SentEvents.Add(customEvent);
    }
}
