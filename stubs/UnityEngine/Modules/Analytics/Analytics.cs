// Stands in for the Unity engine (Analytics): events are recorded in a local file, nothing is sent.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        static readonly object gate = new object();
        static string userId = "";

        public static bool deviceStatsEnabled { get; set; }

        public static AnalyticsResult SetUserId(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return AnalyticsResult.InvalidData;
            }
            Analytics.userId = userId;
            return AnalyticsResult.Ok;
        }

        /// <summary>Appends the event as one line to analytics.log under the persistent data path.</summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName))
            {
                return AnalyticsResult.InvalidData;
            }
            var fields = eventData == null ? "" : string.Join(" ", eventData.Select(p => p.Key + "=" + p.Value));
            lock (gate)
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.AppendAllText(Path.Combine(Application.persistentDataPath, "analytics.log"),
                    userId + " " + customEventName + " " + fields + "\n");
            }
            return AnalyticsResult.Ok;
        }

        /// <summary>Events are written as they come, so there is nothing left to send.</summary>
        public static AnalyticsResult FlushEvents()
        {
            return AnalyticsResult.Ok;
        }
    }
}
