// Stand-in for UnityEngine.Events.UnityEvent, UnityEvent<T0>, UnityAction and UnityAction<T0> (Unity engine,
// not available here): a list of listeners; Invoke calls the listeners present when it starts, in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent {
        List<UnityAction> m_Calls;

        public void AddListener(UnityAction call) { (m_Calls ??= new List<UnityAction>()).Add(call); }

        public void Invoke() {
            if (m_Calls == null) return;
            foreach (UnityAction call in m_Calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> {
        List<UnityAction<T0>> m_Calls;

        public void AddListener(UnityAction<T0> call) { (m_Calls ??= new List<UnityAction<T0>>()).Add(call); }

        public void Invoke(T0 arg0) {
            if (m_Calls == null) return;
            foreach (UnityAction<T0> call in m_Calls.ToArray()) call(arg0);
        }
    }
}
