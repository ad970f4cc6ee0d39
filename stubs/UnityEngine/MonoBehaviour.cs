// Stands in for the Unity engine's MonoBehaviour with its life cycle (Awake, OnEnable, Start, Update,
// OnDisable) and coroutines (null, WaitForSeconds, nested IEnumerator/Coroutine, WWW), plus the
// frame loop, end-of-frame Destroy and message lookup that drive them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Runtime.StartCoroutine(this, routine); }
		public void StopAllCoroutines() { Runtime.StopCoroutines(this, c => true); }
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool done;
		internal object wait;
		internal int waitFrame;
		internal float waitUntil;
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// The world's bookkeeping: objects, life-cycle calls, coroutines, pending destroys.
	internal static class Runtime
	{
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		internal static int frame;

		internal static void Reset()
		{
			foreach (var go in Objects)
			{
				go.destroyed = true;
				foreach (var c in go.components) c.destroyed = true;
			}
			Objects.Clear();
			foreach (var c in coroutines) c.done = true;
			coroutines.Clear();
			pendingDestroy.Clear();
			frame = 0;
		}

		// ---- reflection helpers ----
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		internal static MethodInfo FindMethod(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!methods.TryGetValue(type, out byName)) methods[type] = byName = new Dictionary<string, MethodInfo>();
			MethodInfo found;
			if (byName.TryGetValue(name, out found)) return found;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					{
						if (found == null || m.GetParameters().Length < found.GetParameters().Length) found = m;
					}
			byName[name] = found;
			return found;
		}

		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		// A type by its short or full name (the game and the stand-ins are one assembly).
		internal static Type FindType(string name)
		{
			Type t;
			if (types.TryGetValue(name, out t)) return t;
			foreach (var x in typeof(Runtime).Assembly.GetTypes())
				if ((x.Name == name || x.FullName == name) && !x.IsNested) { t = x; break; }
			types[name] = t;
			return t;
		}

		internal static object ConvertArg(object value, Type to)
		{
			if (value == null || to.IsInstanceOfType(value)) return value;
			try
			{
				if (to.IsEnum) return value is string ? Enum.Parse(to, (string)value) : Enum.ToObject(to, value);
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(to))
					return Convert.ChangeType(value, to, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception) { }
			return value;
		}

		internal static object Invoke(object target, MethodInfo m, object[] args)
		{
			try
			{
				var r = m.Invoke(target, args);
				var e = r as IEnumerator;
				if (e != null && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, e);
				return r;
			}
			catch (TargetInvocationException ex) { LogException(ex.InnerException ?? ex); }
			return null;
		}
		internal static void Call(MonoBehaviour mb, string name)
		{
			var m = FindMethod(mb.GetType(), name);
			if (m != null && m.GetParameters().Length == 0) Invoke(mb, m, null);
		}
		internal static void LogException(Exception e)
		{
			Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		// ---- life cycle ----
		internal static void Activate(MonoBehaviour mb)
		{
			if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
			if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
		}
		internal static void EnabledChanged(MonoBehaviour mb, bool on)
		{
			if (!mb.awoken) { Activate(mb); return; }
			Call(mb, on ? "OnEnable" : "OnDisable");
		}
		static void Deactivate(MonoBehaviour mb)
		{
			if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
			StopCoroutines(mb, c => true);
		}
		// go and the objects under it (only the active ones when activeOnly: the subtree whose
		// active-in-hierarchy state changed with go).
		static List<GameObject> Subtree(GameObject go, bool activeOnly)
		{
			var list = new List<GameObject>();
			var stack = new Stack<GameObject>();
			stack.Push(go);
			while (stack.Count > 0)
			{
				var g = stack.Pop();
				list.Add(g);
				for (int i = g.transform.children.Count - 1; i >= 0; i--)
				{
					var c = g.transform.children[i].gameObject;
					if (c.activeSelf || !activeOnly) stack.Push(c);
				}
			}
			return list;
		}
		internal static void HierarchyActiveChanged(GameObject go, bool active)
		{
			foreach (var g in Subtree(go, true))
				foreach (var c in g.components.ToArray())
				{
					var mb = c as MonoBehaviour;
					if (mb == null || mb.destroyed) continue;
					if (active) { if (g.activeInHierarchy) Activate(mb); }
					else Deactivate(mb);
				}
		}

		internal static void QueueDestroy(Object obj, float when) { pendingDestroy.Add(new KeyValuePair<Object, float>(obj, when)); }
		/// <summary>
		/// Destroying gives enabled, awoken behaviours on active objects OnDisable and stops their
		/// coroutines, but OnDestroy is never called here, unlike Unity, which sends OnDestroy to
		/// each destroyed behaviour that has been awoken.
		/// </summary>
		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			var go = obj as GameObject;
			if (go != null)
			{
				var all = Subtree(go, false);
				foreach (var g in all)
				{
					bool on = g.activeInHierarchy;
					foreach (var c in g.components.ToArray())
					{
						var mb = c as MonoBehaviour;
						if (mb == null || mb.destroyed) continue;
						if (on) Deactivate(mb); else StopCoroutines(mb, x => true);
					}
				}
				go.transform.DetachForDestroy();
				foreach (var g in all)
				{
					g.destroyed = true;
					foreach (var c in g.components) c.destroyed = true;
					Objects.Remove(g);
				}
				return;
			}
			var comp = obj as Component;
			if (comp != null)
			{
				if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
				var mb = comp as MonoBehaviour;
				if (mb != null)
				{
					if (mb.gameObject.activeInHierarchy) Deactivate(mb); else StopCoroutines(mb, x => true);
				}
				comp.destroyed = true;
				comp.gameObject.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(co);
			Step(co);
			return co;
		}
		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				bool more;
				try { more = co.routine.MoveNext(); }
				catch (Exception e) { LogException(e); more = false; }
				if (co.done) return;
				if (!more) { Finish(co); return; }
				object y = co.routine.Current;
				if (y is IEnumerator) y = StartCoroutine(co.owner, (IEnumerator)y);
				co.wait = y;
				co.waitFrame = frame;
				if (y is WaitForSeconds) co.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
				var nested = y as Coroutine;
				if (nested != null && nested.done) continue;
				return;
			}
		}
		static void Finish(Coroutine co)
		{
			co.done = true;
			coroutines.Remove(co);
			foreach (var w in coroutines.ToArray())
				if (!w.done && w.wait == co) Step(w);
		}
		static bool Ready(Coroutine co)
		{
			var w = co.wait;
			if (w == null) return frame > co.waitFrame;
			if (w is WaitForSeconds) return frame > co.waitFrame && Time.time >= co.waitUntil - 1e-5f;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is WWW) return ((WWW)w).isDone;
			// Any other yield value, an AsyncOperation included, resumes on the next frame,
			// whereas Unity waits until an AsyncOperation has completed.
			return frame > co.waitFrame;
		}
		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (var c in coroutines.ToArray())
				if (c.owner == (object)owner && which(c)) { c.done = true; coroutines.Remove(c); }
		}
		static void RunCoroutines()
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed) { co.done = true; coroutines.Remove(co); continue; }
				if (Ready(co)) Step(co);
			}
		}

		// ---- the frame ----
		static List<MonoBehaviour> LiveBehaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in Objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (var c in go.components)
				{
					var mb = c as MonoBehaviour;
					if (mb != null) list.Add(mb);
				}
			}
			return list;
		}
		static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

		// Starts the awoken behaviours under root that have not started yet.
		internal static void StartUnder(GameObject root)
		{
			foreach (var mb in LiveBehaviours())
			{
				if (!Runs(mb) || !mb.awoken || mb.started) continue;
				Transform t = mb.transform;
				while (t != null && t != root.transform) t = t.parent;
				if (t == null) continue;
				mb.started = true;
				Call(mb, "Start");
			}
		}

		internal static void Frame()
		{
			frame++;
			Time.Advance(EngineHost.FrameTime);
			List<MonoBehaviour> pending;
			do
			{
				pending = LiveBehaviours().FindAll(mb => Runs(mb) && mb.awoken && !mb.started);
				foreach (var mb in pending)
				{
					if (!Runs(mb) || mb.started) continue;
					mb.started = true;
					Call(mb, "Start");
				}
			} while (pending.Count > 0);
			// Update is the only per-frame message here: LateUpdate and FixedUpdate are never
			// called, unlike Unity, which calls FixedUpdate in its physics steps and LateUpdate
			// after all Updates.
			foreach (var mb in LiveBehaviours())
				if (Runs(mb) && mb.started) Call(mb, "Update");
			RunCoroutines();
			EngineHost.RaiseFrame();
			foreach (var p in pendingDestroy.ToArray())
				if (p.Value <= Time.time + 1e-5f) { pendingDestroy.Remove(p); DestroyNow(p.Key); }
			Input.EndFrame();
			if (EngineHost.QuitRequested) Quit();
		}

		// Application.Quit takes effect at the end of the frame: the active objects get OnApplicationQuit,
		// then every object is disabled (OnDisable) and destroyed.
		static void Quit()
		{
			foreach (var go in Objects.ToArray())
				go.SendMessage("OnApplicationQuit", null, SendMessageOptions.DontRequireReceiver);
			foreach (var go in Objects.ToArray())
				if (go.transform.parent == null) DestroyNow(go);
		}
	}
}
