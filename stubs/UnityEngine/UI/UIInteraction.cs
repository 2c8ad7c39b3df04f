// Host-facing part of the EventSystems stand-in (Unity engine, not available here): what Unity's input module does
// when the pointer clicks an object, moves onto one or drags a slider, and selecting an object, for the host's click,
// point, slide and select commands. Nothing happens without an enabled EventSystem, on an inactive object, or (for
// clicks and drags) under a CanvasGroup that does not block raycasts.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems {
  public static class UIInteraction {
    // Press: the selection moves to the pressed Selectable (or is cleared), PointerDown goes to the first
    // handler up the hierarchy; release: PointerUp to it, and PointerClick when it is also the click handler
    // (Button.onClick, Toggle flip, EventTrigger PointerClick). Returns whether a click was delivered.
    public static bool Click(GameObject go) {
      EventSystem es = EventSystem.current;
      if (es == null || go == null || !go.activeInHierarchy || !CanvasGroup.Allows(go.transform, g => g.blocksRaycasts)) return false;
      var data = new PointerEventData(es);
      if (ExecuteEvents.GetEventHandler<ISelectHandler>(go) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
      GameObject press = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
      GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
      if (press == null) press = click;
      ExecuteEvents.Execute(press, data, ExecuteEvents.pointerUpHandler);
      return press != null && press == click && ExecuteEvents.Execute(click, data, ExecuteEvents.pointerClickHandler);
    }

    static GameObject pointed;

    // The pointer moves onto go: PointerExit to the objects it leaves, then PointerEnter to those it enters, each of
    // them up the hierarchies to the first object the two share.
    public static bool Point(GameObject go) {
      EventSystem es = EventSystem.current;
      if (es == null || go == null || !go.activeInHierarchy) return false;
      var data = new PointerEventData(es);
      List<GameObject> left = Chain(pointed), entered = Chain(go);
      foreach (GameObject g in left) if (!entered.Contains(g)) ExecuteEvents.Execute(g, data, ExecuteEvents.pointerExitHandler);
      foreach (GameObject g in entered) if (!left.Contains(g)) ExecuteEvents.Execute(g, data, ExecuteEvents.pointerEnterHandler);
      pointed = go;
      return true;
    }

    static List<GameObject> Chain(GameObject go) {
      var chain = new List<GameObject>();
      for (Transform t = go == null ? null : go.transform; t != null; t = t.parent) chain.Add(t.gameObject);
      return chain;
    }

    // The pointer drags go's slider to value: the press selects the slider, the drag sets its value (clamped and rounded
    // as the slider keeps it), which invokes onValueChanged when it changes. Returns whether it was dragged.
    public static bool Drag(GameObject go, float value) {
      EventSystem es = EventSystem.current;
      Slider slider = go == null ? null : go.GetComponent<Slider>();
      if (es == null || slider == null || !slider.isActiveAndEnabled || !slider.IsInteractable() || !CanvasGroup.Allows(go.transform, g => g.blocksRaycasts)) return false;
      ExecuteEvents.Execute(go, new PointerEventData(es), ExecuteEvents.pointerDownHandler);
      slider.value = value;
      return true;
    }

    // Makes go the EventSystem's selected object, which sends Deselect to the old one and Select to go.
    public static bool Select(GameObject go) {
      EventSystem es = EventSystem.current;
      if (es == null || go == null || !go.activeInHierarchy) return false;
      es.SetSelectedGameObject(go);
      return true;
    }
  }
}
