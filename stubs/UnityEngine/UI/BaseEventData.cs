// Stand-in for UnityEngine.EventSystems.BaseEventData and PointerEventData (Unity engine, not available here): the
// data passed with an event by the EventSystem that sent it.
namespace UnityEngine.EventSystems {
  public class BaseEventData {
    public BaseEventData(EventSystem eventSystem) { }
  }

  public class PointerEventData : BaseEventData {
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
  }
}
