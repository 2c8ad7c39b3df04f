// Stand-in for MiniJSON.Json (MiniJSON, not available here), handed on to System.Text.Json. Deserialize gives
// Dictionary<string, object> for objects, List<object> for arrays, long for integers, double for other numbers,
// string, bool and null; it returns null for null or malformed text, as MiniJSON does. Serialize writes
// dictionaries, lists, strings, numbers, bools and null; any other value is written as its ToString() text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON {
  public static class Json {
    public static object Deserialize(string json) {
      if (json == null) return null;
      try {
        using var document = JsonDocument.Parse(json);
        return ToObject(document.RootElement);
      } catch (JsonException) {
        return null;
      }
    }

    private static object ToObject(JsonElement element) {
      switch (element.ValueKind) {
        case JsonValueKind.Object:
          var dict = new Dictionary<string, object>();
          foreach (var property in element.EnumerateObject()) dict[property.Name] = ToObject(property.Value);
          return dict;
        case JsonValueKind.Array:
          var list = new List<object>();
          foreach (var item in element.EnumerateArray()) list.Add(ToObject(item));
          return list;
        case JsonValueKind.String: return element.GetString();
        case JsonValueKind.Number: return element.TryGetInt64(out long l) ? (object)l : element.GetDouble();
        case JsonValueKind.True: return true;
        case JsonValueKind.False: return false;
        default: return null;
      }
    }

    public static string Serialize(object obj) {
      using var stream = new MemoryStream();
      using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
        Write(writer, obj);
      }
      return Encoding.UTF8.GetString(stream.ToArray());
    }

    private static void Write(Utf8JsonWriter writer, object value) {
      switch (value) {
        case null: writer.WriteNullValue(); break;
        case string s: writer.WriteStringValue(s); break;
        case bool b: writer.WriteBooleanValue(b); break;
        case IDictionary dict:
          writer.WriteStartObject();
          foreach (DictionaryEntry entry in dict) {
            writer.WritePropertyName(entry.Key.ToString());
            Write(writer, entry.Value);
          }
          writer.WriteEndObject();
          break;
        case IList list:
          writer.WriteStartArray();
          foreach (var item in list) Write(writer, item);
          writer.WriteEndArray();
          break;
        case float f: writer.WriteNumberValue(f); break;
        case double d: writer.WriteNumberValue(d); break;
        case decimal m: writer.WriteNumberValue(m); break;
        case ulong u: writer.WriteNumberValue(u); break;
        case sbyte or byte or short or ushort or int or uint or long: writer.WriteNumberValue(Convert.ToInt64(value)); break;
        default: writer.WriteStringValue(value.ToString()); break;
      }
    }
  }
}
