// Stand-in for FullSerializer's converter bases (FullSerializer library, not available here): fsBaseConverter with
// its member helpers, fsDirectConverter and fsDirectConverter<TModel> that (de)serialize one type to an fsData
// dictionary.
using System;
using System.Collections.Generic;

namespace FullSerializer {
  public abstract class fsBaseConverter {
    /// <summary>The serializer that runs this converter; set when it picks the converter.</summary>
    public fsSerializer Serializer;

    /// <summary>The object that TryDeserialize then fills.</summary>
    public virtual object CreateInstance(fsData data, Type storageType) {
      if (storageType.IsAbstract) throw new InvalidOperationException("Cannot create an instance of abstract " + storageType);
      return Activator.CreateInstance(storageType, true);
    }

    public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);
    public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);

    protected fsResult FailExpectedType(fsData data, params fsDataType[] types) =>
      fsResult.Fail(GetType().Name + " expected one of " + string.Join(", ", types) + " but got " + data.Type + " in " + data);

    protected fsResult CheckType(fsData data, fsDataType type) =>
      data.Type == type ? fsResult.Success : fsResult.Fail(GetType().Name + " expected " + type + " but got " + data.Type + " in " + data);

    protected fsResult CheckKey(fsData data, string key, out fsData subitem) => CheckKey(data.AsDictionary, key, out subitem);

    protected fsResult CheckKey(Dictionary<string, fsData> data, string key, out fsData subitem) {
      if (data.TryGetValue(key, out subitem)) return fsResult.Success;
      return fsResult.Fail(GetType().Name + " requires a <" + key + "> key in the data");
    }

    protected fsResult SerializeMember<T>(Dictionary<string, fsData> data, Type overrideConverterType, string name, T value) {
      var result = Serializer.TrySerialize(typeof(T), overrideConverterType, value, out fsData memberData);
      if (result.Succeeded) data[name] = memberData;
      return result;
    }

    protected fsResult DeserializeMember<T>(Dictionary<string, fsData> data, Type overrideConverterType, string name, out T value) {
      value = default;
      if (!data.TryGetValue(name, out fsData memberData)) return fsResult.Fail("Unable to find member \"" + name + "\"");
      object storage = null;
      var result = Serializer.TryDeserialize(memberData, typeof(T), overrideConverterType, ref storage);
      // If deserializing leaves storage null, this stub keeps value at its default, while the
      // library casts storage to T in every case, so there a null result for a value type throws.
      if (storage != null) value = (T)storage;
      return result;
    }
  }

  public abstract class fsDirectConverter : fsBaseConverter {
    /// <summary>The type this converter handles; fsSerializer picks it for exactly that type.</summary>
    public abstract Type ModelType { get; }
  }

  public abstract class fsDirectConverter<TModel> : fsDirectConverter {
    public override Type ModelType => typeof(TModel);

    public sealed override fsResult TrySerialize(object instance, out fsData serialized, Type storageType) {
      var dict = new Dictionary<string, fsData>(StringComparer.Ordinal);
      var result = DoSerialize((TModel)instance, dict);
      serialized = new fsData(dict);
      return result;
    }

    public sealed override fsResult TryDeserialize(fsData data, ref object instance, Type storageType) {
      var result = CheckType(data, fsDataType.Object);
      if (result.Failed) return result;
      var model = (TModel)instance;
      result += DoDeserialize(data.AsDictionary, ref model);
      instance = model;
      return result;
    }

    protected abstract fsResult DoSerialize(TModel model, Dictionary<string, fsData> serialized);
    protected abstract fsResult DoDeserialize(Dictionary<string, fsData> data, ref TModel model);
  }
}
