// Stand-in for FullSerializer.fsSerializer (FullSerializer library, not available here): a small serializer to and
// from fsData. Picks the converter named by [fsObject] or a direct converter for the exact type (found in the loaded
// assemblies); otherwise handles primitives (numbers as Int64 or double), strings, enums (by name), arrays and
// lists, Unity objects (by reference: an index into this serializer's reference table) and other structs and classes
// through their public fields and public read-write properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FullSerializer {
  public class fsSerializer {
    private static Dictionary<Type, Type> _directConverters;
    private static int _scannedAssemblies;

    private readonly Dictionary<Type, fsBaseConverter> _converters = new Dictionary<Type, fsBaseConverter>();
    private readonly List<UnityEngine.Object> _references = new List<UnityEngine.Object>();

    public fsResult TrySerialize<T>(T instance, out fsData data) => TrySerialize(typeof(T), null, instance, out data);

    public fsResult TryDeserialize<T>(fsData data, ref T instance) {
      object storage = instance;
      var result = TryDeserialize(data, typeof(T), null, ref storage);
      instance = storage == null ? default : (T)storage;
      return result;
    }

    /// <summary>
    /// storageType is passed on but never compared with the runtime type, so no "$type" entry is
    /// written for a derived instance, unlike FullSerializer; reading such data back therefore
    /// builds the declared storage type.
    /// </summary>
    public fsResult TrySerialize(Type storageType, Type overrideConverterType, object instance, out fsData data) {
      data = fsData.Null;
      if (instance == null) return fsResult.Success;
      var type = instance.GetType();
      var converter = GetConverter(type, overrideConverterType);
      if (converter != null) return converter.TrySerialize(instance, out data, type);
      if (instance is UnityEngine.Object reference) {
        if (reference == null) return fsResult.Success; // destroyed
        int index = _references.FindIndex(r => ReferenceEquals(r, reference));
        if (index < 0) { index = _references.Count; _references.Add(reference); }
        data = new fsData(index);
        return fsResult.Success;
      }
      if (type.IsEnum) { data = new fsData(instance.ToString()); return fsResult.Success; }
      switch (instance) {
        case string s: data = new fsData(s); return fsResult.Success;
        case char c: data = new fsData(c.ToString()); return fsResult.Success;
        case bool b: data = new fsData(b); return fsResult.Success;
        case float f: data = new fsData((double)f); return fsResult.Success;
        case double d: data = new fsData(d); return fsResult.Success;
        case decimal m: data = new fsData((double)m); return fsResult.Success;
      }
      if (type.IsPrimitive) { data = new fsData(Convert.ToInt64(instance)); return fsResult.Success; }
      var result = fsResult.Success;
      if (instance is IList list) {
        var elementType = ElementType(type);
        data = fsData.CreateList(list.Count);
        foreach (var item in list) {
          result += TrySerialize(elementType, null, item, out fsData itemData);
          data.AsList.Add(itemData);
        }
        return result;
      }
      data = fsData.CreateDictionary();
      foreach (var member in Members(type)) {
        result += TrySerialize(member.Type, null, member.Get(instance), out fsData memberData);
        data.AsDictionary[member.Name] = memberData;
      }
      return result;
    }

    public fsResult TryDeserialize(fsData data, Type storageType, Type overrideConverterType, ref object result) {
      var type = storageType;
      if (data.IsNull) {
        result = type.IsValueType ? Activator.CreateInstance(type) : null;
        return fsResult.Success;
      }
      var converter = GetConverter(type, overrideConverterType);
      if (converter != null) {
        if (result == null) result = converter.CreateInstance(data, type);
        return converter.TryDeserialize(data, ref result, type);
      }
      if (typeof(UnityEngine.Object).IsAssignableFrom(type)) {
        if (!data.IsInt64 || data.AsInt64 < 0 || data.AsInt64 >= _references.Count)
          return fsResult.Fail("No Unity object reference " + data + " for " + type);
        var reference = _references[(int)data.AsInt64];
        if (!type.IsInstanceOfType(reference)) return fsResult.Fail("Reference " + data + " is a " + reference.GetType() + ", not a " + type);
        result = reference;
        return fsResult.Success;
      }
      if (type.IsEnum) {
        if (!data.IsString || !Enum.TryParse(type, data.AsString, out object value)) return fsResult.Fail("Bad " + type + " value " + data);
        result = value;
        return fsResult.Success;
      }
      if (type == typeof(string) || type == typeof(char)) {
        if (!data.IsString) return fsResult.Fail("Expected a string for " + type + " but got " + data.Type);
        result = type == typeof(string) ? data.AsString : data.AsString.Length > 0 ? data.AsString[0] : '\0';
        return fsResult.Success;
      }
      if (type == typeof(bool)) {
        if (!data.IsBool) return fsResult.Fail("Expected a bool but got " + data.Type);
        result = data.AsBool;
        return fsResult.Success;
      }
      if (type.IsPrimitive || type == typeof(decimal)) {
        if (data.IsInt64) result = Convert.ChangeType(data.AsInt64, type);
        else if (data.IsDouble) result = Convert.ChangeType(data.AsDouble, type);
        else return fsResult.Fail("Expected a number for " + type + " but got " + data.Type);
        return fsResult.Success;
      }
      var outcome = fsResult.Success;
      if (typeof(IList).IsAssignableFrom(type)) {
        if (!data.IsList) return fsResult.Fail("Expected a list for " + type + " but got " + data.Type);
        var elementType = ElementType(type);
        var items = data.AsList;
        IList list = type.IsArray ? Array.CreateInstance(elementType, items.Count)
          : (IList)(result ?? Activator.CreateInstance(type));
        if (!type.IsArray) list.Clear();
        for (int i = 0; i < items.Count; i++) {
          object item = null;
          outcome += TryDeserialize(items[i], elementType, null, ref item);
          if (type.IsArray) list[i] = item; else list.Add(item);
        }
        result = list;
        return outcome;
      }
      if (!data.IsDictionary) return fsResult.Fail("Expected an object for " + type + " but got " + data.Type);
      if (result == null) result = Activator.CreateInstance(type, true);
      foreach (var member in Members(type)) {
        if (!data.AsDictionary.TryGetValue(member.Name, out fsData memberData)) continue;
        object value = member.Get(result);
        outcome += TryDeserialize(memberData, member.Type, null, ref value);
        member.Set(result, value);
      }
      return outcome;
    }

    private static Type ElementType(Type listType) =>
      listType.IsArray ? listType.GetElementType() : listType.IsGenericType ? listType.GetGenericArguments()[0] : typeof(object);

    private sealed class Member {
      public string Name;
      public Type Type;
      public Func<object, object> Get;
      public Action<object, object> Set;
    }

    /// <summary>
    /// Only public instance fields and public read-write properties are taken; [fsProperty] and
    /// [fsIgnore] are not read here, unlike FullSerializer, which uses them to add or drop members.
    /// </summary>
    private static IEnumerable<Member> Members(Type type) {
      const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
      foreach (var f in type.GetFields(flags))
        if (!f.IsInitOnly && !f.IsNotSerialized)
          yield return new Member { Name = f.Name, Type = f.FieldType, Get = f.GetValue, Set = f.SetValue };
      foreach (var p in type.GetProperties(flags))
        if (p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null)
          yield return new Member { Name = p.Name, Type = p.PropertyType, Get = p.GetValue, Set = p.SetValue };
    }

    private fsBaseConverter GetConverter(Type type, Type overrideConverterType) {
      if (overrideConverterType != null) return Make(overrideConverterType);
      if (_converters.TryGetValue(type, out var converter)) return converter;
      var converterType = type.GetCustomAttribute<fsObjectAttribute>(true)?.Converter ?? DirectConverterFor(type);
      return _converters[type] = converterType == null ? null : Make(converterType);
    }

    private fsBaseConverter Make(Type converterType) {
      var converter = (fsBaseConverter)Activator.CreateInstance(converterType);
      converter.Serializer = this;
      return converter;
    }

    /// <summary>The fsDirectConverter whose ModelType is exactly this type, among the loaded assemblies.</summary>
    private static Type DirectConverterFor(Type type) {
      // Any concrete fsDirectConverter with a parameterless constructor, in an assembly that
      // references this one, is found by scanning; in FullSerializer a converter is used only once
      // it is added with AddConverter or registered through fsConverterRegistrar.
      var assemblies = AppDomain.CurrentDomain.GetAssemblies();
      if (_directConverters == null || assemblies.Length != _scannedAssemblies) {
        _scannedAssemblies = assemblies.Length;
        _directConverters = new Dictionary<Type, Type>();
        foreach (var assembly in assemblies) {
          if (assembly != typeof(fsSerializer).Assembly && !assembly.GetReferencedAssemblies().Any(a => a.Name == typeof(fsSerializer).Assembly.GetName().Name)) continue;
          Type[] types;
          try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
          foreach (var t in types)
            if (!t.IsAbstract && typeof(fsDirectConverter).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
              _directConverters[((fsDirectConverter)Activator.CreateInstance(t)).ModelType] = t;
        }
      }
      return _directConverters.TryGetValue(type, out var found) ? found : null;
    }
  }
}
