// Stands in for the MiniJSON helper (PriveLio.MiniJSON) by handing on to System.Text.Json, and for
// the MiniJSON namespace that only a `using` line names.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

// Empty: StoreSceneHandler has `using MiniJSON;` and uses nothing from it (an empty namespace
// declaration is enough for the directive).
namespace MiniJSON { }

namespace PriveLio
{
	// Decoded JSON: objects are Hashtables, arrays ArrayLists, numbers doubles, plus string, bool
	// and null. Numbers come back as doubles, so readers use System.Convert (as WalletInstance does).
	public static class MiniJSON
	{
		// Strings, bools, numbers, null, IDictionary (as objects) and IEnumerable (as arrays).
		public static string jsonEncode(object json)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					Write(writer, json);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		// null when the text is not JSON.
		public static object jsonDecode(string json)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return Read(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		// The array the text holds; null when it is empty, not JSON or not an array.
		public static ArrayList arrayListFromJson(this string json)
		{
			return jsonDecode(json) as ArrayList;
		}

		static void Write(Utf8JsonWriter w, object value)
		{
			if (value == null) { w.WriteNullValue(); return; }
			if (value is string) { w.WriteStringValue((string)value); return; }
			if (value is char) { w.WriteStringValue(value.ToString()); return; }
			if (value is bool) { w.WriteBooleanValue((bool)value); return; }
			if (value is float) { w.WriteNumberValue((float)value); return; }
			if (value is double) { w.WriteNumberValue((double)value); return; }
			if (value is decimal) { w.WriteNumberValue((decimal)value); return; }
			if (value is ulong) { w.WriteNumberValue((ulong)value); return; }
			if (value is Enum) { w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
			if (value is IConvertible && IsInteger(value)) { w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
			var dict = value as IDictionary;
			if (dict != null)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry e in dict)
				{
					w.WritePropertyName(Convert.ToString(e.Key, CultureInfo.InvariantCulture));
					Write(w, e.Value);
				}
				w.WriteEndObject();
				return;
			}
			var list = value as IEnumerable;
			if (list != null)
			{
				w.WriteStartArray();
				foreach (object item in list)
					Write(w, item);
				w.WriteEndArray();
				return;
			}
			w.WriteStringValue(value.ToString());
		}

		static bool IsInteger(object v)
		{
			return v is int || v is long || v is short || v is byte || v is sbyte || v is uint || v is ushort;
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var table = new Hashtable();
					foreach (JsonProperty p in e.EnumerateObject())
						table[p.Name] = Read(p.Value);
					return table;
				case JsonValueKind.Array:
					var list = new ArrayList();
					foreach (JsonElement item in e.EnumerateArray())
						list.Add(Read(item));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
