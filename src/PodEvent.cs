using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

/// <summary>
/// A pod that crashed in an earlier run: where it lies and in which session it came down.
/// </summary>
public class PodEvent : EventLog.LogObject {

  public static readonly string EventTypeId = typeof(PodEvent).ToString();

  public Vector3 position;

  public Quaternion rotation;

  public int sessionIndex;

  /// <summary>
  /// Restores an event from parsed JSON; numbers may come back as long or double, so Convert reads
  /// the floats.
  /// </summary>
  public PodEvent(Dictionary<string, object> json) {
    eventId = (int)(long)json["EventId"];
    sessionIndex = (int)(long)json["SessionIndex"];
    position = new Vector3(ReadFloat(json, "PositionX"), ReadFloat(json, "PositionY"), ReadFloat(json, "PositionZ"));
    rotation = new Quaternion(ReadFloat(json, "RotationX"), ReadFloat(json, "RotationY"), ReadFloat(json, "RotationZ"), ReadFloat(json, "RotationW"));
  }

  public PodEvent(int eventId, CrashPod pod) {
    this.eventId = eventId;
    sessionIndex = PlaySession.current.GetSessionIndex();
    position = pod.transform.position;
    rotation = pod.transform.rotation;
  }

  private static float ReadFloat(Dictionary<string, object> json, string key) {
    return Convert.ToSingle(json[key]);
  }

  /// <summary>
  /// Serializes to the same keys the JSON constructor reads.
  /// </summary>
  public override string ToString() {
    var json = new Dictionary<string, object>() {
      { "TypeId", EventTypeId },
      { "EventId", eventId },
      { "SessionIndex", sessionIndex },
      { "PositionX", position.x },
      { "PositionY", position.y },
      { "PositionZ", position.z },
      { "RotationX", rotation.x },
      { "RotationY", rotation.y },
      { "RotationZ", rotation.z },
      { "RotationW", rotation.w },
    };
    return Json.Serialize(json);
  }
}
