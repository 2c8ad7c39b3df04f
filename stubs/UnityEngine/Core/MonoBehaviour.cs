// Stand-in for UnityEngine.MonoBehaviour (Unity engine, not available here): coroutines and Invoke on the
// stand-in's player loop.
using System;
using System.Collections;

namespace UnityEngine {

  public class MonoBehaviour : Behaviour {
    [NonSerialized] internal bool awoken, started, enableCalled;

    public bool useGUILayout { get; set; } = true;

    public static void print(object message) => Debug.Log(message);

    public Coroutine StartCoroutine(IEnumerator routine) {
      // A null routine returns null here, while Unity throws a NullReferenceException.
      if (routine == null) return null;
      if (gameObject == null || !gameObject.activeInHierarchy) {
        Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
        return null;
      }
      return Coroutines.Start(this, routine);
    }

    public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);

    public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.root == routine);

    public void StopAllCoroutines() => Coroutines.Stop(this, c => true);

    public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time, -1f);

    public void InvokeRepeating(string methodName, float time, float repeatRate) => Invokes.Add(this, methodName, time, repeatRate);

    public void CancelInvoke() => Invokes.Cancel(this, null);

    public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);

    public bool IsInvoking() => Invokes.IsInvoking(this, null);

    public bool IsInvoking(string methodName) => Invokes.IsInvoking(this, methodName);
  }
}
