// Stand-in for the SteelSeries GameSense SDK's tactile pattern types (SteelSeries SDK, not available here): the
// pattern assets' bases, the kind of pattern, and the effect entries that the pattern assets hold in arrays.
using System;
using UnityEngine;

namespace SteelSeries.GameSense {
  public enum TactilePatternType { Simple, Custom, Range }

  public abstract class AbstractTactilePattern : ScriptableObject {
    /// <summary>Which kind of effects the pattern holds.</summary>
    public abstract TactilePatternType PatternType();
  }

  /// <summary>A pattern whose effects do not refer to other patterns.</summary>
  public abstract class TactilePattern_Nonrecursive : AbstractTactilePattern { }

  /// <summary>A predefined vibration; the game only keeps these in its pattern assets.</summary>
  [Serializable]
  public class TactileEffectSimple { }

  /// <summary>A vibration of a custom length; the game only keeps these in its pattern assets.</summary>
  [Serializable]
  public class TactileEffectCustom { }

  /// <summary>A pattern played for a range of the event's value; the game only keeps these in its pattern assets.</summary>
  [Serializable]
  public class TactileEffectRange { }
}
