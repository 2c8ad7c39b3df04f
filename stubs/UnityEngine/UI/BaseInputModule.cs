// Stand-in for UnityEngine.EventSystems.BaseInputModule (Unity engine, not available here): the base of an input
// module; the EventSystem on the same object calls Process on the first active module each frame.
namespace UnityEngine.EventSystems {
  public abstract class BaseInputModule : MonoBehaviour {
    protected EventSystem eventSystem => GetComponent<EventSystem>();

    public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;

    public abstract void Process();
  }
}
