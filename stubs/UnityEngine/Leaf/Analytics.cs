// Stand-in for Unity Analytics (UnityEngine.Analytics): custom events are recorded and printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, InvalidData }

    public static class Analytics
    {
        /// <summary>Every event sent since boot, in order.</summary>
        public static readonly List<(string Name, IDictionary<string, object> Data)> Events = new List<(string, IDictionary<string, object>)>();

        static Analytics() { Engine.Booting += Events.Clear; }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData = null)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            // Events are kept in this list and printed, not sent to the Unity Analytics service.
            Events.Add((customEventName, eventData));
            var data = eventData == null ? "" : string.Join(",", eventData.Select(kv => kv.Key + "=" + kv.Value));
            Console.WriteLine("Analytics " + customEventName + " {" + data + "}");
            return AnalyticsResult.Ok;
        }
    }
}
