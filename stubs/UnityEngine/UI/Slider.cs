// Stand-in for UnityEngine.UI.Slider (Unity engine, not available here): a value kept within [minValue, maxValue]
// (rounded when wholeNumbers); a change of it, also from changing those limits, invokes onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI {
  public class Slider : Selectable {
    [Serializable]
    public class SliderEvent : UnityEvent<float> { }

    [SerializeField] float m_MinValue;
    [SerializeField] float m_MaxValue = 1f;
    [SerializeField] bool m_WholeNumbers;
    [SerializeField] float m_Value;
    [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

    public SliderEvent onValueChanged => m_OnValueChanged;

    public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); } }
    public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
    public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value); } }

    public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }

    void Set(float input) {
      float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
      if (m_WholeNumbers) v = Mathf.Round(v);
      if (m_Value == v) return;
      m_Value = v;
      m_OnValueChanged.Invoke(v);
    }
  }
}
