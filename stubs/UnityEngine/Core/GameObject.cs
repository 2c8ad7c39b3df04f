// Stand-in for UnityEngine.GameObject (Unity engine, not available here): components, hierarchy
// activation with OnEnable/OnDisable, tags, layers, scenes and prefab assets.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {

  public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

  public sealed class GameObject : Object {
    internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
    [NonSerialized] internal readonly List<Component> components = new List<Component>();
    [NonSerialized] internal bool dontDestroyOnLoad;
    [NonSerialized] internal bool isAsset;
    [NonSerialized] internal int sceneHandle;
    [NonSerialized] internal bool hasTicked; // once held an animation, audio or particle component (EngineTicks looks only here)
    [NonSerialized] bool active = true;
    [NonSerialized] Transform cachedTransform;

    /// <summary>
    /// Any string is accepted as a tag in this stub, and the tag searches below give null or empty
    /// results for a tag nobody uses. Unity throws when a tag that is not defined in the project's
    /// tag list is set or searched for.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public int layer { get; set; }
    public bool isStatic { get; set; }

    public GameObject() : this("New Game Object") { }

    public GameObject(string name) : this(name, null) { }

    public GameObject(string name, params Type[] components) : this(name, false) {
      if (components != null) foreach (var t in components) AddComponent(t);
    }

    internal GameObject(string name, bool asset) {
      this.name = name;
      isAsset = asset || Assets.building;
      AttachComponent(new Transform());
      if (!isAsset) { sceneHandle = SceneManager.CurrentHandle; sceneObjects.Add(this); }
    }

    public Transform transform => cachedTransform;

    public GameObject gameObject => this;

    public Scene scene => new Scene(sceneHandle);

    public bool activeSelf => active;

    public bool activeInHierarchy => !destroyed && !isAsset && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) {
      if (active == value) return;
      bool before = activeInHierarchy;
      active = value;
      bool after = activeInHierarchy;
      if (before != after) Lifecycle.HierarchyActiveChanged(this, after);
    }

    public bool CompareTag(string tag) => this.tag == tag;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type) {
      if (typeof(Transform).IsAssignableFrom(type)) {
        if (type.IsInstanceOfType(transform)) return transform;
        var replacement = (Transform)Activator.CreateInstance(type, true);
        transform.ReplaceWith(replacement);
        components[components.IndexOf(transform)] = replacement;
        replacement.owner = this;
        cachedTransform = replacement;
        return replacement;
      }
      var c = (Component)Activator.CreateInstance(type, true);
      SerializedFields.ApplyDefaults(c);
      AttachComponent(c);
      Lifecycle.Added(c);
      return c;
    }

    internal void AttachComponent(Component c) {
      c.owner = this;
      components.Add(c);
      if (c is IEngineTicked) hasTicked = true;
      if (c is Transform t && cachedTransform == null) cachedTransform = t;
    }

    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

    public Component GetComponent(Type type) {
      foreach (var c in components) if (!IsNull(c) && type.IsInstanceOfType(c)) return c;
      return null;
    }

    public Component GetComponent(string type) {
      foreach (var c in components) if (!IsNull(c) && c.GetType().Name == type) return c;
      return null;
    }

    public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();

    public Component[] GetComponents(Type type) => components.Where(c => !IsNull(c) && type.IsInstanceOfType(c)).ToArray();

    public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

    public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

    public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

    public Component GetComponentInChildren(Type type, bool includeInactive) => ComponentsInChildren(type, includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

    public T[] GetComponentsInChildren<T>(bool includeInactive) => ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

    public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => ComponentsInChildren(type, includeInactive).ToArray();

    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

    public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

    IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive) {
      if (!includeInactive && !activeInHierarchy && !isAsset) yield break;
      if (isAsset && !includeInactive && !activeSelf) yield break;
      foreach (var c in GetComponents(type)) yield return c;
      foreach (Transform child in transform.Children())
        foreach (var c in child.gameObject.ComponentsInChildren(type, includeInactive)) yield return c;
    }

    public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

    public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

    public Component GetComponentInParent(Type type, bool includeInactive = false) {
      for (Transform t = transform; t != null; t = t.parent) {
        var go = t.gameObject;
        if (!includeInactive && !go.isAsset && !go.activeInHierarchy) continue;
        var c = go.GetComponent(type);
        if (c != null) return c;
      }
      return null;
    }

    public T[] GetComponentsInParent<T>(bool includeInactive = false) => ComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();

    IEnumerable<Component> ComponentsInParent(Type type, bool includeInactive) {
      for (Transform t = transform; t != null; t = t.parent) {
        var go = t.gameObject;
        if (!includeInactive && !go.isAsset && !go.activeInHierarchy) continue;
        foreach (var c in go.GetComponents(type)) yield return c;
      }
    }

    public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

    public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

    public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

    public void SendMessage(string methodName, object value, SendMessageOptions options) {
      if (!activeInHierarchy) return;
      bool received = false;
      foreach (var c in components.ToArray())
        if (c is MonoBehaviour mb && !IsNull(mb)) received |= Messages.Send(mb, methodName, value);
      if (!received && options == SendMessageOptions.RequireReceiver)
        Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }

    public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
      // This stub always sends with DontRequireReceiver and ignores the options argument. Unity
      // logs a "has no receiver" error for RequireReceiver when no script in the hierarchy has the
      // method.
      SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
      foreach (Transform child in transform.Children()) child.gameObject.BroadcastMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
    }

    public static GameObject Find(string name) {
      if (name.Contains('/')) {
        var parts = name.TrimStart('/').Split('/', 2);
        foreach (var root in sceneObjects.ToArray())
          if (root.transform.parent == null && root.activeInHierarchy && root.name == parts[0]) {
            var t = root.transform.Find(parts[1]);
            if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
          }
        return null;
      }
      return sceneObjects.FirstOrDefault(g => !IsNull(g) && g.activeInHierarchy && g.name == name);
    }

    public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

    public static GameObject FindGameObjectWithTag(string tag) => sceneObjects.FirstOrDefault(g => !IsNull(g) && g.activeInHierarchy && g.tag == tag);

    public static GameObject[] FindGameObjectsWithTag(string tag) => sceneObjects.Where(g => !IsNull(g) && g.activeInHierarchy && g.tag == tag).ToArray();

    internal override void DestroyNow() {
      if (destroyed) return;
      foreach (Transform child in transform.Children().ToArray()) child.gameObject.DestroyNow();
      if (activeInHierarchy) Lifecycle.HierarchyActiveChanged(this, false);
      foreach (var c in components.ToArray()) Lifecycle.Destroyed(c);
      foreach (var c in components) c.destroyed = true;
      if (transform.parent != null) transform.parent.RemoveChild(transform);
      destroyed = true;
      sceneObjects.Remove(this);
    }
  }

  /// <summary>
  /// Not a Unity type: the host builds prefabs in code. A GameObject created while building a prefab
  /// (or parented under one) is an asset: it belongs to no scene, gets no messages and is not found by the
  /// Find functions; Instantiate makes live scene copies of it, as with a Unity prefab.
  /// </summary>
  public static class Assets {
    internal static bool building;

    /// <summary>Creates a prefab root; build its children and components inside <paramref name="build"/>.</summary>
    public static GameObject Prefab(string name, Action<GameObject> build = null) {
      bool was = building;
      building = true;
      try {
        var go = new GameObject(name, true);
        build?.Invoke(go);
        return go;
      } finally { building = was; }
    }

    /// <summary>Builds a prefab whose root carries a component of type T and returns that component.</summary>
    public static T Prefab<T>(string name, Action<T> build = null) where T : Component {
      T result = null;
      Prefab(name, go => { result = go.AddComponent<T>(); build?.Invoke(result); });
      return result;
    }
  }
}
