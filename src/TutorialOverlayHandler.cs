using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// The first puzzle's instructions, shown over PlayScene by Scene.ShowOverlay("TutorialOverlay").
/// "CloseOverlayAnimation" (sent when the player first joins or places a piece) shrinks the
/// instructions away and then deactivates the overlay, which closes it.
/// </summary>
public class TutorialOverlayHandler : MonoBehaviour, IHandlerBase, IGameScene
{
	// The instructions (hand and message) that animate out.
	public GameObject guide;

	const float closeTime = 0.3f;

	bool closing;

	#region IHandlerBase implementation
	public void DoDataExchange()
	{
	}
	#endregion

	#region IGameScene implementation
	public void OnEnterScene(object param)
	{
		closing = false;
		HOTween.Kill(guide.transform);
		guide.SetActive(true);
	}

	public void OnLeaveScene()
	{
	}
	#endregion

	/// <summary>
	/// Shrinks the instructions to nothing, then deactivates the overlay. Later calls while it is
	/// closing do nothing.
	/// </summary>
	public void CloseOverlayAnimation()
	{
		if (closing) return;
		closing = true;
		HOTween.To(guide.transform, closeTime, new TweenParms()
			.Prop("localScale", Vector3.zero)
			.Ease(EaseType.EaseInBack)
			.OnComplete(delegate() {
				guide.SetActive(false);
				gameObject.SetActive(false);
			}));
	}
}
