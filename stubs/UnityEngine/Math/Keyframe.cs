// Stand-in for UnityEngine.Keyframe (Unity engine, not available here): one key of an AnimationCurve, with its
// incoming and outgoing slopes (an infinite tangent makes the segment a step).
using System;

namespace UnityEngine {
  [Serializable]
  public struct Keyframe {
    public Keyframe(float time, float value) : this(time, value, 0, 0) { }
    public Keyframe(float time, float value, float inTangent, float outTangent) {
      this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
    }

    public float time { get; set; }
    public float value { get; set; }
    public float inTangent { get; set; }
    public float outTangent { get; set; }
  }
}
