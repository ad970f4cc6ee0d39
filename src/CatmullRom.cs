using UnityEngine;

/// <summary>
/// Uniform Catmull-Rom spline through a row of points.
/// </summary>
public static class CatmullRom
{
	/// <summary>
	/// dst runs through every point of src: each stretch between two neighbouring points gets
	/// samples points (the stretch's start and samples - 1 between it and the next point), and the
	/// last point of src ends it, so dst holds (src.Length - 1) * samples + 1 points and starts and
	/// ends exactly where src does. The end points are repeated as their own outer neighbours.
	/// </summary>
	public static void Interpolate(Vector2[] src, out Vector2[] dst, int samples)
	{
		int n = src.Length;
		dst = new Vector2[(n - 1) * samples + 1];
		int k = 0;
		for (int i = 0; i < n - 1; i++)
		{
			Vector2 p0 = src[i > 0 ? i - 1 : 0];
			Vector2 p1 = src[i];
			Vector2 p2 = src[i + 1];
			Vector2 p3 = src[i + 2 < n ? i + 2 : n - 1];
			for (int s = 0; s < samples; s++)
			{
				dst[k++] = Point(p0, p1, p2, p3, (float)s / samples);
			}
		}
		dst[k] = src[n - 1];
	}

	static Vector2 Point(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
	{
		float t2 = t * t;
		float t3 = t2 * t;
		return 0.5f * (2f * p1
			+ (p2 - p0) * t
			+ (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2
			+ (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}
}
