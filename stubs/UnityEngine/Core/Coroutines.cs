// Stand-in for Unity's coroutine scheduler and yield instructions (Unity engine, not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

  public class YieldInstruction { }

  public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  /// <summary>
  /// Here WaitForSecondsRealtime derives from YieldInstruction and the scheduler times it itself,
  /// while in Unity it is a CustomYieldInstruction whose keepWaiting checks the realtime clock and
  /// whose waitTime can be set.
  /// </summary>
  public class WaitForSecondsRealtime : YieldInstruction {
    internal readonly float seconds;
    public WaitForSecondsRealtime(float time) { seconds = time; }
  }

  public sealed class WaitForEndOfFrame : YieldInstruction { }

  public sealed class WaitForFixedUpdate : YieldInstruction { }

  public abstract class CustomYieldInstruction : IEnumerator {
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public void Reset() { }
  }

  public sealed class Coroutine : YieldInstruction {
    internal enum Wait { Frame, Seconds, Realtime, EndOfFrame, Fixed, Routine, Async }
    internal readonly MonoBehaviour owner;
    internal readonly IEnumerator root;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal Wait wait;
    internal int frame;
    internal float until;
    internal object waitingOn;
    internal bool done;

    internal Coroutine(MonoBehaviour owner, IEnumerator root) { this.owner = owner; this.root = root; stack.Push(root); }
  }

  internal static class Coroutines {
    static readonly List<Coroutine> running = new List<Coroutine>();

    internal static void Reset() => running.Clear();

    internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
      var co = new Coroutine(owner, routine);
      running.Add(co);
      Advance(co);
      return co;
    }

    internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match) {
      foreach (var co in running.ToArray())
        if (co.owner == (object)owner && match(co)) Finish(co);
    }

    static void Finish(Coroutine co) { co.done = true; running.Remove(co); }

    static void Advance(Coroutine co) {
      while (!co.done) {
        var top = co.stack.Peek();
        bool more;
        try { more = top.MoveNext(); } catch (Exception e) { Debug.LogException(e, co.owner); Finish(co); return; }
        if (co.done) return;
        if (!more) {
          co.stack.Pop();
          if (co.stack.Count == 0) { Finish(co); return; }
          continue;
        }
        co.frame = Time.frameCount;
        switch (top.Current) {
          case WaitForSeconds w: co.wait = Coroutine.Wait.Seconds; co.until = Time.time + w.seconds; return;
          case WaitForSecondsRealtime w: co.wait = Coroutine.Wait.Realtime; co.until = Time.realtimeSinceStartup + w.seconds; return;
          case WaitForEndOfFrame _: co.wait = Coroutine.Wait.EndOfFrame; return;
          case WaitForFixedUpdate _: co.wait = Coroutine.Wait.Fixed; return;
          case Coroutine other: if (other.done) continue; co.wait = Coroutine.Wait.Routine; co.waitingOn = other; return;
          case AsyncOperation op: co.wait = Coroutine.Wait.Async; co.waitingOn = op; return;
          case IEnumerator nested: co.stack.Push(nested); continue;
          default: co.wait = Coroutine.Wait.Frame; return;
        }
      }
    }

    /// <summary>Resumes the coroutines of one phase of the frame whose wait is over.</summary>
    internal static void Resume(params Coroutine.Wait[] phase) {
      foreach (var co in running.ToArray()) {
        if (co.done || Array.IndexOf(phase, co.wait) < 0) continue;
        if (Object.IsNull(co.owner) || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
        bool ready = co.wait switch {
          Coroutine.Wait.Frame => Time.frameCount > co.frame,
          Coroutine.Wait.Seconds => Time.frameCount > co.frame && Time.time >= co.until,
          Coroutine.Wait.Realtime => Time.frameCount > co.frame && Time.realtimeSinceStartup >= co.until,
          Coroutine.Wait.Routine => ((Coroutine)co.waitingOn).done,
          Coroutine.Wait.Async => ((AsyncOperation)co.waitingOn).isDone && Time.frameCount > co.frame,
          _ => true,
        };
        if (ready) Advance(co);
      }
    }
  }

  internal static class Invokes {
    class Entry { public MonoBehaviour target; public string method; public float due, rate; }
    static readonly List<Entry> entries = new List<Entry>();

    internal static void Reset() => entries.Clear();

    internal static void Add(MonoBehaviour target, string method, float time, float rate) =>
      entries.Add(new Entry { target = target, method = method, due = Time.time + time, rate = rate });

    internal static void Cancel(MonoBehaviour target, string method) =>
      entries.RemoveAll(e => e.target == (object)target && (method == null || e.method == method));

    internal static bool IsInvoking(MonoBehaviour target, string method) =>
      entries.Exists(e => e.target == (object)target && (method == null || e.method == method));

    internal static void Run() {
      foreach (var e in entries.ToArray()) {
        if (!entries.Contains(e) || e.due > Time.time) continue;
        if (Object.IsNull(e.target)) { entries.Remove(e); continue; }
        if (e.rate > 0f) e.due += e.rate; else entries.Remove(e);
        if (Messages.Find(e.target.GetType(), e.method) == null)
          Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
        else Messages.Send(e.target, e.method, null);
      }
    }
  }
}
