// Stand-in for the Unity engine's script lifecycle (not available here): Awake, OnEnable, OnDisable,
// OnDestroy as Unity sends them, and the messages found by name on each script.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

  internal static class Lifecycle {
    static int deferDepth;
    static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();

    /// <summary>Holds back Awake/OnEnable while a scene or a clone is being put together.</summary>
    internal static void BeginDefer() => deferDepth++;

    internal static void EndDefer() {
      if (--deferDepth > 0) return;
      var list = pending.ToArray();
      pending.Clear();
      foreach (var mb in list) Activate(mb);
    }

    internal static void Reset() { deferDepth = 0; pending.Clear(); }

    internal static void Added(Component c) {
      if (!(c is MonoBehaviour mb) || c.gameObject.isAsset) return;
      if (deferDepth > 0) pending.Add(mb); else Activate(mb);
    }

    static void Activate(MonoBehaviour mb) {
      if (Object.IsNull(mb) || !mb.gameObject.activeInHierarchy) return;
      if (!mb.awoken) {
        mb.awoken = true;
        PlayerLoop.behaviours.Add(mb);
        Messages.Send(mb, "Awake", null);
      }
      if (mb.enabled && !mb.enableCalled && !Object.IsNull(mb) && mb.gameObject.activeInHierarchy) {
        mb.enableCalled = true;
        Messages.Send(mb, "OnEnable", null);
      }
    }

    static void Deactivate(MonoBehaviour mb) {
      if (mb.enableCalled) {
        mb.enableCalled = false;
        Messages.Send(mb, "OnDisable", null);
      }
    }

    internal static void HierarchyActiveChanged(GameObject go, bool active) {
      if (go.isAsset) return;
      foreach (var c in go.components.ToArray()) {
        if (!(c is MonoBehaviour mb) || Object.IsNull(mb)) continue;
        if (active) {
          if (deferDepth > 0) pending.Add(mb); else Activate(mb);
        } else {
          Deactivate(mb);
          Coroutines.Stop(mb, co => true);
        }
      }
      foreach (Transform child in go.transform.Children().ToArray())
        if (child.gameObject.activeSelf) HierarchyActiveChanged(child.gameObject, active);
    }

    internal static void EnabledChanged(Behaviour b) {
      if (!(b is MonoBehaviour mb) || !mb.awoken || Object.IsNull(mb) || !mb.gameObject.activeInHierarchy) return;
      if (mb.enabled) Activate(mb); else Deactivate(mb);
    }

    internal static void Destroyed(Component c) {
      if (!(c is MonoBehaviour mb) || mb.destroyed) return;
      Coroutines.Stop(mb, co => true);
      Invokes.Cancel(mb, null);
      if (!mb.awoken) return;
      Deactivate(mb);
      Messages.Send(mb, "OnDestroy", null);
    }
  }

  /// <summary>Finds and calls a script's message methods by name (public or not, in base classes too).</summary>
  internal static class Messages {
    static readonly Dictionary<(Type, string), (MethodInfo method, Type arg)> cache = new Dictionary<(Type, string), (MethodInfo, Type)>();

    internal static MethodInfo Find(Type type, string name) => Lookup(type, name).method;

    // The method and the type of its one parameter (null when it has none), looked up once per type and name.
    static (MethodInfo method, Type arg) Lookup(Type type, string name) {
      if (cache.TryGetValue((type, name), out var entry)) return entry;
      MethodInfo found = null;
      for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
        foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) { found = m; break; }
        if (found != null) break;
      }
      var ps = found?.GetParameters();
      return cache[(type, name)] = (found, ps == null || ps.Length == 0 ? null : ps[0].ParameterType);
    }

    internal static bool Send(MonoBehaviour mb, string name, object arg) {
      var (m, argType) = Lookup(mb.GetType(), name);
      if (m == null) return false;
      try {
        object result = m.Invoke(mb, argType == null ? null : new[] { arg ?? (argType.IsValueType ? Activator.CreateInstance(argType) : null) });
        // Here any message that returns an IEnumerator is started as a coroutine, while Unity does
        // this only for messages that may be coroutines, such as Start, and reports an error for
        // others, such as Update or Awake.
        if (result is System.Collections.IEnumerator routine && !Object.IsNull(mb) && mb.gameObject.activeInHierarchy) Coroutines.Start(mb, routine);
      } catch (TargetInvocationException e) {
        Debug.LogException(e.InnerException ?? e, mb);
      }
      return true;
    }
  }

  internal static class TransformChildren {
    internal static IEnumerable<Transform> Children(this Transform t) {
      for (int i = 0; i < t.childCount; i++) yield return t.GetChild(i);
    }
  }
}
