// Stands in for the Unity engine's Component, Behaviour and Transform (parent/children, local and world position, rotation, scale).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Ties each component to its GameObject and builds a Transform tree in which world position,
	/// rotation and scale are composed from local values up the parent chain, while reparenting an
	/// object or enabling a behaviour reports any activation change to Runtime.
	/// </summary>
	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } internal set { go = value; } }
		public Transform transform { get { return go == null ? null : go.transform; } }
		public override string name { get { return go == null ? base.name : go.name; } set { if (go != null) go.name = value; else base.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		// Unity 4 shortcuts.
		public Renderer renderer { get { return go.GetComponent<Renderer>(); } }
		public Camera camera { get { return go.GetComponent<Camera>(); } }

		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return go.GetComponentsInChildren<T>(includeInactive); }

	}

	public class Behaviour : Component
	{
		bool on = true;
		// A MonoBehaviour gets OnEnable/OnDisable when this changes on an active object.
		public bool enabled
		{
			get { return on; }
			set
			{
				if (on == value) return;
				on = value;
				var mb = this as MonoBehaviour;
				if (mb != null && go != null && go.activeInHierarchy) Runtime.EnabledChanged(mb, value);
			}
		}
	}


	public sealed class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform par;
		public Vector3 localPosition { get; set; } = Vector3.zero;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		// Unity 4: setting parent keeps the world position, rotation and scale.
		public Transform parent { get { return par; } set { SetParent(value, true); } }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == par) return;
			bool was = gameObject.activeInHierarchy;
			Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
			if (par != null) par.children.Remove(this);
			par = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				var ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			bool now = gameObject.activeInHierarchy;
			if (was != now) Runtime.HierarchyActiveChanged(gameObject, now);
		}
		internal void DetachForDestroy() { if (par != null) par.children.Remove(this); par = null; }
		static float Div(float a, float b) { return Math.Abs(b) < 1e-12f ? a : a / b; }

		public Transform root { get { var t = this; while (t.par != null) t = t.par; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		// A child by name, or a path "a/b" of child names; inactive children are found too.
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				Transform found = null;
				foreach (var c in t.children)
					if (!c.destroyed && c.gameObject.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public Vector3 position
		{
			get { return par == null ? localPosition : par.TransformPoint(localPosition); }
			set { localPosition = par == null ? value : par.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return par == null ? localRotation : par.rotation * localRotation; }
			set { localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value; }
		}
		public Vector3 lossyScale { get { return par == null ? localScale : Vector3.Scale(par.lossyScale, localScale); } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			var q = localPosition + localRotation * Vector3.Scale(localScale, p);
			return par == null ? q : par.TransformPoint(q);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var q = par == null ? p : par.InverseTransformPoint(p);
			q = Quaternion.Inverse(localRotation) * (q - localPosition);
			return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
		}
		// Scaled vector into local space (position-free), used by the ray test.
		internal Vector3 InverseTransformVector(Vector3 v)
		{
			var q = par == null ? v : par.InverseTransformVector(v);
			q = Quaternion.Inverse(localRotation) * q;
			return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
		}

	}
}
