// Stands in for Unity Analytics (UnityEngine.Analytics: Analytics, AnalyticsResult): records the custom events, no network.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    /// <summary>Keeps the custom events until Simulation.Reset.</summary>
    public static class Analytics
    {
        public static readonly List<(string Name, IDictionary<string, object> Data)> CustomEvents = new List<(string Name, IDictionary<string, object> Data)>();

        static Analytics()
        {
            enabled = true;
            Simulation.WasReset += () => CustomEvents.Clear();
        }

        public static bool enabled { get; set; }

        /// <summary>
        /// Events are kept and Ok is returned even while enabled is false; Unity returns
        /// AnalyticsDisabled then.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            CustomEvents.Add((customEventName, new Dictionary<string, object>()));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            CustomEvents.Add((customEventName, eventData));
            return AnalyticsResult.Ok;
        }
    }
}
