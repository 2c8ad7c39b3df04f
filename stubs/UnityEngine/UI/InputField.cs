// Stand-in for UnityEngine.UI.InputField (Unity engine, not available here): a selectable holding the text typed
// into it (never null).
namespace UnityEngine.UI {
  public class InputField : Selectable {
    [SerializeField] protected string m_Text = string.Empty;

    public string text { get => m_Text; set => m_Text = value ?? string.Empty; }
  }
}
