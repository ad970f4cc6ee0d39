// Stands in for the Unity engine's physics queries: Collider, BoxCollider, RaycastHit and Physics.RaycastAll/Raycast
// against enabled box colliders on active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		internal virtual bool Hit(Ray ray, out float distance, out Vector3 point) { distance = 0; point = Vector3.zero; return false; }
	}

	// The box is center/size in the object's local space (so it scales, turns and moves with the transform).
	public sealed class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					var c = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
					b.Encapsulate(transform.TransformPoint(c));
				}
				return b;
			}
		}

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
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Rigidbody rigidbody { get { return collider == null ? null : collider.GetComponent<Rigidbody>(); } }
	}

	public sealed class Rigidbody : Component
	{
		public bool isKinematic;
		public bool useGravity = true;
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		// Hits sorted nearest first.
		public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity); }
		public static RaycastHit[] RaycastAll(Ray ray, float distance) { return RaycastAll(ray, distance, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			foreach (var go in Runtime.Objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (layerMask != DefaultRaycastLayers && ((1 << go.layer) & layerMask) == 0) continue;
				foreach (var c in go.components)
				{
					var col = c as Collider;
					if (col == null || col.destroyed || !col.enabled) continue;
					float d; Vector3 p;
					if (col.Hit(ray, out d, out p) && d <= distance)
						hits.Add(new RaycastHit { collider = col, distance = d, point = p, normal = -ray.direction });
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance) { return RaycastAll(new Ray(origin, direction), distance); }
		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance)
		{
			var all = RaycastAll(ray, distance);
			hit = all.Length > 0 ? all[0] : new RaycastHit();
			return all.Length > 0;
		}
		public static bool Raycast(Ray ray, float distance) { RaycastHit h; return Raycast(ray, out h, distance); }
	}
}
