// Stand-in for the namespace UnityEngine.UI.Extensions (Unity UI Extensions, not available here): src imports it
// but uses none of its types, so it only has to exist.
namespace UnityEngine.UI.Extensions {
  internal static class NamespacePlaceholder { }
}
