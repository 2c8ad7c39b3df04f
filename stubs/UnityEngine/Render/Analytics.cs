// Stand-in for UnityEngine.Analytics (Unity's analytics service, not available here): nothing is
// sent; CustomEvent records each event in Analytics.events.
using System.Collections.Generic;

namespace UnityEngine.Analytics {
  public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

  public static class Analytics {
    public static readonly List<(string name, IDictionary<string, object> data)> events = new List<(string, IDictionary<string, object>)>();

    public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData = null) {
      events.Add((customEventName, eventData));
      return AnalyticsResult.Ok;
    }
  }
}
