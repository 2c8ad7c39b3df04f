// Stand-in for UnityEngine.UI.RawImage (Unity engine, not available here): a Graphic showing a Texture.
namespace UnityEngine.UI {
  public class RawImage : MaskableGraphic {
    [SerializeField] Texture m_Texture;

    public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
  }
}
