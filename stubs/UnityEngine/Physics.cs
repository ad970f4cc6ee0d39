// Stands in for the Unity engine's physics queries: Collider, BoxCollider, RaycastHit and Physics.RaycastAll
// against enabled box colliders on active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		internal virtual bool Hit(Ray ray, out float distance, out Vector3 point) { distance = 0; point = Vector3.zero; return false; }
	}

	// The box is center/size in the object's local space (so it scales, turns and moves with the transform).
	public sealed class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		// Slab test in local space; the ray parameter is the same in both spaces for a unit world direction.
		internal override bool Hit(Ray ray, out float distance, out Vector3 point)
		{
			distance = 0; point = Vector3.zero;
			var o = transform.InverseTransformPoint(ray.origin);
			var d = transform.InverseTransformVector(ray.direction);
			var min = center - size * 0.5f;
			var max = center + size * 0.5f;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for (int a = 0; a < 3; a++)
			{
				if (Math.Abs(d[a]) < 1e-9f)
				{
					if (o[a] < min[a] || o[a] > max[a]) return false;
					continue;
				}
				float t1 = (min[a] - o[a]) / d[a], t2 = (max[a] - o[a]) / d[a];
				if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
				tmin = Math.Max(tmin, t1);
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			if (tmax < 0) return false;
			distance = Math.Max(tmin, 0f);
			point = ray.GetPoint(distance);
			return true;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}


	public static class Physics
	{
		// Hits sorted nearest first.
		public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity); }
		public static RaycastHit[] RaycastAll(Ray ray, float distance)
		{
			var hits = new List<RaycastHit>();
			foreach (var go in Runtime.Objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (var c in go.components)
				{
					var col = c as Collider;
					if (col == null || col.destroyed || !col.enabled) continue;
					float d; Vector3 p;
					if (col.Hit(ray, out d, out p) && d <= distance)
						hits.Add(new RaycastHit { collider = col, distance = d });
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}
}
