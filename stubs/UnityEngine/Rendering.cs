// Stands in for the Unity engine's rendering types as plain data (nothing is drawn): Camera (orthographic),
// Mesh, Texture, Texture2D, RenderTexture, Material, Shader, Renderer, MeshRenderer, MeshFilter, TextMesh,
// AudioSource (logs what would sound), AudioClip.
using System;
using System.Collections.Generic;

namespace UnityEngine
{

	// Orthographic: orthographicSize is half the view height in world units; x grows right, y up.
	public sealed class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 10f;
		public float nearClipPlane = 0.3f;
		public RenderTexture targetTexture;
		float fixedAspect = -1f;

		public float aspect
		{
			get { return fixedAspect > 0 ? fixedAspect : (float)pixelWidth / Math.Max(1, pixelHeight); }
			set { fixedAspect = value; }
		}
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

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

		/// <summary>
		/// The orthographic flag is never read: the conversion is orthographic even when it is
		/// false, unlike Unity, which then projects in perspective.
		/// </summary>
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
		public Color[] colors = new Color[0];
		public Bounds bounds;
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (var v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>
		/// Empty here, whereas Unity computes vertex normals from the triangles.
		/// </summary>
		public void RecalculateNormals() { }
	}

	public enum TextureFormat { ARGB32 = 5 }

	public class Texture : Object
	{
		protected int w, h;
		public virtual int width { get { return w; } set { w = value; } }
		public virtual int height { get { return h; } set { h = value; } }
	}

	// Keeps width, height and name; pixels are not kept (nothing is drawn).
	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			w = width; h = height;
		}
		public void SetPixel(int x, int y, Color c) { }
		public void Apply() { }
		// Copies nothing: the stand-in renders nothing.
		public void ReadPixels(Rect source, int destX, int destY) { }
		// Reads the size from PNG or JPEG bytes.
		public bool LoadImage(byte[] data)
		{
			int iw, ih;
			if (!ImageSize(data, out iw, out ih)) return false;
			w = iw; h = ih;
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
		public bool useMipMap;
		public RenderTexture(int width, int height, int depth) { w = width; h = height; }
		public bool Create() { return true; }
		public void Release() { }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		/// <summary>
		/// Any name gives a shader, made once and cached by name, unlike Unity, which returns null
		/// for a shader it does not have.
		/// </summary>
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
		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader; mainTexture = source.mainTexture; mainTextureScale = source.mainTextureScale;
			mainTextureOffset = source.mainTextureOffset; color = source.color;
		}
	}

	// Holds a material of its own from the start, so scene renderers are never without one.
	public class Renderer : Component
	{
		Material shared = new Material((Shader)null) { name = "Default-Material" };
		bool instanced;
		public bool enabled = true;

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
			// The copy comes from Instantiate's member-by-member clone, so it shares the vertex,
			// triangle, uv and color arrays with the original until one is assigned anew, whereas
			// Unity gives the instance data of its own.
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

	public sealed class TextMesh : Component
	{
		public string text = "";
		public int fontSize;
	}

	public sealed class AudioClip : Object
	{
	}


	// Logs what would sound.
	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		bool playing;
		/// <summary>
		/// Stays true after Play until Stop, even without loop, unlike Unity, where it turns false
		/// once a non-looping clip has played to its end.
		/// </summary>
		public bool isPlaying
		{
			get { return playing; }
		}
		public void Play()
		{
			playing = true;
			Debug.Log("[Sound] play " + (clip == null ? "(no clip)" : clip.name) + " volume " + volume.ToString("0.##") + (loop ? " loop" : ""));
		}
		public void Stop()
		{
			if (isPlaying) Debug.Log("[Sound] stop " + (clip == null ? "(no clip)" : clip.name));
			playing = false;
		}
	}
}
