// Stand-in for the namespace Boomlagoon.JSON (Boomlagoon JSON library, not available here): src imports it but uses
// none of its types, so it only has to exist.
namespace Boomlagoon.JSON {
  internal static class NamespacePlaceholder { }
}
