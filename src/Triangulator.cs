using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Splits a simple polygon (no holes, no crossing edges, each vertex once) into triangles by ear
/// clipping.
/// </summary>
public class Triangulator
{
	const float Epsilon = 1e-9f;

	Vector2[] points;

	public Triangulator(Vector2[] points)
	{
		this.points = points;
	}

	/// <summary>
	/// Indices into the points, three per triangle, (points.Length - 2) triangles at most. Every
	/// triangle winds clockwise (x right, y up), which faces a camera looking down +z, whichever
	/// way the polygon itself runs.
	/// </summary>
	public int[] Triangulate()
	{
		var result = new List<int>();
		int n = points.Length;
		if (n < 3) return result.ToArray();

		// +1 for a counterclockwise polygon, -1 for a clockwise one: an ear turns the same way.
		float turn = PriveLio.BMTool.SignedArea(System.Array.ConvertAll(points, p => (Vector3)p)) >= 0f ? 1f : -1f;

		var ring = new List<int>();
		for (int i = 0; i < n; i++) ring.Add(i);

		int k = 0;
		while (ring.Count > 3)
		{
			int count = ring.Count;
			int ear = -1;
			for (int tries = 0; tries < count; tries++)
			{
				int at = (k + tries) % count;
				if (IsEar(ring, at, turn))
				{
					ear = at;
					break;
				}
			}

			if (ear < 0)
			{
				// No proper ear: the rest is degenerate (collinear or touching points). Drop a vertex
				// that adds no area, or else cut the first corner anyway, so the loop always ends.
				ear = 0;
				for (int at = 0; at < count; at++)
				{
					if (Mathf.Abs(Turn(ring, at)) <= Epsilon)
					{
						ear = at;
						break;
					}
				}
				if (Mathf.Abs(Turn(ring, ear)) > Epsilon) AddTriangle(result, ring, ear, turn);
			}
			else
			{
				AddTriangle(result, ring, ear, turn);
			}

			ring.RemoveAt(ear);
			k = ear % ring.Count;
		}
		if (Mathf.Abs(Turn(ring, 1)) > Epsilon) AddTriangle(result, ring, 1, turn);

		return result.ToArray();
	}

	// Cross product of the two edges meeting at ring[at]: positive for a left (counterclockwise)
	// turn.
	float Turn(List<int> ring, int at)
	{
		int count = ring.Count;
		Vector2 a = points[ring[(at + count - 1) % count]];
		Vector2 b = points[ring[at]];
		Vector2 c = points[ring[(at + 1) % count]];
		return Cross(b - a, c - b);
	}

	bool IsEar(List<int> ring, int at, float turn)
	{
		if (Turn(ring, at) * turn <= Epsilon) return false;

		int count = ring.Count;
		int ia = ring[(at + count - 1) % count];
		int ib = ring[at];
		int ic = ring[(at + 1) % count];
		Vector2 a = points[ia];
		Vector2 b = points[ib];
		Vector2 c = points[ic];
		foreach (int ip in ring)
		{
			if (ip == ia || ip == ib || ip == ic) continue;
			Vector2 p = points[ip];
			// A point inside the triangle or on its edges keeps the corner from being cut.
			if (p == a || p == b || p == c) continue;
			if (Cross(b - a, p - a) * turn >= -Epsilon
				&& Cross(c - b, p - b) * turn >= -Epsilon
				&& Cross(a - c, p - c) * turn >= -Epsilon)
				return false;
		}
		return true;
	}

	static void AddTriangle(List<int> result, List<int> ring, int at, float turn)
	{
		int count = ring.Count;
		int ia = ring[(at + count - 1) % count];
		int ib = ring[at];
		int ic = ring[(at + 1) % count];
		result.Add(ia);
		if (turn < 0f)
		{
			result.Add(ib);
			result.Add(ic);
		}
		else
		{
			result.Add(ic);
			result.Add(ib);
		}
	}

	static float Cross(Vector2 u, Vector2 v)
	{
		return u.x * v.y - u.y * v.x;
	}
}
