using System.Text.Json;
using UnityEngine;

namespace Data
{
	/// <summary>
	/// Keeps each record as JSON under its own PlayerPrefs key. A missing entry gives a new
	/// player's record.
	/// </summary>
	static class Records
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		public static T Load<T>(string key) where T : class, new()
		{
			string json = PlayerPrefs.GetString(key, string.Empty);
			if (json == string.Empty)
				return new T();
			return JsonSerializer.Deserialize<T>(json, options) ?? new T();
		}

		public static void Save(string key, object record)
		{
			PlayerPrefs.SetString(key, JsonSerializer.Serialize(record, record.GetType(), options));
		}
	}
}
