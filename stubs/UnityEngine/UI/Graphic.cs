// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (Unity engine, not available here): a UI element with a
// color. Enabling it or changing what it shows dirties its vertices; a dirty Graphic that is still active and
// enabled is rebuilt when the canvases update (Canvas.ForceUpdateCanvases, called at the start of each frame):
// with useLegacyMeshGeneration on, OnPopulateMesh(Mesh) fills a new Mesh that goes to its CanvasRenderer. Nothing
// is drawn, so the VertexHelper path and materials are not stood in.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI {
  public abstract class Graphic : MonoBehaviour {
    static readonly List<Graphic> s_Dirty = new List<Graphic>();

    static Graphic() {
      PlayerLoop.frameStarted += RebuildDirty;
      PlayerLoop.reset += s_Dirty.Clear;
    }

    [SerializeField] Color m_Color = Color.white;

    public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }

    public RectTransform rectTransform => transform as RectTransform;

    // The nearest Canvas on this object or above it.
    public Canvas canvas {
      get {
        for (Transform t = transform; t != null; t = t.parent) {
          Canvas c = t.GetComponent<Canvas>();
          if (c != null) return c;
        }
        return null;
      }
    }

    public CanvasRenderer canvasRenderer {
      get {
        CanvasRenderer r = GetComponent<CanvasRenderer>();
        return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
      }
    }

    protected static Texture2D s_WhiteTexture => Texture2D.whiteTexture;

    public virtual Texture mainTexture => s_WhiteTexture;

    protected bool useLegacyMeshGeneration { get; set; }

    public virtual void SetVerticesDirty() {
      if (isActiveAndEnabled && !s_Dirty.Contains(this)) s_Dirty.Add(this);
    }

    // Nothing is drawn, so there is no material to update.
    public virtual void SetMaterialDirty() { }

    protected virtual void OnEnable() { SetVerticesDirty(); SetMaterialDirty(); }

    internal static void RebuildDirty() {
      Graphic[] dirty = s_Dirty.ToArray();
      s_Dirty.Clear();
      foreach (Graphic g in dirty)
        if (g != null && g.isActiveAndEnabled) g.UpdateGeometry();
    }

    protected virtual void UpdateGeometry() {
      if (!useLegacyMeshGeneration) return;
      var mesh = new Mesh();
#pragma warning disable 618
      OnPopulateMesh(mesh);
#pragma warning restore 618
      canvasRenderer.SetMesh(mesh);
    }

    [Obsolete("Use OnPopulateMesh(VertexHelper vh) instead.")]
    protected virtual void OnPopulateMesh(Mesh m) { m.Clear(); }
  }

  public abstract class MaskableGraphic : Graphic { }
}
