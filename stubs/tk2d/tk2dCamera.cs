// Stands in for 2D Toolkit's tk2dCamera: reports the world area the camera on the same object sees.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	// The world rectangle seen by the orthographic Camera on this object, centred on the camera:
	// x = -size * aspect, y = -size, width = 2 * size * aspect, height = 2 * size.
	public Rect ScreenExtents
	{
		get
		{
			Camera cam = GetComponent<Camera>();
			if (cam == null)
				return new Rect(0f, 0f, 0f, 0f);
			float size = cam.orthographicSize;
			float aspect = cam.aspect;
			return new Rect(-size * aspect, -size, 2f * size * aspect, 2f * size);
		}
	}
}
