// Stand-in for UnityEngine.UI.Text (Unity engine, not available here): a Graphic holding a string (never null).
namespace UnityEngine.UI {
  public class Text : MaskableGraphic {
    [SerializeField] protected string m_Text = string.Empty;

    public virtual string text { get => m_Text; set { value ??= string.Empty; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); } }
  }
}
