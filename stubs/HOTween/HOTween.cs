// Stands in for the HOTween tween library: a small working tween engine run on the engine's frame loop
// (UnityEngine.EngineHost.OnFrame, advanced by Time.deltaTime). Tweens set public properties or fields
// of their target, found by reflection: float, Vector2, Vector3, Color, and Quaternion (tweened by its
// Euler angles towards a Vector3 Euler end value).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Only `using` lines name these two namespaces.
namespace Holoville.HOTween.Core { }
namespace Holoville.HOTween.Plugins { }

namespace Holoville.HOTween
{
	public enum EaseType
	{
		Linear,
		EaseOutQuad,
		EaseInBack, EaseOutBack
	}

	public static class TweenDelegate
	{
		public delegate void TweenCallback();
	}

	// Settings of a tween, written as a chain: new TweenParms().Prop("localPosition", v).Ease(...).
	public class TweenParms
	{
		internal class PropSpec
		{
			public string name;
			public object endValue;
			public bool isRelative;
		}

		internal readonly List<PropSpec> props = new List<PropSpec>();
		internal EaseType easeType = EaseType.EaseOutQuad;
		internal float overshoot = 1.70158f;
		internal float delay;
		internal TweenDelegate.TweenCallback onComplete;

		public TweenParms Prop(string propName, object endValue) { return Prop(propName, endValue, false); }

		// isRelative: the end value is added to the value the property has when the tween starts.
		public TweenParms Prop(string propName, object endValue, bool isRelative)
		{
			props.Add(new PropSpec { name = propName, endValue = endValue, isRelative = isRelative });
			return this;
		}

		public TweenParms Ease(EaseType ease) { easeType = ease; return this; }

		// overshoot: how far the Back eases go past the end (other eases ignore it).
		public TweenParms Ease(EaseType ease, float overshootOrAmplitude)
		{
			easeType = ease;
			overshoot = overshootOrAmplitude;
			return this;
		}

		public TweenParms Delay(float seconds) { delay = seconds; return this; }

		public TweenParms OnComplete(TweenDelegate.TweenCallback callback) { onComplete = callback; return this; }
		// Ids address tweens in HOTween; nothing here looks tweens up by id, so they are not kept.
		public TweenParms IntId(int value) { return this; }
	}

	public class SequenceParms
	{
		internal TweenDelegate.TweenCallback onComplete;

		// Not kept, as IntId.
		public SequenceParms Id(string value) { return this; }
		public SequenceParms OnComplete(TweenDelegate.TweenCallback callback) { onComplete = callback; return this; }
	}

	// What Tweener and Sequence share: time, play state, completion and its callback.
	public abstract class TweenComponent
	{
		internal float position;                 // seconds played, delay included
		internal TweenDelegate.TweenCallback onComplete;
		bool _complete;
		bool _killed;
		bool _paused;

		// Seconds from start to end, delay included.
		public abstract float fullDuration { get; }

		public void Play() { _paused = false; }
		public void Pause() { _paused = true; }

		// Stops without reaching the end; no callback.
		public void Kill()
		{
			_killed = true;
			HOTween.Remove(this);
		}

		// Jumps to the end and runs the completion callback.
		public void Complete()
		{
			if (_complete || _killed)
				return;
			JumpToEnd();
			Finish();
		}

		// For a coroutine: yields null every frame until the tween has completed (or was killed).
		public IEnumerator WaitForCompletion()
		{
			while (!_complete && !_killed)
				yield return null;
		}

		internal void Advance(float dt)
		{
			if (_complete || _killed || _paused)
				return;
			SetPosition(position + dt);
		}

		internal void SetPosition(float pos)
		{
			if (_complete || _killed)
				return;
			position = pos;
			Render(pos);
			if (pos >= fullDuration)
				Finish();
		}

		void Finish()
		{
			_complete = true;
			HOTween.Remove(this);
			if (onComplete != null)
				onComplete();
		}

		internal bool running { get { return !_complete && !_killed && !_paused; } }

		internal abstract void Render(float pos);
		internal abstract void JumpToEnd();
		internal abstract bool HasTarget(object target);
		internal abstract bool TargetDestroyed();
	}

	public class Tweener : TweenComponent
	{
		class PropTween
		{
			public string name;
			public PropertyInfo property;
			public FieldInfo field;
			public Type type;
			public object endValue;
			public bool isRelative;
			public float[] start;
			public float[] change;
		}

