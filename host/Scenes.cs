// The scene builders: Unity would load each scene from its file; the host builds it in code instead.
// Register() registers a builder for every scene built so far; the tests register them the same way.
using UnityEngine.SceneManagement;

public static class Scenes {
  public static void Register() {
    Content.Reset();
    SceneManager.RegisterScene("Demo", DemoScene.Build);
    SceneManager.RegisterScene("Menu", MenuScene.Build);
    AreaScenes.Register();
    SceneManager.RegisterScene("IngameUI", IngameUIScene.Build);
  }
}
