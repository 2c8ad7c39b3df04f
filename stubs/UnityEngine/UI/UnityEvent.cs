// Stand-in for UnityEngine.Events.UnityEventBase, UnityEvent, UnityEvent<T0>, UnityAction and UnityAction<T0> (Unity
// engine, not available here): a list of listeners; Invoke calls the listeners present when it starts, in the order
// added, skipping those whose target object is destroyed. A listener on a method of a UnityEngine.Object is kept
// with its target, so Instantiate, which points copied references inside the original at their copies, makes the
// copy's listeners call the copied targets, as Unity does for listeners set in the editor.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 arg0);

  [Serializable]
  public abstract class UnityEventBase {
    [Serializable]
    class Call {
      public Object target;
      public Delegate action;
    }

    List<Call> m_Calls;

    private protected void Add(Delegate action) {
      (m_Calls ??= new List<Call>()).Add(new Call { target = action.Target as Object, action = action });
    }

    private protected List<Delegate> Listeners() {
      var list = new List<Delegate>();
      if (m_Calls == null) return list;
      foreach (Call c in m_Calls) {
        if ((object)c.target != null) {
          if (c.target == null) continue;
          if (!ReferenceEquals(c.action.Target, c.target)) c.action = Delegate.CreateDelegate(c.action.GetType(), c.target, c.action.Method);
        }
        list.Add(c.action);
      }
      return list;
    }
  }

  [Serializable]
  public class UnityEvent : UnityEventBase {
    public void AddListener(UnityAction call) { Add(call); }

    public void Invoke() {
      foreach (Delegate call in Listeners()) ((UnityAction)call)();
    }
  }

  [Serializable]
  public class UnityEvent<T0> : UnityEventBase {
    public void AddListener(UnityAction<T0> call) { Add(call); }

    public void Invoke(T0 arg0) {
      foreach (Delegate call in Listeners()) ((UnityAction<T0>)call)(arg0);
    }
  }
}
