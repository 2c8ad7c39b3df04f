// Stand-in for UnityEngine.UI.Image (Unity engine, not available here): a Graphic showing a Sprite, with a fill
// amount clamped to [0, 1].
namespace UnityEngine.UI {
  public class Image : MaskableGraphic {
    [SerializeField] Sprite m_Sprite;
    [SerializeField] float m_FillAmount = 1f;

    public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetVerticesDirty(); SetMaterialDirty(); } }

    public float fillAmount { get => m_FillAmount; set { value = Mathf.Clamp01(value); if (m_FillAmount == value) return; m_FillAmount = value; SetVerticesDirty(); } }
  }
}
