// Stand-in for UnityEngine.Canvas (Unity engine, not available here): the root of a UI, with the camera it is drawn
// for. Nothing is drawn; the Graphics dirtied during a frame are rebuilt at the start of the next frame (Unity does
// it at the end of the frame, before rendering), or at once by ForceUpdateCanvases.
namespace UnityEngine {
  public sealed class Canvas : Behaviour {
    [field: SerializeField] public Camera worldCamera { get; set; }

    public static void ForceUpdateCanvases() { UI.Graphic.RebuildDirty(); }
  }
}
