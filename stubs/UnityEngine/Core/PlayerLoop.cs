// Stand-in for Unity's player loop (Unity engine, not available here): the host and the tests drive it a
// frame at a time. Order per frame: scene loads, Start, FixedUpdate and the physics step (as often as the
// fixed step fits), Update, coroutines, Invoke, animation, LateUpdate, end-of-frame coroutines, destroys.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {

  public static class PlayerLoop {
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    static readonly List<(Object obj, float due)> destroys = new List<(Object, float)>();

    internal static event Action frameStarted;
    internal static event Action fixedStepped;
    internal static event Action updated;
    internal static event Action reset;

    /// <summary>Runs one frame.</summary>
    public static void RunFrame() {
      Time.frameCount++;
      Time.frameTime += Time.captureDeltaTime * Time.timeScale;
      Time.unscaled += Time.captureDeltaTime;
      Time.realtime += Time.captureDeltaTime;
      frameStarted?.Invoke();
      SceneManager.ProcessLoads();
      CallStarts();
      while (Time.timeScale > 0f && Time.fixedTimeNow + Time.fixedDeltaTime <= Time.frameTime + 1e-5f) {
        Time.fixedTimeNow += Time.fixedDeltaTime;
        Time.inFixedStep = true;
        try {
          Call("FixedUpdate");
          fixedStepped?.Invoke();
          Coroutines.Resume(Coroutine.Wait.Fixed);
        } finally { Time.inFixedStep = false; }
      }
      CallStarts();
      Call("Update");
      Coroutines.Resume(Coroutine.Wait.Frame, Coroutine.Wait.Seconds, Coroutine.Wait.Realtime, Coroutine.Wait.Routine, Coroutine.Wait.Async);
      Invokes.Run();
      updated?.Invoke();
      Call("LateUpdate");
      Coroutines.Resume(Coroutine.Wait.EndOfFrame);
      RunDestroys();
    }

    /// <summary>Runs the given number of frames, stopping early when the game asks to quit.</summary>
    public static void RunFrames(int count) {
      for (int i = 0; i < count && !Application.quitRequested; i++) RunFrame();
    }

    /// <summary>Destroys every object and clears the engine's state, as a fresh start of the program.</summary>
    public static void Reset() {
      foreach (var go in GameObject.sceneObjects.ToArray()) go.DestroyNow();
      GameObject.sceneObjects.Clear();
      behaviours.Clear();
      destroys.Clear();
      ScriptableObject.live.Clear();
      Lifecycle.Reset();
      Coroutines.Reset();
      Invokes.Reset();
      Time.Reset();
      SceneManager.Reset();
      PlayerPrefs.Reset();
      Application.Reset();
      reset?.Invoke();
    }

    // By index, so that a behaviour created during another's Start gets its own Start in the same pass.
    static void CallStarts() {
      for (int i = 0; i < behaviours.Count; i++) {
        var mb = behaviours[i];
        if (mb.started || !mb.isActiveAndEnabled) continue;
        mb.started = true;
        Messages.Send(mb, "Start", null);
      }
    }

    static void Call(string message) {
      behaviours.RemoveAll(mb => mb.destroyed);
      foreach (var mb in behaviours.ToArray()) {
        if (!mb.started || !mb.isActiveAndEnabled) continue;
        Messages.Send(mb, message, null);
      }
    }

    internal static void ScheduleDestroy(Object obj, float delay) {
      if (delay <= 0f && obj.destroyPending) return;
      obj.destroyPending = true;
      destroys.Add((obj, Time.time + delay));
    }

    static void RunDestroys() {
      var due = destroys.Where(d => d.due <= Time.time + 1e-5f).ToList();
      destroys.RemoveAll(d => d.due <= Time.time + 1e-5f);
      foreach (var d in due) if (!Object.IsNull(d.obj)) d.obj.DestroyNow();
    }
  }
}
