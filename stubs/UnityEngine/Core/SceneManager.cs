// Stand-in for UnityEngine.SceneManagement (Unity engine, not available here): a scene is built by the
// builder that the host registered for its name; Single loads first destroy the objects of the other
// scenes but the DontDestroyOnLoad ones.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement {

  public enum LoadSceneMode { Single = 0, Additive = 1 }

  public struct Scene {
    internal readonly int handle;
    internal Scene(int handle) { this.handle = handle; }
    public string name => SceneManager.NameOf(handle);
    public bool IsValid() => handle != 0;
    public bool isLoaded => SceneManager.loaded.Contains(handle);
    public int buildIndex => SceneManager.order.IndexOf(name);
    public int handleValue => handle;
    public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
    public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    public override bool Equals(object o) => o is Scene s && s.handle == handle;
    public override int GetHashCode() => handle;
  }

  public static class SceneManager {
    static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
    internal static readonly List<string> order = new List<string>();
    internal static readonly List<int> loaded = new List<int>();
    static readonly Dictionary<int, string> names = new Dictionary<int, string>();
    static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> queue = new List<(string, LoadSceneMode, AsyncOperation)>();
    static int nextHandle = 1, activeHandle, buildingHandle;
    internal static float loadTime;

    public static event Action<Scene, LoadSceneMode> sceneLoaded;

    /// <summary>Not a Unity call: the host registers how each scene of the game is built.</summary>
    public static void RegisterScene(string name, Action build) {
      builders[name] = build;
      if (!order.Contains(name)) order.Add(name);
    }

    public static bool IsRegistered(string name) => builders.ContainsKey(name);

    internal static int CurrentHandle => buildingHandle != 0 ? buildingHandle : activeHandle;

    internal static string NameOf(int handle) => names.TryGetValue(handle, out var n) ? n : "";

    public static int sceneCount => loaded.Count;

    public static Scene GetActiveScene() => new Scene(activeHandle);

    public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

    public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, null);

    public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
      var op = new AsyncOperation();
      Queue(sceneName, mode, op);
      return op;
    }

    static void Queue(string sceneName, LoadSceneMode mode, AsyncOperation op) {
      if (!builders.ContainsKey(sceneName)) {
        Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
        return;
      }
      queue.Add((sceneName, mode, op));
    }

    /// <summary>Loads the queued scenes; the player loop calls this at the start of a frame.</summary>
    internal static void ProcessLoads() {
      while (queue.Count > 0) {
        var (sceneName, mode, op) = queue[0];
        queue.RemoveAt(0);
        // While activation is held back, progress here stays at 0 until the load runs, whereas
        // Unity reports 0.9 while it waits for activation.
        if (op != null && !op.allowSceneActivation) { queue.Insert(0, (sceneName, mode, op)); return; }
        Load(sceneName, mode);
        if (op != null) { op.progress = 1f; op.isDone = true; op.Complete(); }
      }
    }

    static void Load(string sceneName, LoadSceneMode mode) {
      if (mode == LoadSceneMode.Single) {
        foreach (var go in GameObject.sceneObjects.ToArray())
          if (!Object.IsNull(go) && go.transform.parent == null && !go.dontDestroyOnLoad) go.DestroyNow();
        loaded.Clear();
      }
      int handle = nextHandle++;
      names[handle] = sceneName;
      loaded.Add(handle);
      if (mode == LoadSceneMode.Single) { activeHandle = handle; loadTime = Time.time; }
      int was = buildingHandle;
      buildingHandle = handle;
      Lifecycle.BeginDefer();
      try { builders[sceneName](); }
      catch (Exception e) { Debug.LogException(e); }
      finally { buildingHandle = was; Lifecycle.EndDefer(); }
      sceneLoaded?.Invoke(new Scene(handle), mode);
    }

    internal static void Reset() {
      queue.Clear(); loaded.Clear(); names.Clear();
      activeHandle = buildingHandle = 0; loadTime = 0f;
      sceneLoaded = null;
    }
  }
}

namespace UnityEngine {

  public class AsyncOperation : YieldInstruction {
    public bool isDone { get; internal set; }
    public float progress { get; internal set; }
    public bool allowSceneActivation { get; set; } = true;
    public int priority { get; set; }
    public event Action<AsyncOperation> completed;
    internal void Complete() => completed?.Invoke(this);
  }
}
