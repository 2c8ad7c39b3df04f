// The scene builders: Unity would load each scene from its file; the host builds it in code instead.
// Register() registers a builder for every scene built so far (none until the game compiles).
static class Scenes {
  public static void Register() {
  }
}
