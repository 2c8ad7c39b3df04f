// Stand-in for UnityEngine.UI.Selectable (Unity engine, not available here): a UI element that can be selected and
// pressed while interactable (its own flag and every enabled CanvasGroup above it). Pressing it selects it;
// turning interactable off while it is selected clears the selection. Its selected look is not stood in.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
  public class Selectable : MonoBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler {
    [SerializeField] bool m_Interactable = true;

    public bool interactable {
      get => m_Interactable;
      set {
        if (m_Interactable == value) return;
        m_Interactable = value;
        EventSystem es = EventSystem.current;
        if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
      }
    }

    public virtual bool IsInteractable() => m_Interactable && CanvasGroup.Allows(transform, g => g.interactable);

    public virtual void OnPointerDown(PointerEventData eventData) {
      if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
    }

    public virtual void OnSelect(BaseEventData eventData) { }

    public virtual void OnDeselect(BaseEventData eventData) { }
  }
}
