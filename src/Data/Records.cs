using System.Text.Json;
using UnityEngine;

namespace Data
{
	/// <summary>
	/// Keeps each record as JSON under its own PlayerPrefs key. A missing or unreadable entry gives
	/// a new player's record.
	/// </summary>
	static class Records
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		public static T Load<T>(string key) where T : class, new()
		{
			string json = PlayerPrefs.GetString(key, string.Empty);
			if (json == string.Empty)
				return new T();
			try
			{
				return JsonSerializer.Deserialize<T>(json, options) ?? new T();
			}
			catch (JsonException)
			{
				Debug.LogWarning("Bad saved record " + key + ", starting it anew");
				return new T();
			}
		}

		public static void Save(string key, object record)
		{
			PlayerPrefs.SetString(key, JsonSerializer.Serialize(record, record.GetType(), options));
		}
	}
}
