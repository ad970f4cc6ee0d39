// Stands in for the cloud save service (PriveLio.PlaytomicCloud): a key-value store kept as JSON in
// PlaytomicCloud.json in the data folder (Application.persistentDataPath), loaded on first use.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace PriveLio
{
	public static class PlaytomicCloud
	{
		static Hashtable values;
		static string loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath ?? "", "PlaytomicCloud.json"); }
		}

		// True once the store is loaded (it loads on first use, again when the data folder changes).
		public static bool IsLoaded
		{
			get
			{
				EnsureLoaded();
				return values != null;
			}
		}

		// 0 when the key is missing.
		public static int IntForKey(string key)
		{
			EnsureLoaded();
			object v = values[key];
			return v == null ? 0 : Convert.ToInt32(v);
		}

		// null when the key is missing; arrays come back as ArrayList, objects as Hashtable.
		public static object ObjectForKey(string key)
		{
			EnsureLoaded();
			return values[key];
		}

		public static void SetInt(string key, int value)
		{
			EnsureLoaded();
			values[key] = value;
			Save();
		}

		public static void SetObject(string key, object value)
		{
			EnsureLoaded();
			values[key] = value;
			Save();
		}

		static void EnsureLoaded()
		{
			string path = FilePath;
			if (values != null && loadedFrom == path)
				return;
			loadedFrom = path;
			values = null;
			if (File.Exists(path))
				values = MiniJSON.jsonDecode(File.ReadAllText(path)) as Hashtable;
			if (values == null)
				values = new Hashtable();
		}

		static void Save()
		{
			string path = FilePath;
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			File.WriteAllText(path, MiniJSON.jsonEncode(values));
		}
	}
}