		readonly object _target;
		readonly float _duration;
		readonly float _delay;
		readonly EaseType _ease;
		readonly float _overshoot;
		readonly List<PropTween> _props = new List<PropTween>();
		bool _started;

		internal Tweener(object target, float duration, TweenParms p)
		{
			_target = target;
			_duration = Mathf.Max(0f, duration);
			_delay = Mathf.Max(0f, p.delay);
			_ease = p.easeType;
			_overshoot = p.overshoot;
			onComplete = p.onComplete;
			foreach (TweenParms.PropSpec spec in p.props)
				AddProp(spec);
		}

		public override float fullDuration
		{
			get { return _delay + _duration; }
		}

		void AddProp(TweenParms.PropSpec spec)
		{
			if (_target == null)
				return;
			var pt = new PropTween { name = spec.name, endValue = spec.endValue, isRelative = spec.isRelative };
			Type t = _target.GetType();
			pt.property = t.GetProperty(spec.name, BindingFlags.Public | BindingFlags.Instance);
			if (pt.property != null && pt.property.CanRead && pt.property.CanWrite)
				pt.type = pt.property.PropertyType;
			else
			{
				pt.property = null;
				pt.field = t.GetField(spec.name, BindingFlags.Public | BindingFlags.Instance);
				if (pt.field != null)
					pt.type = pt.field.FieldType;
			}
			if (pt.type == null || !Supported(pt.type))
			{
				Debug.LogWarning("HOTween: " + t.Name + " has no tweenable property " + spec.name);
				return;
			}
			_props.Add(pt);
		}

		static bool Supported(Type t)
		{
			return t == typeof(float) || t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Color) || t == typeof(Quaternion);
		}

		// Start values are read when the tween starts (after its delay), so a tween placed later in
		// a sequence begins where the earlier ones left the target.
		void EnsureStarted()
		{
			if (_started)
				return;
			_started = true;
			foreach (PropTween pt in _props)
			{
				pt.start = ToFloats(pt.type, Get(pt));
				float[] end = ToFloats(pt.type, pt.endValue);
				pt.change = new float[pt.start.Length];
				for (int i = 0; i < pt.start.Length; i++)
					pt.change[i] = pt.isRelative ? end[i] : end[i] - pt.start[i];
			}
		}

		internal override void Render(float pos)
		{
			if (pos < _delay)
				return;
			EnsureStarted();
			Apply(_duration <= 0f ? 1f : Mathf.Clamp01((pos - _delay) / _duration));
		}

		internal override void JumpToEnd()
		{
			EnsureStarted();
			Apply(1f);
		}

		void Apply(float fraction)
		{
			float e = EaseCurve.Evaluate(_ease, fraction, _overshoot);
			foreach (PropTween pt in _props)
			{
				var v = new float[pt.start.Length];
				for (int i = 0; i < v.Length; i++)
					v[i] = pt.start[i] + pt.change[i] * e;
				Set(pt, FromFloats(pt.type, v));
			}
		}

		object Get(PropTween pt)
		{
			return pt.property != null ? pt.property.GetValue(_target, null) : pt.field.GetValue(_target);
		}

		void Set(PropTween pt, object value)
		{
			if (pt.property != null)
				pt.property.SetValue(_target, value, null);
			else
				pt.field.SetValue(_target, value);
		}

		// Values as float components; a rotation is its Euler angles.
		static float[] ToFloats(Type type, object value)
		{
			if (value is float) return new[] { (float)value };
			if (value is Vector2) { var v = (Vector2)value; return type == typeof(Vector2) ? new[] { v.x, v.y } : new[] { v.x, v.y, 0f }; }
			if (value is Vector3) { var v = (Vector3)value; return type == typeof(Vector2) ? new[] { v.x, v.y } : new[] { v.x, v.y, v.z }; }
			if (value is Quaternion) { var v = ((Quaternion)value).eulerAngles; return new[] { v.x, v.y, v.z }; }
			if (value is Color) { var c = (Color)value; return new[] { c.r, c.g, c.b, c.a }; }
			throw new ArgumentException("HOTween: cannot tween to a " + (value == null ? "null" : value.GetType().Name));
		}

