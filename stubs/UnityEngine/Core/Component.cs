// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity engine, not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine {

  public class Component : Object {
    [NonSerialized] internal GameObject owner;

    public GameObject gameObject => owner;

    public Transform transform => owner?.transform;

    public string tag { get => owner.tag; set => owner.tag = value; }

    public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }

    public bool CompareTag(string tag) => owner.CompareTag(tag);

    public T GetComponent<T>() => owner.GetComponent<T>();
    public Component GetComponent(Type type) => owner.GetComponent(type);
    public Component GetComponent(string type) => owner.GetComponent(type);
    public T[] GetComponents<T>() => owner.GetComponents<T>();
    public Component[] GetComponents(Type type) => owner.GetComponents(type);
    public void GetComponents<T>(List<T> results) => owner.GetComponents(results);
    public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
    public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
    public Component GetComponentInChildren(Type type) => owner.GetComponentInChildren(type);
    public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
    public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => owner.GetComponentsInChildren(type, includeInactive);
    public void GetComponentsInChildren<T>(List<T> results) => owner.GetComponentsInChildren(results);
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => owner.GetComponentsInChildren(includeInactive, results);
    public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
    public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);
    public Component GetComponentInParent(Type type) => owner.GetComponentInParent(type);
    public T[] GetComponentsInParent<T>(bool includeInactive = false) => owner.GetComponentsInParent<T>(includeInactive);

    public void SendMessage(string methodName) => owner.SendMessage(methodName);
    public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);
    public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, options);
    public void SendMessage(string methodName, object value, SendMessageOptions options) => owner.SendMessage(methodName, value, options);
    public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
      owner.BroadcastMessage(methodName, value, options);

    internal override void DestroyNow() {
      if (destroyed) return;
      // Destroying a Transform here destroys its whole GameObject. Unity refuses to destroy a
      // Transform component and logs an error instead.
      if (this is Transform) { owner?.DestroyNow(); return; }
      Lifecycle.Destroyed(this);
      destroyed = true;
      owner?.components.Remove(this);
    }
  }

  public class Behaviour : Component {
    bool isEnabled = true;

    public bool enabled {
      get => isEnabled;
      set {
        if (isEnabled == value) return;
        isEnabled = value;
        Lifecycle.EnabledChanged(this);
      }
    }

    public bool isActiveAndEnabled => isEnabled && !IsNull(this) && owner != null && owner.activeInHierarchy;
  }
}
