// Stands in for the Unity engine's rendering types as plain data (nothing is drawn): Camera (orthographic),
// Mesh, Texture, Texture2D, RenderTexture, Material, Shader, Renderer, MeshRenderer, MeshFilter, TextMesh, Font,
// AudioSource (logs what would sound), AudioClip, AudioListener.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	// Orthographic: orthographicSize is half the view height in world units; x grows right, y up.
	public sealed class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 10f;
		public float nearClipPlane = 0.3f, farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
		public Color backgroundColor = Color.black;
		public RenderTexture targetTexture;
		public float fieldOfView = 60f;
		float fixedAspect = -1f;

		public float aspect
		{
			get { return fixedAspect > 0 ? fixedAspect : (float)pixelWidth / Math.Max(1, pixelHeight); }
			set { fixedAspect = value; }
		}
		public void ResetAspect() { fixedAspect = -1f; }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public Rect pixelRect { get { return new Rect(0, 0, pixelWidth, pixelHeight); } }

		public static Camera main
		{
			get
			{
				foreach (var go in Runtime.Objects)
				{
					if (go.destroyed || go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					var c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}
		public static Camera[] allCameras { get { return Array.ConvertAll(FindObjectsOfType(typeof(Camera)), o => (Camera)o); } }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float h = orthographicSize * 2f, w = h * aspect;
			var local = new Vector3((p.x / pixelWidth - 0.5f) * w, (p.y / pixelHeight - 0.5f) * h, p.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float h = orthographicSize * 2f, w = h * aspect;
			var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3((local.x / w + 0.5f) * pixelWidth, (local.y / h + 0.5f) * pixelHeight, local.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z)); }
		public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
		public Ray ScreenPointToRay(Vector3 p)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.forward);
		}
		public void Render() { }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Color[] colors = new Color[0];
		public Color32[] colors32 = new Color32[0];
		public Vector3[] normals = new Vector3[0];
		public Bounds bounds;
		public int vertexCount { get { return vertices.Length; } }
		public void Clear()
		{
			vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; uv2 = new Vector2[0];
			colors = new Color[0]; colors32 = new Color32[0]; normals = new Vector3[0]; bounds = new Bounds();
		}
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (var v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals()
		{
			var n = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				var f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}
		public void Optimize() { }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum RenderTextureFormat { ARGB32, Depth, Default = 7 }

	public class Texture : Object
	{
		protected int w, h;
		public virtual int width { get { return w; } set { w = value; } }
		public virtual int height { get { return h; } set { h = value; } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public int anisoLevel = 1;
	}

	// Keeps width, height and name; pixels are stored only once set.
	public sealed class Texture2D : Texture
	{
		Color[] pixels;
		public TextureFormat format;
		public bool mipmap;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			w = width; h = height; this.format = format; this.mipmap = mipmap;
		}
		public int mipmapCount { get { return 1; } }
		Color[] Store() { if (pixels == null || pixels.Length != w * h) pixels = new Color[Math.Max(0, w * h)]; return pixels; }
		public void SetPixel(int x, int y, Color c)
		{
			if (x < 0 || y < 0 || x >= w || y >= h) return;
			Store()[y * w + x] = c;
		}
		public Color GetPixel(int x, int y)
		{
			if (w <= 0 || h <= 0) return Color.clear;
			x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1);
			return pixels == null ? Color.clear : pixels[y * w + x];
		}
		public Color GetPixelBilinear(float u, float v) { return GetPixel((int)(u * w), (int)(v * h)); }
		public void SetPixels(Color[] colors) { Store(); Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
		public Color[] GetPixels() { return (Color[])Store().Clone(); }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public bool Resize(int width, int height) { w = width; h = height; pixels = null; return true; }
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }
		// Copies nothing: the stand-in renders nothing.
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
		// Reads the size from PNG or JPEG bytes.
		public bool LoadImage(byte[] data)
		{
			int iw, ih;
			if (!ImageSize(data, out iw, out ih)) return false;
			w = iw; h = ih; pixels = null;
			return true;
		}
		internal static bool ImageSize(byte[] d, out int width, out int height)
		{
			width = height = 0;
			if (d == null || d.Length < 24) return false;
			if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF) { i++; continue; }
					int marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						height = (d[i + 5] << 8) | d[i + 6];
						width = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}

	public sealed class RenderTexture : Texture
	{
		public static RenderTexture active;
		public int depth;
		public RenderTextureFormat format;
		public bool useMipMap;
		bool created;
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { w = width; h = height; this.depth = depth; this.format = format; }
		public bool Create() { created = true; return true; }
		public void Release() { created = false; }
		public bool IsCreated() { return created; }
		public static RenderTexture GetTemporary(int width, int height, int depth) { return new RenderTexture(width, height, depth); }
		public static void ReleaseTemporary(RenderTexture t) { }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		public static Shader Find(string name)
		{
			Shader s;
			if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Vector2 mainTextureScale = Vector2.one;
		public Vector2 mainTextureOffset = Vector2.zero;
		public Color color = Color.white;
		public int renderQueue = 2000;
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader; mainTexture = source.mainTexture; mainTextureScale = source.mainTextureScale;
			mainTextureOffset = source.mainTextureOffset; color = source.color; renderQueue = source.renderQueue;
			foreach (var kv in source.props) props[kv.Key] = kv.Value;
		}
		public Material(string contents) { name = contents; }
		public void SetColor(string prop, Color c) { if (prop == "_Color") color = c; else props[prop] = c; }
		public Color GetColor(string prop) { object o; return prop == "_Color" ? color : props.TryGetValue(prop, out o) ? (Color)o : Color.clear; }
		public void SetTexture(string prop, Texture t) { if (prop == "_MainTex") mainTexture = t; else props[prop] = t; }
		public Texture GetTexture(string prop) { object o; return prop == "_MainTex" ? mainTexture : props.TryGetValue(prop, out o) ? (Texture)o : null; }
		public void SetFloat(string prop, float f) { props[prop] = f; }
		public float GetFloat(string prop) { object o; return props.TryGetValue(prop, out o) ? (float)o : 0f; }
		public bool HasProperty(string prop) { return prop == "_Color" || prop == "_MainTex" || props.ContainsKey(prop); }
	}

	// Holds a material of its own from the start, so scene renderers are never without one.
	public class Renderer : Component
	{
		Material shared = new Material((Shader)null) { name = "Default-Material" };
		bool instanced;
		public bool enabled = true;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public bool castShadows, receiveShadows;

		public Material sharedMaterial { get { return shared; } set { shared = value; instanced = false; } }
		// The first read makes this renderer's own copy, as in the engine.
		public Material material
		{
			get
			{
				if (!instanced && shared != null)
				{
					shared = new Material(shared) { name = shared.name + " (Instance)" };
					instanced = true;
				}
				return shared;
			}
			set { shared = value; instanced = true; }
		}
		public Material[] sharedMaterials { get { return shared == null ? new Material[0] : new[] { shared }; } set { sharedMaterial = value.Length > 0 ? value[0] : null; } }
		public Material[] materials { get { var m = material; return m == null ? new Material[0] : new[] { m }; } set { material = value.Length > 0 ? value[0] : null; } }
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		// World-space box around the mesh of this object's MeshFilter (a point when there is none).
		public Bounds bounds
		{
			get
			{
				var mf = GetComponent<MeshFilter>();
				var mesh = mf == null ? null : mf.sharedMesh;
				if (mesh == null) return new Bounds(transform.position, Vector3.zero);
				var lb = mesh.bounds;
				Bounds b = new Bounds(transform.TransformPoint(lb.min), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					var c = new Vector3((i & 1) == 0 ? lb.min.x : lb.max.x, (i & 2) == 0 ? lb.min.y : lb.max.y, (i & 4) == 0 ? lb.min.z : lb.max.z);
					b.Encapsulate(transform.TransformPoint(c));
				}
				return b;
			}
		}
	}
	public sealed class MeshRenderer : Renderer { }

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh;
		// The first read makes this filter's own copy, as in the engine.
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null) sharedMesh = new Mesh();
				else if (!own) sharedMesh = (Mesh)Instantiate(sharedMesh);
				own = true;
				return sharedMesh;
			}
			set { sharedMesh = value; own = true; }
		}
		bool own;
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public sealed class Font : Object { }

	public sealed class TextMesh : Component
	{
		public string text = "";
		public int fontSize;
		public float characterSize = 1f;
		public Color color = Color.white;
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public TextAlignment alignment = TextAlignment.Left;
		public Font font;
	}

	public sealed class AudioClip : Object
	{
		public float length = 1f;
		public int frequency = 44100;
		public int channels = 1;
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}

	// Logs what would sound.
	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		bool playing;
		float startedAt;
		public bool isPlaying
		{
			get { return playing && (loop || clip == null || Time.time < startedAt + clip.length); }
		}
		public float time { get { return playing ? Time.time - startedAt : 0f; } set { startedAt = Time.time - value; } }
		public void Play()
		{
			playing = true; startedAt = Time.time;
			Debug.Log("[Sound] play " + (clip == null ? "(no clip)" : clip.name) + " volume " + volume.ToString("0.##") + (loop ? " loop" : "") + (mute ? " muted" : ""));
		}
		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
		public void PlayOneShot(AudioClip c, float volumeScale)
		{
			Debug.Log("[Sound] play " + (c == null ? "(no clip)" : c.name) + " volume " + (volume * volumeScale).ToString("0.##") + (mute ? " muted" : ""));
		}
		public void Stop()
		{
			if (isPlaying) Debug.Log("[Sound] stop " + (clip == null ? "(no clip)" : clip.name));
			playing = false;
		}
		public void Pause() { playing = false; }
	}
}
