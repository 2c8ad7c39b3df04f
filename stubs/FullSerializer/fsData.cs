// Stand-in for FullSerializer.fsData (FullSerializer library, not available here): the JSON-like tree that
// converters read and write: null, bool, double, Int64, string, list or dictionary.
using System;
using System.Collections.Generic;

namespace FullSerializer {
  public enum fsDataType { Array, Object, Double, Int64, Boolean, String, Null }

  public sealed class fsData {
    private readonly object _value;

    public fsData() { }
    public fsData(bool boolean) { _value = boolean; }
    public fsData(double f) { _value = f; }
    public fsData(Int64 i) { _value = i; }
    public fsData(string str) { _value = str; }
    public fsData(Dictionary<string, fsData> dict) { _value = dict; }
    public fsData(List<fsData> list) { _value = list; }

    public static readonly fsData Null = new fsData();
    public static fsData CreateDictionary() => new fsData(new Dictionary<string, fsData>(StringComparer.Ordinal));
    public static fsData CreateList() => new fsData(new List<fsData>());
    public static fsData CreateList(int capacity) => new fsData(new List<fsData>(capacity));

    public fsDataType Type => _value switch {
      null => fsDataType.Null,
      bool => fsDataType.Boolean,
      double => fsDataType.Double,
      Int64 => fsDataType.Int64,
      string => fsDataType.String,
      List<fsData> => fsDataType.Array,
      _ => fsDataType.Object
    };

    public bool IsNull => _value == null;
    public bool IsBool => _value is bool;
    public bool IsDouble => _value is double;
    public bool IsInt64 => _value is Int64;
    public bool IsString => _value is string;
    public bool IsList => _value is List<fsData>;
    public bool IsDictionary => _value is Dictionary<string, fsData>;

    public bool AsBool => Cast<bool>();
    public double AsDouble => Cast<double>();
    public Int64 AsInt64 => Cast<Int64>();
    public string AsString => Cast<string>();
    public List<fsData> AsList => Cast<List<fsData>>();
    public Dictionary<string, fsData> AsDictionary => Cast<Dictionary<string, fsData>>();

    private T Cast<T>() {
      if (_value is T t) return t;
      throw new InvalidCastException("Unable to cast <" + this + "> (with type = " + Type + ") to type " + typeof(T));
    }

    public override string ToString() => _value == null ? "null" : _value.ToString();
  }
}
