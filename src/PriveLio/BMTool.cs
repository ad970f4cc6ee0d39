using UnityEngine;

namespace PriveLio
{
	/// <summary>
	/// Screen measures and the line-strip mesh used for piece outlines, shadows and grid lines.
	/// </summary>
	public static class BMTool
	{
		/// <summary>
		/// A tablet is a screen whose diagonal is 7 inches or more.
		/// </summary>
		public static bool IsTablet()
		{
			float w = Screen.width;
			float h = Screen.height;
			float inches = Mathf.Sqrt(w * w + h * h) / Screen.dpi;
			return inches >= 7f;
		}

		/// <summary>
		/// World length of px screen pixels for an orthographic camera: its view is
		/// 2 * orthographicSize units over its pixel height.
		/// </summary>
		public static float ConvertPixelToWorldLength(Camera cam, float px)
		{
			return px * cam.orthographicSize * 2f / cam.pixelHeight;
		}

		/// <summary>
		/// World length of mm millimetres on the screen (25.4 mm to the inch, Screen.dpi pixels to
		/// the inch).
		/// </summary>
		public static float ConvertMillimeterToWorldLength(Camera cam, float mm)
		{
			return ConvertPixelToWorldLength(cam, mm * Screen.dpi / 25.4f);
		}

		/// <summary>
		/// A strip of quads along path, width wide. Each path point i gets two vertices: 2*i on the
		/// outer side and 2*i+1 on the inner side (uv.y 0 and 1, uv.x the distance along the path
		/// from 0 to uvRepeat), white vertex colors, and each stretch between two points one quad.
		/// closed: the path is a loop (its last point may repeat the first), so the joins at the
		/// ends bend toward the other end and the inner side is the loop's interior. flip is unused
		/// (every caller passes false). Joins are mitred so the strip keeps its width around corners.
		/// </summary>
		public static Mesh CreateLineMesh(Vector3[] path, float width, int uvRepeat, bool flip, bool closed, LineOffset offset)
		{
			int n = path.Length;
			var vertices = new Vector3[n * 2];
			var uv = new Vector2[n * 2];
			var colors = new Color[n * 2];

			// The inner side is to the right of the direction of travel, except on a
			// counterclockwise loop, whose interior is on the left.
			float side = -1f;
			if (closed && SignedArea(path) > 0f) side = 1f;

			float total = 0f;
			for (int i = 1; i < n; i++) total += (path[i] - path[i - 1]).magnitude;

			float along = 0f;
			for (int i = 0; i < n; i++)
			{
				if (i > 0) along += (path[i] - path[i - 1]).magnitude;

				Vector3 dirIn = DirectionTo(path, i, -1, closed);
				Vector3 dirOut = DirectionTo(path, i, 1, closed);
				if (dirIn == Vector3.zero) dirIn = dirOut;
				if (dirOut == Vector3.zero) dirOut = dirIn;

				Vector3 tangent = (dirIn + dirOut).normalized;
				if (tangent == Vector3.zero) tangent = dirOut;
				Vector3 inward = Vector3Ext.RotateZ(tangent, 90f * side);

				// Mitre: at a corner the offset grows by 1/cos of half the turn, capped at 3.
				Vector3 segInward = Vector3Ext.RotateZ(dirOut, 90f * side);
				float cos = Vector3.Dot(inward, segInward);
				float miter = cos > 1f / 3f ? 1f / cos : 3f;

				Vector3 outer, inner;
				if (offset == LineOffset.Inner)
				{
					outer = path[i];
					inner = path[i] + inward * (width * miter);
				}
				else
				{
					outer = path[i] - inward * (width * 0.5f * miter);
					inner = path[i] + inward * (width * 0.5f * miter);
				}

				float u = total > 0f ? along / total * uvRepeat : 0f;
				vertices[i * 2] = outer;
				vertices[i * 2 + 1] = inner;
				uv[i * 2] = new Vector2(u, 0f);
				uv[i * 2 + 1] = new Vector2(u, 1f);
				colors[i * 2] = Color.white;
				colors[i * 2 + 1] = Color.white;
			}

			// A loop whose last point does not repeat the first needs one more quad to close it.
			bool wrap = closed && n > 2 && path[n - 1] != path[0];
			int quads = n > 1 ? n - 1 : 0;
			if (wrap) quads++;
			var triangles = new int[quads * 6];
			for (int q = 0; q < quads; q++)
			{
				int a = q * 2;
				int c = ((q + 1) % n) * 2;
				// a/a+1 and c/c+1 are the outer/inner pairs of the two ends of this stretch.
				triangles[q * 6 + 0] = a;
				triangles[q * 6 + 1] = c;
				triangles[q * 6 + 2] = a + 1;
				triangles[q * 6 + 3] = a + 1;
				triangles[q * 6 + 4] = c;
				triangles[q * 6 + 5] = c + 1;
			}

			var mesh = new Mesh();
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.colors = colors;
			mesh.triangles = triangles;
			mesh.RecalculateBounds();
			return mesh;
		}

		/// <summary>
		/// Unit direction between point i and the nearest point that differs from it, looking
		/// backward (step -1, the result points toward i) or forward (step 1, pointing away from i).
		/// A loop wraps around; an open path gives zero past its ends.
		/// </summary>
		static Vector3 DirectionTo(Vector3[] path, int i, int step, bool closed)
		{
			int n = path.Length;
			int j = i;
			for (int k = 1; k < n; k++)
			{
				j += step;
				if (closed) j = (j + n) % n;
				else if (j < 0 || j >= n) return Vector3.zero;
				if (path[j] != path[i])
					return step < 0 ? (path[i] - path[j]).normalized : (path[j] - path[i]).normalized;
			}
			return Vector3.zero;
		}

		// Positive when the points run counterclockwise (x right, y up).
		public static float SignedArea(Vector3[] path)
		{
			float area = 0f;
			for (int i = 0; i < path.Length; i++)
			{
				Vector3 a = path[i];
				Vector3 b = path[(i + 1) % path.Length];
				area += a.x * b.y - b.x * a.y;
			}
			return area * 0.5f;
		}
	}
}
