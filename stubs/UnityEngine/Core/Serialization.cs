// Stand-in for Unity's serialization (Unity engine, not available here): which fields Unity keeps, the
// values a deserialized object gets for its null fields, and the field copy that Instantiate does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

  internal static class SerializedFields {
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
    static readonly Assembly standIn = typeof(Object).Assembly;

    /// <summary>The fields that Instantiate copies: what Unity serializes for game types; for the stand-in's own
    /// types every field but the [NonSerialized] bookkeeping.</summary>
    internal static FieldInfo[] CopiedFields(Type type) {
      if (cache.TryGetValue(type, out var found)) return found;
      var list = new List<FieldInfo>();
      for (var t = type; t != null && t != typeof(object); t = t.BaseType)
        foreach (var f in t.GetFields(Fields)) {
          if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
          if (t.Assembly == standIn || IsSerialized(f)) list.Add(f);
        }
      return cache[type] = list.ToArray();
    }

    internal static bool IsSerialized(FieldInfo f) =>
      !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType);

    static bool IsSerializableType(Type t) {
      if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
      return IsSerializableElement(t);
    }

    static bool IsSerializableElement(Type t) =>
      t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
      (t.Assembly == standIn && t.IsValueType) || IsSerializableClass(t) || (t.IsValueType && t.IsSerializable && !t.IsGenericType);

    static bool IsSerializableClass(Type t) =>
      t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;

    /// <summary>Gives a freshly made object the values Unity's deserialization gives null serialized fields:
    /// empty arrays and lists, "" for strings, a new instance of a [Serializable] class.</summary>
    internal static void ApplyDefaults(object target, int depth = 0) {
      // Nested [Serializable] classes get defaults only down to depth 7 here, while Unity's
      // serialization goes to its depth limit of 10.
      if (depth > 7) return;
      for (var t = target.GetType(); t != null && t != typeof(object) && t.Assembly != standIn; t = t.BaseType)
        foreach (var f in t.GetFields(Fields)) {
          if (!IsSerialized(f) || f.GetValue(target) != null) continue;
          var ft = f.FieldType;
          object value = null;
          if (ft == typeof(string)) value = "";
          else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
          else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
          else if (IsSerializableClass(ft) && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) {
            value = Activator.CreateInstance(ft);
            ApplyDefaults(value, depth + 1);
          }
          if (value != null) f.SetValue(target, value);
        }
    }
  }

  /// <summary>Instantiate: clones the whole hierarchy of a GameObject (or of a component's GameObject), copies each
  /// component's fields and points references to objects inside the original at their copies.</summary>
  internal static class Cloner {
    internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays) {
      if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
      if (original is ScriptableObject so) {
        var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
        CopyFields(so, copy, new Dictionary<object, object>());
        copy.name = so.name + "(Clone)";
        ScriptableObject.Register(copy);
        return copy;
      }
      GameObject source = original as GameObject ?? (original as Component)?.gameObject;
      if (source == null) {
        var plain = (Object)Activator.CreateInstance(original.GetType(), true);
        CopyFields(original, plain, new Dictionary<object, object>());
        plain.name = original.name + "(Clone)";
        return plain;
      }
      Lifecycle.BeginDefer();
      try {
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        var clone = CloneTree(source, map);
        foreach (var pair in map.ToArray())
          if (pair.Key is Component c) CopyFields(c, pair.Value, map);
        clone.transform.Moved(); // the copied local values were written past the setters
        clone.name = source.name + "(Clone)";
        var t = clone.transform;
        if (parent != null) {
          t.SetParent(parent, false);
          if (worldPositionStays && position == null) { t.position = source.transform.position; t.rotation = source.transform.rotation; }
        }
        if (position != null) { t.position = position.Value; t.rotation = rotation.Value; }
        foreach (var obj in map.Values)
          if (obj is Component c && !(c is Transform)) Lifecycle.Added(c);
        return (Object)map[original];
      } finally { Lifecycle.EndDefer(); }
    }

    static GameObject CloneTree(GameObject source, Dictionary<object, object> map) {
      var go = new GameObject(source.name, false) { tag = source.tag, layer = source.layer, isStatic = source.isStatic };
      if (!source.activeSelf) go.SetActive(false);
      map[source] = go;
      foreach (var c in source.components) {
        if (Object.IsNull(c)) continue;
        Component copy;
        if (c is Transform) copy = go.AddComponent(c.GetType());
        else { copy = (Component)Activator.CreateInstance(c.GetType(), true); go.AttachComponent(copy); }
        map[c] = copy;
      }
      foreach (Transform child in source.transform.Children()) {
        var childCopy = CloneTree(child.gameObject, map);
        childCopy.transform.SetParent(go.transform, false);
      }
      return go;
    }

    internal static void CopyFields(object from, object to, Dictionary<object, object> map) {
      foreach (var f in SerializedFields.CopiedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
    }

    static object CopyValue(object value, Dictionary<object, object> map, int depth) {
      switch (value) {
        // A null is copied as null here, while Unity's serialization gives the clone an empty
        // string, array or list, or a new [Serializable] class instance, in place of a null field.
        case null: return null;
        case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
        case string _: case Delegate _: case Type _: return value;
      }
      var type = value.GetType();
      if (type.IsPrimitive || type.IsEnum || depth > 10) return value;
      if (value is Array array) {
        var copy = Array.CreateInstance(type.GetElementType(), array.Length);
        for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
        return copy;
      }
      if (value is IList list && type.IsGenericType) {
        var copy = (IList)Activator.CreateInstance(type);
        foreach (var item in list) copy.Add(CopyValue(item, map, depth + 1));
        return copy;
      }
      if (value is IDictionary dict && type.IsGenericType) {
        var copy = (IDictionary)Activator.CreateInstance(type);
        foreach (DictionaryEntry e in dict) copy[e.Key] = CopyValue(e.Value, map, depth + 1);
        return copy;
      }
      if (type.IsValueType && type.Assembly == typeof(object).Assembly) return value;
      // Unity builds a [Serializable] class without calling a constructor, so one without a parameterless one is copied too.
      bool constructed = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
      if (!constructed && !(type.IsClass && type.IsSerializable)) return value;
      var result = constructed ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
      foreach (var f in SerializedFields.CopiedFields(type)) f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
      return result;
    }
  }
}
