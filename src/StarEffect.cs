using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// One star of the result panel: hidden at first and by Reset, then popped in by ShowEffect (it grows from
/// nothing, just past its full size and back, over duration seconds).
/// </summary>
public class StarEffect : MonoBehaviour
{
	public float duration = 0.6f;

	Vector3 shownScale = Vector3.one;
	bool awake;

	// A star is hidden until its effect shows it.
	void Awake()
	{
		RememberScale();
		transform.localScale = Vector3.zero;
	}

	// The scale the star is shown at is the one it was made with.
	void RememberScale()
	{
		if (awake) return;
		awake = true;
		shownScale = transform.localScale;
	}

	/// <summary>
	/// Stops any effect under way and hides the star.
	/// </summary>
	public void Reset()
	{
		RememberScale();
		HOTween.Kill(transform);
		transform.localScale = Vector3.zero;
	}

	/// <summary>
	/// After delay seconds the star pops in; it is fully shown duration seconds later.
	/// </summary>
	public void ShowEffect(float delay)
	{
		Reset();
		HOTween.To(transform, duration, new TweenParms()
			.Prop("localScale", shownScale).Delay(delay).Ease(EaseType.EaseOutBack));
	}
}
