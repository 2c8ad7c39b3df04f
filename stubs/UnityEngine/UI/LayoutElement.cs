// Stand-in for UnityEngine.UI.LayoutElement (Unity engine, not available here): the sizes a layout should give its
// object (-1 for unset). No layout group is stood in, so they are only held.
namespace UnityEngine.UI {
  public class LayoutElement : MonoBehaviour {
    [field: SerializeField] public float minWidth { get; set; } = -1;
    [field: SerializeField] public float minHeight { get; set; } = -1;
    [field: SerializeField] public float preferredWidth { get; set; } = -1;
    [field: SerializeField] public float preferredHeight { get; set; } = -1;
  }
}
