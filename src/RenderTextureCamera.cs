using UnityEngine;

/// <summary>
/// Renders its camera's view into a Texture2D (PieceCooker bakes the piece sheet and the grid
/// lines with it). The camera draws into a render target of width x height, which is then read
/// back into the texture.
/// </summary>
[RequireComponent(typeof(Camera))]
public class RenderTextureCamera : MonoBehaviour
{
	public int width = 512;
	public int height = 512;
	public bool useMipMap = false;

	RenderTexture target;

	/// <summary>
	/// Renders the camera and copies the picture into tex. A missing texture, or one of another
	/// size, is replaced by a new one of width x height. The texture is named after this object as
	/// a rendered picture.
	/// </summary>
	public void BuildTexture2D(ref Texture2D tex)
	{
		if (target != null && (target.width != width || target.height != height || target.useMipMap != useMipMap))
			Clear();
		if (target == null)
		{
			target = new RenderTexture(width, height, 24);
			target.useMipMap = useMipMap;
			target.Create();
		}

		if (tex == null || tex.width != width || tex.height != height)
			tex = new Texture2D(width, height, TextureFormat.ARGB32, useMipMap);

		Camera cam = GetComponent<Camera>();
		RenderTexture lastActive = RenderTexture.active;
		cam.targetTexture = target;
		cam.Render();
		RenderTexture.active = target;
		tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		tex.Apply();
		RenderTexture.active = lastActive;
		cam.targetTexture = null;

		tex.name = "Rendered by " + gameObject.name + " " + width + "x" + height;
	}

	/// <summary>
	/// Frees the render target; the next BuildTexture2D makes a new one.
	/// </summary>
	public void Clear()
	{
		if (target == null) return;
		target.Release();
		Object.Destroy(target);
		target = null;
	}
}
