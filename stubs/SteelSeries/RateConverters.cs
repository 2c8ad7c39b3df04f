// Stand-in for the SteelSeries GameSense SDK's FullSerializer converters for rates (SteelSeries SDK, not available
// here): write a RateStatic or RateRange in GameSense's "rate" form and read it back.
//   static: { "frequency": 5, "repeat_limit": 2 }
//   range:  { "frequency": [ { "low": 0, "high": 50, "frequency": 2 }, ... ],
//             "repeat_limit": [ { "low": 0, "high": 50, "repeat_limit": 3 }, ... ] }   (repeat_limit optional)
// The rate assets are game types, so their fields (frequency, repeatLimit) are reached by name.
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

namespace SteelSeries.GameSense {
  public abstract class RateConverterBase : fsBaseConverter {
    public override object CreateInstance(fsData data, Type storageType) => ScriptableObject.CreateInstance(storageType);

    protected static object GetField(object rate, string name) => rate.GetType().GetField(name).GetValue(rate);
    protected static void SetField(object rate, string name, object value) => rate.GetType().GetField(name).SetValue(rate, value);

    /// <summary>Reads a non-negative integer member of a dictionary.</summary>
    protected fsResult ReadUInt(fsData data, string key, out uint value) {
      value = 0;
      var result = CheckType(data, fsDataType.Object);
      if (result.Failed) return result;
      result += CheckKey(data, key, out fsData item);
      if (result.Failed) return result;
      if (!item.IsInt64 || item.AsInt64 < 0 || item.AsInt64 > uint.MaxValue) return fsResult.Fail("\"" + key + "\" must be a non-negative integer, not " + item);
      value = (uint)item.AsInt64;
      return result;
    }

    protected static fsData Entry(uint low, uint high, string key, uint value) {
      var entry = fsData.CreateDictionary();
      entry.AsDictionary["low"] = new fsData(low);
      entry.AsDictionary["high"] = new fsData(high);
      entry.AsDictionary[key] = new fsData(value);
      return entry;
    }
  }

  public class RateStaticConverter : RateConverterBase {
    public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType) {
      serialized = fsData.CreateDictionary();
      serialized.AsDictionary["frequency"] = new fsData((uint)GetField(instance, "frequency"));
      serialized.AsDictionary["repeat_limit"] = new fsData((uint)GetField(instance, "repeatLimit"));
      return fsResult.Success;
    }

    /// <summary>A missing repeat_limit reads as 0.</summary>
    public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType) {
      var result = ReadUInt(data, "frequency", out uint frequency);
      if (result.Failed) return result;
      uint repeatLimit = 0;
      if (data.AsDictionary.ContainsKey("repeat_limit")) result += ReadUInt(data, "repeat_limit", out repeatLimit);
      if (result.Failed) return result;
      SetField(instance, "frequency", frequency);
      SetField(instance, "repeatLimit", repeatLimit);
      return result;
    }
  }

  public class RateRangeConverter : RateConverterBase {
    public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType) {
      serialized = fsData.CreateDictionary();
      var frequencies = fsData.CreateList();
      foreach (var f in (Frequency[])GetField(instance, "frequency") ?? Array.Empty<Frequency>())
        frequencies.AsList.Add(Entry(f.low, f.high, "frequency", f.frequency));
      serialized.AsDictionary["frequency"] = frequencies;
      var limits = (RepeatLimit[])GetField(instance, "repeatLimit");
      if (limits != null) {
        var list = fsData.CreateList();
        foreach (var r in limits) list.AsList.Add(Entry(r.low, r.high, "repeat_limit", r.repeatLimit));
        serialized.AsDictionary["repeat_limit"] = list;
      }
      return fsResult.Success;
    }

    /// <summary>A missing repeat_limit leaves the rate without repeat limits (null).</summary>
    public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType) {
      var result = CheckType(data, fsDataType.Object);
      if (result.Failed) return result;
      result += CheckKey(data, "frequency", out fsData frequencyData);
      if (result.Failed) return result;
      result += CheckType(frequencyData, fsDataType.Array);
      if (result.Failed) return result;
      var frequencies = new List<Frequency>();
      foreach (var item in frequencyData.AsList) {
        var f = new Frequency();
        result += ReadUInt(item, "low", out f.low);
        result += ReadUInt(item, "high", out f.high);
        result += ReadUInt(item, "frequency", out f.frequency);
        frequencies.Add(f);
      }
      List<RepeatLimit> limits = null;
      if (data.AsDictionary.TryGetValue("repeat_limit", out fsData limitData)) {
        result += CheckType(limitData, fsDataType.Array);
        if (result.Failed) return result;
        limits = new List<RepeatLimit>();
        foreach (var item in limitData.AsList) {
          var r = new RepeatLimit();
          result += ReadUInt(item, "low", out r.low);
          result += ReadUInt(item, "high", out r.high);
          result += ReadUInt(item, "repeat_limit", out r.repeatLimit);
          limits.Add(r);
        }
      }
      if (result.Failed) return result;
      SetField(instance, "frequency", frequencies.ToArray());
      SetField(instance, "repeatLimit", limits?.ToArray());
      return result;
    }
  }
}
