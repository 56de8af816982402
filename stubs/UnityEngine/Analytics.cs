// Stand-in for the Unity engine: Unity Analytics, which here only logs the events it is given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics;

public enum AnalyticsResult { Ok, NotInitialized, InvalidData }

public static class Analytics
{
    public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
    {
        var pairs = eventData == null ? "" : string.Join(", ", eventData.Select(p => FormattableString.Invariant($"{p.Key}={p.Value}")));
        Debug.Log($"[Analytics] {customEventName} {{{pairs}}}");
        return AnalyticsResult.Ok;
    }
}
