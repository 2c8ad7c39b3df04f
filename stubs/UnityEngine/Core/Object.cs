// Stand-in for UnityEngine.Object (Unity engine, not available here): the base of everything the engine
// owns. Destroyed objects compare equal to null and convert to false, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

  public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

  public class Object {
    [NonSerialized] internal bool destroyed;
    [NonSerialized] internal bool destroyPending;
    [NonSerialized] int instanceId = ++nextInstanceId;
    [NonSerialized] string objectName = "";
    static int nextInstanceId;

    public HideFlags hideFlags { get; set; }

    public virtual string name { get => objectName; set => objectName = value ?? ""; }

    public int GetInstanceID() => instanceId;

    public override string ToString() => name + " (" + GetType().FullName + ")";

    internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

    public static bool operator ==(Object a, Object b) {
      bool an = IsNull(a), bn = IsNull(b);
      if (an || bn) return an && bn;
      return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static implicit operator bool(Object o) => !IsNull(o);

    public override bool Equals(object other) {
      if (other is Object o) return this == o;
      return other == null && destroyed;
    }

    public override int GetHashCode() => instanceId;

    public static void Destroy(Object obj) => Destroy(obj, 0f);

    public static void Destroy(Object obj, float t) {
      if (IsNull(obj)) return;
      PlayerLoop.ScheduleDestroy(obj, t);
    }

    public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

    /// <summary>
    /// The allowDestroyingAssets argument is ignored here, so an asset is destroyed like any other
    /// object, whereas Unity refuses to destroy an asset unless it is true.
    /// </summary>
    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
      if (IsNull(obj)) return;
      obj.DestroyNow();
    }

    internal virtual void DestroyNow() { destroyed = true; }

    public static void DontDestroyOnLoad(Object target) {
      GameObject go = target as GameObject ?? (target as Component)?.gameObject;
      if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
    }

    public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, null, null, false);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
      (T)Cloner.Instantiate(original, parent, null, null, worldPositionStays);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
      (T)Cloner.Instantiate(original, null, position, rotation, true);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
      (T)Cloner.Instantiate(original, parent, position, rotation, true);
    public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, null, null, false);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
      Cloner.Instantiate(original, null, position, rotation, true);

    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

    public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

    public static T[] FindObjectsOfType<T>() where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);

    /// <summary>Live objects of the type: components of active scene objects, scene GameObjects, loaded ScriptableObjects.</summary>
    public static Object[] FindObjectsOfType(Type type) {
      var found = new List<Object>();
      if (typeof(ScriptableObject).IsAssignableFrom(type)) {
        foreach (var so in ScriptableObject.live) if (!IsNull(so) && type.IsInstanceOfType(so)) found.Add(so);
        return found.ToArray();
      }
      foreach (var go in GameObject.sceneObjects) {
        int before = found.Count;
        if (type.IsInstanceOfType(go)) found.Add(go);
        foreach (var c in go.components) if (!IsNull(c) && type.IsInstanceOfType(c)) found.Add(c);
        // The object's activity is looked at only when it holds a match (the walk up its parents costs).
        if (found.Count > before && (IsNull(go) || !go.activeInHierarchy)) found.RemoveRange(before, found.Count - before);
      }
      return found.ToArray();
    }
  }
}
