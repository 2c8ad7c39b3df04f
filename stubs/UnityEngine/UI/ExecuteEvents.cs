// Stand-in for UnityEngine.EventSystems.ExecuteEvents (Unity engine, not available here): sends an event to the
// active and enabled components of a GameObject that implement its handler interface, or to the first such object
// up the hierarchy.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
  public static class ExecuteEvents {
    public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

    public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
    public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);
    public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
    public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
    public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
    public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
    public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

    static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler {
      var list = new List<T>();
      if (go == null || !go.activeInHierarchy) return list;
      foreach (Component c in go.GetComponents<Component>())
        if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
      return list;
    }

    public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
      List<T> handlers = Handlers<T>(target);
      // A handler that throws ends the loop and reaches the caller, while Unity logs each
      // exception and goes on to the next handler.
      foreach (T h in handlers) functor(h, eventData);
      return handlers.Count > 0;
    }

    public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler {
      GameObject target = GetEventHandler<T>(root);
      Execute(target, eventData, callbackFunction);
      return target;
    }

    public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler {
      for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
        if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
      return null;
    }
  }
}
