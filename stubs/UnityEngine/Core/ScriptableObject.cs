// Stand-in for UnityEngine.ScriptableObject (Unity engine, not available here): data assets.
using System;
using System.Collections.Generic;

namespace UnityEngine {

  public class ScriptableObject : Object {
    internal static readonly List<ScriptableObject> live = new List<ScriptableObject>();

    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

    public static ScriptableObject CreateInstance(Type type) {
      var so = (ScriptableObject)Activator.CreateInstance(type, true);
      SerializedFields.ApplyDefaults(so);
      Register(so);
      SendToAsset(so, "Awake");
      SendToAsset(so, "OnEnable");
      return so;
    }

    internal static void Register(ScriptableObject so) => live.Add(so);

    static void SendToAsset(ScriptableObject so, string message) {
      var m = so.GetType().GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
      if (m != null && m.GetParameters().Length == 0) m.Invoke(so, null);
    }

    /// <summary>
    /// Destroying a ScriptableObject here sends it neither OnDisable nor OnDestroy, both of which
    /// Unity sends.
    /// </summary>
    internal override void DestroyNow() { base.DestroyNow(); live.Remove(this); }
  }
}
