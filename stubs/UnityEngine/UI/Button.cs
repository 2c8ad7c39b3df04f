// Stand-in for UnityEngine.UI.Button (Unity engine, not available here): a click on it, while it is active and
// interactable, invokes onClick.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
  public class Button : Selectable, IPointerClickHandler {
    [Serializable]
    public class ButtonClickedEvent : UnityEvent { }

    [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

    public ButtonClickedEvent onClick => m_OnClick;

    public virtual void OnPointerClick(PointerEventData eventData) {
      if (isActiveAndEnabled && IsInteractable()) m_OnClick.Invoke();
    }
  }
}
