// Stand-in for UnityEngine.EventSystems.EventTrigger and EventTriggerType (Unity engine, not available here): a
// component that receives the events sent to its object and invokes the callback of each entry with that eventID.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems {
  /// <summary>
  /// Entries whose eventID matches an incoming event have their callbacks invoked; this stub keeps
  /// seven event types, unlike Unity, which also has Drag, Drop, Scroll, UpdateSelected, Move,
  /// Submit, Cancel and the drag-phase events.
  /// </summary>
  public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Select = 9, Deselect = 10 }

  public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler {
    [Serializable]
    public class TriggerEvent : UnityEvent<BaseEventData> { }

    [Serializable]
    public class Entry {
      public EventTriggerType eventID = EventTriggerType.PointerClick;
      public TriggerEvent callback = new TriggerEvent();
    }

    [SerializeField]
    List<Entry> m_Delegates = new List<Entry>();

    public List<Entry> triggers => m_Delegates;

    void Execute(EventTriggerType id, BaseEventData eventData) {
      for (int i = 0, n = triggers.Count; i < n; i++)
        if (triggers[i].eventID == id && triggers[i].callback != null) triggers[i].callback.Invoke(eventData);
    }

    public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
    public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
    public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
    public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
    public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
    public virtual void OnSelect(BaseEventData eventData) { Execute(EventTriggerType.Select, eventData); }
    public virtual void OnDeselect(BaseEventData eventData) { Execute(EventTriggerType.Deselect, eventData); }
  }
}
