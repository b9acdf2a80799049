// Stand-in for Microsoft.AppCenter.Analytics: events are recorded, raised and logged.
using System;
using System.Collections.Generic;
using NLog;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();

        // Every event name tracked so far.
        public static List<string> Events { get; } = new List<string>();

        // Hook: raised with each event name.
        public static event Action<string> Tracked;

        public static void TrackEvent(string name)
        {
            lock (Events)
            {
                Events.Add(name);
            }
            Log.Info("Analytics event: {0}", name);
            Tracked?.Invoke(name);
        }
    }
}
