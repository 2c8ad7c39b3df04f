// Stand-in for UnityEngine.UI.Toggle (Unity engine, not available here): an on/off value; setting isOn to a new
// value invokes onValueChanged, and a click on it, while it is active and interactable, flips it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
  public class Toggle : Selectable, IPointerClickHandler {
    [Serializable]
    public class ToggleEvent : UnityEvent<bool> { }

    public ToggleEvent onValueChanged = new ToggleEvent();

    [SerializeField] bool m_IsOn;

    public bool isOn {
      get => m_IsOn;
      set {
        if (m_IsOn == value) return;
        m_IsOn = value;
        onValueChanged.Invoke(value);
      }
    }

    public virtual void OnPointerClick(PointerEventData eventData) {
      if (isActiveAndEnabled && IsInteractable()) isOn = !isOn;
    }
  }
}
