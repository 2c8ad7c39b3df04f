// Stand-in for UnityEngine.Joint (Unity engine, not available here): a component that links bodies; with no solver it
// holds nothing the game reads and only exists to be listed and destroyed.
namespace UnityEngine {
    public class Joint : Component { }
}
