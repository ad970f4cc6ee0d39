// Stands in for the Unity engine's WWW (file:// reads the file; http(s):// reads <ServerPath>/<url path>) and
// AssetBundle (a zip of images: Load(name) gives the entry whose name less its extension is name).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		readonly string address;
		byte[] data;
		string err;
		Texture2D tex;
		AssetBundle bundle;
		readonly int startFrame = Time.frameCount;
		float doneAt = Time.time;

		// The read happens at once; the download counts as done from the next frame on, and one from
		// the picture server only after half a second, so its spinner shows meanwhile.
		public WWW(string url)
		{
			address = url;
			try
			{
				string file;
				var uri = new Uri(url);
				if (uri.IsFile) file = uri.LocalPath;
				else if (uri.Scheme == "http" || uri.Scheme == "https")
				{
					doneAt += 0.5f;
					if (string.IsNullOrEmpty(EngineHost.ServerPath)) { err = "Could not resolve host: " + uri.Host; return; }
					file = Path.Combine(EngineHost.ServerPath, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
				}
				else { err = "Unsupported URL scheme: " + url; return; }
				if (!File.Exists(file)) { err = uri.IsFile ? "Couldn't open file " + file : "404 Not Found"; return; }
				data = File.ReadAllBytes(file);
			}
			catch (Exception e) { err = e.Message; }
		}

		public bool isDone { get { return Time.frameCount > startFrame && Time.time >= doneAt; } }
		public string error { get { return err; } }
		public byte[] bytes { get { return data ?? new byte[0]; } }
		public Texture2D texture
		{
			get
			{
				if (tex == null)
				{
					tex = new Texture2D(2, 2);
					if (data != null && !tex.LoadImage(data)) Debug.LogError("WWW: " + address + " is not an image");
				}
				return tex;
			}
		}
		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && data != null) bundle = AssetBundle.FromZip(data, address);
				return bundle;
			}
		}
		public void Dispose() { data = null; }
	}

	public sealed class AssetBundle : Object
	{
		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
		bool unloaded;

		internal static AssetBundle FromZip(byte[] zip, string source)
		{
			try
			{
				var ab = new AssetBundle { name = Path.GetFileNameWithoutExtension(source) };
				using (var archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
					foreach (var e in archive.Entries)
					{
						if (e.FullName.EndsWith("/")) continue;
						using (var s = e.Open())
						using (var m = new MemoryStream())
						{
							s.CopyTo(m);
							ab.entries[Path.GetFileNameWithoutExtension(e.Name)] = m.ToArray();
						}
					}
				return ab;
			}
			catch (Exception e)
			{
				Debug.LogError("AssetBundle: " + source + " is not a bundle (" + e.Message + ")");
				return null;
			}
		}

		public Object Load(string name) { return Load(name, typeof(Object)); }
		public Object Load(string name, Type type)
		{
			byte[] d;
			if (unloaded || !entries.TryGetValue(name, out d)) return null;
			Object o;
			var t = new Texture2D(2, 2) { name = name };
			if (t.LoadImage(d)) o = t;
			else o = new TextAsset(d) { name = name };
			return type.IsInstanceOfType(o) ? o : null;
		}
		public void Unload(bool unloadAllLoadedObjects) { unloaded = true; entries.Clear(); }
	}
}
