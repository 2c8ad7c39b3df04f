// Stand-in for UnityEngine.EventSystems.EventSystem (Unity engine, not available here): current is the earliest
// enabled EventSystem that is still enabled; it holds the selected object, sends Deselect and Select when that
// changes, and each Update runs the first active input module on its object.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
  public class EventSystem : MonoBehaviour {
    static readonly List<EventSystem> s_Systems = new List<EventSystem>();
    [NonSerialized] GameObject m_Selected;
    [NonSerialized] bool m_Selecting;

    static EventSystem() { PlayerLoop.reset += s_Systems.Clear; }

    public static EventSystem current {
      get {
        s_Systems.RemoveAll(e => e == null);
        return s_Systems.Count > 0 ? s_Systems[0] : null;
      }
    }

    public GameObject currentSelectedGameObject => m_Selected;

    public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

    public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
      if (m_Selecting) {
        Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
        return;
      }
      if (selected == m_Selected) return;
      m_Selecting = true;
      try {
        ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
        m_Selected = selected;
        ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
      } finally { m_Selecting = false; }
    }

    protected virtual void OnEnable() { if (!s_Systems.Contains(this)) s_Systems.Add(this); }

    protected virtual void OnDisable() { s_Systems.Remove(this); }

    protected virtual void Update() {
      if (current != this) return;
      foreach (BaseInputModule m in GetComponents<BaseInputModule>())
        if (m.isActiveAndEnabled && m.ShouldActivateModule()) { m.Process(); return; }
    }
  }
}