		static object FromFloats(Type type, float[] v)
		{
			if (type == typeof(float)) return v[0];
			if (type == typeof(Vector2)) return new Vector2(v[0], v[1]);
			if (type == typeof(Vector3)) return new Vector3(v[0], v[1], v[2]);
			if (type == typeof(Quaternion)) return Quaternion.Euler(new Vector3(v[0], v[1], v[2]));
			return new Color(v[0], v[1], v[2], v[3]);
		}

		internal override bool HasTarget(object target)
		{
			return target != null && ReferenceEquals(_target, target);
		}

		internal override bool TargetDestroyed()
		{
			var uo = _target as UnityEngine.Object;
			return !ReferenceEquals(uo, null) && uo == null;
		}
	}

	// Tweens played on one time line: Append puts one after what is there, Insert at a given time.
	// A new sequence waits for Play().
	public class Sequence : TweenComponent
	{
		class Item
		{
			public float at;
			public TweenComponent tween;
		}

		readonly List<Item> _items = new List<Item>();
		float _length;

		public Sequence(SequenceParms p)
		{
			onComplete = p.onComplete;
			Pause();
			HOTween.Add(this);
		}

		public override float fullDuration { get { return _length; } }

		public float Append(TweenComponent tween) { return Insert(_length, tween); }

		public float Insert(float time, TweenComponent tween)
		{
			if (tween == null)
				return _length;
			HOTween.Remove(tween);
			tween.Play();
			_items.Add(new Item { at = time, tween = tween });
			_length = Mathf.Max(_length, time + tween.fullDuration);
			return _length;
		}

		internal override void Render(float pos)
		{
			foreach (Item it in _items)
				if (pos >= it.at)
					it.tween.SetPosition(pos - it.at);
		}

		internal override void JumpToEnd()
		{
			var ordered = new List<Item>(_items);
			ordered.Sort((a, b) => a.at.CompareTo(b.at));
			foreach (Item it in ordered)
				it.tween.Complete();
		}

		internal override bool HasTarget(object target)
		{
			foreach (Item it in _items)
				if (it.tween.HasTarget(target))
					return true;
			return false;
		}

		internal override bool TargetDestroyed()
		{
			foreach (Item it in _items)
				if (it.tween.TargetDestroyed())
					return true;
			return false;
		}
	}

	public static class HOTween
	{
		static readonly List<TweenComponent> running = new List<TweenComponent>();

		// EngineHost.Start leaves OnFrame as it is, so one subscription lasts across restarts.
		static HOTween() { EngineHost.OnFrame += Update; }

		public static Tweener To(object target, float duration, string propName, object endValue)
		{
			return To(target, duration, new TweenParms().Prop(propName, endValue));
		}

		// Starts at once; the target's values move on each frame.
		public static Tweener To(object target, float duration, TweenParms parms)
		{
			var tw = new Tweener(target, duration, parms ?? new TweenParms());
			Add(tw);
			return tw;
		}

		// Every tween on the target (sequences holding one included) jumps to its end and runs its
		// callbacks.
		public static void Complete(object target)
		{
			foreach (TweenComponent c in running.ToArray())
				if (c.HasTarget(target))
					c.Complete();
		}

		// Every tween on the target stops where it is, without callbacks.
		public static void Kill(object target)
		{
			foreach (TweenComponent c in running.ToArray())
				if (c.HasTarget(target))
					c.Kill();
		}

		// True while a playing tween (in its delay or moving) has this target.
		public static bool IsTweening(object target)
		{
			foreach (TweenComponent c in running)
				if (c.running && c.HasTarget(target))
					return true;
			return false;
		}

		internal static void Add(TweenComponent c)
		{
			if (!running.Contains(c))
				running.Add(c);
		}

		internal static void Remove(TweenComponent c)
		{
			running.Remove(c);
		}

		static void Update()
		{
			float dt = Time.deltaTime;
			foreach (TweenComponent c in running.ToArray())
			{
				if (c.TargetDestroyed())
				{
					c.Kill();
					continue;
				}
				c.Advance(dt);
			}
		}
	}

	// The easing curves: t from 0 to 1 in, eased 0 to 1 out.
	static class EaseCurve
	{
		public static float Evaluate(EaseType ease, float t, float s)
		{
			switch (ease)
			{
				case EaseType.Linear: return t;
				case EaseType.EaseOutQuad: return -t * (t - 2f);
				case EaseType.EaseInBack: return t * t * ((s + 1f) * t - s);
				case EaseType.EaseOutBack: { float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
			}
			return t;
		}
	}
}
