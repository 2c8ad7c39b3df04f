// Stand-in for the Unity engine's script attributes (Unity engine, not available here): editor hints that
// change nothing at run time, and SerializeField, which the stand-in's serialization honours.
using System;

namespace UnityEngine {

  [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
  public abstract class PropertyAttribute : Attribute {
    public int order { get; set; }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class SerializeField : Attribute { }

  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public class HeaderAttribute : PropertyAttribute {
    public readonly string header;
    public HeaderAttribute(string header) { this.header = header; }
  }

  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public class TooltipAttribute : PropertyAttribute {
    public readonly string tooltip;
    public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class RangeAttribute : PropertyAttribute {
    public readonly float min, max;
    public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class MultilineAttribute : PropertyAttribute {
    public readonly int lines;
    public MultilineAttribute() : this(3) { }
    public MultilineAttribute(int lines) { this.lines = lines; }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class TextAreaAttribute : PropertyAttribute {
    public readonly int minLines, maxLines;
    public TextAreaAttribute() : this(3, 3) { }
    public TextAreaAttribute(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CreateAssetMenuAttribute : Attribute {
    public string menuName { get; set; }
    public string fileName { get; set; }
    public int order { get; set; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.Serialization {

  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public class FormerlySerializedAsAttribute : Attribute {
    public string oldName { get; }
    public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
  }
}

namespace UnityEngine.Scripting {

  [AttributeUsage(AttributeTargets.All, Inherited = false)]
  public class PreserveAttribute : Attribute { }
}
