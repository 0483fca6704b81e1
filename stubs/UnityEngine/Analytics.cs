// Stand-in for Unity Analytics (UnityEngine.Analytics): prints each custom event with its parameters.
// Also makes the namespace UnityEngine.Networking exist (Popup imports it and calls nothing in it).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("[Analytics] " + customEventName + " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Networking
{
    // Popup's `using UnityEngine.Networking;` needs a type in the namespace; the game uses none.
    public static class NamespaceAnchor
    {
    }
}
