// Stand-in for UnityEngine.Light (Unity engine, not available here): nothing is lit; it holds its
// settings.
namespace UnityEngine {
  public class Light : Behaviour {
    public float intensity { get; set; } = 1;
    public Color color { get; set; } = Color.white;
  }
}
