using UnityEngine;
using Holoville.HOTween;

namespace PriveLio
{
	// Small animation helpers on GameObject and Transform, run on HOTween or on the frame loop.
	public static class GameObjectExt
	{
		// Spins the object (clockwise) at degreesPerSecond for `seconds` seconds, or on and on while
		// loop is set, until HOTween.Kill(target.transform).
		public static void Round(GameObject target, int seconds, float degreesPerSecond, bool loop)
		{
			HOTween.Kill(target.transform);
			RoundStep(target.transform, seconds, seconds, degreesPerSecond, loop);
		}

		static void RoundStep(Transform t, int left, int seconds, float degreesPerSecond, bool loop)
		{
			if (t == null)
				return;
			if (left <= 0)
			{
				if (!loop || seconds <= 0)
					return;
				left = seconds;
			}
			Vector3 euler = t.localEulerAngles;
			euler.z -= degreesPerSecond;
			HOTween.To(t, 1f, new TweenParms().Prop("localRotation", euler).Ease(EaseType.Linear)
				.OnComplete(() => RoundStep(t, left - 1, seconds, degreesPerSecond, loop)));
		}

		// Fades the object's own renderer from transparent to `alpha` over `duration` seconds.
		public static void FadeIn(GameObject target, float duration, float alpha)
		{
			Fade(target.renderer, duration, alpha);
		}

		// FadeIn for the object and every active object under it.
		public static void FadeInRecursively(this GameObject target, float duration, float alpha)
		{
			foreach (Renderer r in target.GetComponentsInChildren<Renderer>())
				Fade(r, duration, alpha);
		}

		static void Fade(Renderer r, float duration, float alpha)
		{
			if (r == null || r.material == null)
				return;
			Material m = r.material;
			HOTween.Kill(m);
			Color c = m.color;
			c.a = 0f;
			m.color = c;
			c.a = alpha;
			HOTween.To(m, duration, new TweenParms().Prop("color", c));
		}

		// Shows and hides the object's renderers in turn, every `interval` seconds, while it is active.
		public static void Blink(this GameObject target, float interval)
		{
			Blinker b = target.GetComponent<Blinker>();
			if (b == null)
				b = target.AddComponent<Blinker>();
			b.interval = interval;
		}

		public static void SlideLocal(this GameObject target, Vector3 to, float duration, EaseType ease, float delay)
		{
			HOTween.To(target.transform, duration, new TweenParms().Prop("localPosition", to).Ease(ease).Delay(delay));
		}

		public static void SetLocalPositionX(this Transform t, float x)
		{
			Vector3 p = t.localPosition;
			t.localPosition = new Vector3(x, p.y, p.z);
		}

		public static void SetLocalPositionY(this Transform t, float y)
		{
			Vector3 p = t.localPosition;
			t.localPosition = new Vector3(p.x, y, p.z);
		}

		public static void SetLocalPositionZ(this Transform t, float z)
		{
			Vector3 p = t.localPosition;
			t.localPosition = new Vector3(p.x, p.y, z);
		}
	}

	// Blink's timer: toggles the renderers under its object; shows them again when the object goes inactive.
	internal class Blinker : MonoBehaviour
	{
		public float interval = 0.5f;
		float elapsed;
		bool hidden;

		void Update()
		{
			elapsed += Time.deltaTime;
			if (interval <= 0f || elapsed < interval)
				return;
			elapsed -= interval;
			SetShown(hidden);
		}

		void OnDisable()
		{
			elapsed = 0f;
			if (hidden)
				SetShown(true);
		}

		void SetShown(bool shown)
		{
			hidden = !shown;
			foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
				r.enabled = shown;
		}
	}
}
