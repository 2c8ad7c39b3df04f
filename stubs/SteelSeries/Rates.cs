// Stand-in for the SteelSeries GameSense SDK's tactile rate types (SteelSeries SDK, not available here): how often
// a vibration repeats, either fixed or per range of the event's value.
using System;
using UnityEngine;

namespace SteelSeries.GameSense {
  public abstract class AbstractRate : ScriptableObject { }

  /// <summary>Repeats per second while the event value is within low..high.</summary>
  [Serializable]
  public struct Frequency {
    public uint low;
    public uint high;
    public uint frequency;
  }

  /// <summary>How many times the pattern repeats while the event value is within low..high.</summary>
  [Serializable]
  public struct RepeatLimit {
    public uint low;
    public uint high;
    public uint repeatLimit;
  }

  /// <summary>One value range with both its frequency and its repeat limit.</summary>
  [Serializable]
  public struct FreqRepeatLimitPair {
    public uint low;
    public uint high;
    public uint frequency;
    public uint repeatLimit;
  }
}
