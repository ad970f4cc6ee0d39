// Stands in for the MiniJSON helper (PriveLio.MiniJSON) by handing on to System.Text.Json, and for
// the MiniJSON namespace that only a `using` line names.
using System.Collections;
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
			return JsonSerializer.Serialize(json);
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
