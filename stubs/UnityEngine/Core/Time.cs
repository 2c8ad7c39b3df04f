// Stand-in for UnityEngine.Time (Unity engine, not available here): time advances by a fixed frame step
// (captureDeltaTime), so runs repeat exactly.
namespace UnityEngine {

  public static class Time {
    internal static float frameTime, fixedTimeNow, unscaled, realtime, scale = 1f;
    internal static bool inFixedStep;
    static float step = 1f / 60f;

    /// <summary>The frame step: each frame advances the clocks by this much real time.</summary>
    public static float captureDeltaTime { get => step; set => step = value; }

    public static float deltaTime => inFixedStep ? fixedDeltaTime : step * scale;

    public static float unscaledDeltaTime => step;

    public static float smoothDeltaTime => deltaTime;

    public static float time => inFixedStep ? fixedTimeNow : frameTime;

    public static float fixedTime => fixedTimeNow;

    public static float unscaledTime => unscaled;

    public static float realtimeSinceStartup => realtime;

    public static float timeSinceLevelLoad => frameTime - SceneManagement.SceneManager.loadTime;

    public static float timeScale { get => scale; set => scale = Mathf.Max(0f, value); }

    public static float fixedDeltaTime { get; set; } = 0.02f;

    public static float maximumDeltaTime { get; set; } = 0.3333333f;

    public static int frameCount { get; internal set; }

    internal static void Reset() {
      frameTime = fixedTimeNow = unscaled = realtime = 0f;
      scale = 1f;
      inFixedStep = false;
      frameCount = 0;
      fixedDeltaTime = 0.02f;
    }
  }
}
