// Stands in for the Unity engine's Resources (files under EngineHost.ResourcesPath; "Prefabs/<Type>" from the loader)
// and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data;
		public TextAsset() { data = new byte[0]; }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text { get { return Encoding.UTF8.GetString(data); } }
		public override string ToString() { return text; }
	}

	public class AsyncOperation : YieldInstruction
	{
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] textExt = { ".json", ".txt", ".bytes" };
		static readonly string[] imageExt = { ".png", ".jpg", ".jpeg" };
		static readonly string[] soundExt = { ".wav", ".ogg", ".mp3" };

		internal static void ClearCache() { cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		// The same object again until it is unloaded; null when missing or not of the type asked.
		public static Object Load(string path, Type type)
		{
			if (path.StartsWith("Prefabs/"))
			{
				var t = Runtime.FindType(path.Substring("Prefabs/".Length));
				if (t != null && typeof(Component).IsAssignableFrom(t))
				{
					var p = Loader.Prefab(t);
					return type.IsInstanceOfType(p) ? p : null;
				}
			}
			string key = path + "|" + type.FullName;
			Object o;
			if (cache.TryGetValue(key, out o) && !o.destroyed) return o;
			o = LoadFile(path, type);
			if (o != null && type.IsInstanceOfType(o)) { cache[key] = o; return o; }
			return null;
		}

		static string Existing(string path, string[] exts)
		{
			foreach (var e in exts)
			{
				var f = Path.Combine(EngineHost.ResourcesPath, path + e);
				if (File.Exists(f)) return f;
			}
			return null;
		}

		static Object LoadFile(string path, Type type)
		{
			string name = Path.GetFileName(path);
			string f = Existing(path, textExt);
			if (f != null)
			{
				var bytes = File.ReadAllBytes(f);
				if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
				{
					var so = (ScriptableObject)Activator.CreateInstance(type, true);
					so.name = name;
					FillFromJson(so, Encoding.UTF8.GetString(bytes));
					return so;
				}
				return new TextAsset(bytes) { name = name };
			}
			f = Existing(path, imageExt);
			if (f != null)
			{
				int w, h;
				Texture2D.ImageSize(File.ReadAllBytes(f), out w, out h);
				return new Texture2D(w, h) { name = name };
			}
			f = Existing(path, soundExt);
			if (f != null) return new AudioClip { name = name };
			return null;
		}

		// The JSON's members fill the fields of the same name (public or [SerializeField]).
		internal static void FillFromJson(object target, string json)
		{
			var opts = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
			using (var doc = JsonDocument.Parse(json))
			{
				foreach (var prop in doc.RootElement.EnumerateObject())
				{
					var fi = target.GetType().GetField(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (fi == null || fi.IsStatic) continue;
					if (!fi.IsPublic && fi.GetCustomAttribute(typeof(SerializeField)) == null) continue;
					fi.SetValue(target, JsonSerializer.Deserialize(prop.Value.GetRawText(), fi.FieldType, opts));
				}
			}
		}

		public static void UnloadAsset(Object asset)
		{
			foreach (var kv in new List<KeyValuePair<string, Object>>(cache))
				if (ReferenceEquals(kv.Value, asset)) cache.Remove(kv.Key);
		}
		/// <summary>
		/// Only forgets the cache: nothing is destroyed, and a later Load makes a new object even
		/// for an asset still in use, whereas Unity keeps a referenced asset and returns it again.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { cache.Clear(); return new AsyncOperation(); }
	}
}
