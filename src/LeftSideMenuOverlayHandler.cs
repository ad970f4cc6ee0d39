using UnityEngine;
using PriveLio;

/// <summary>
/// The side menu laid over every scene once the tutorial is over (Scene.ShowOverlay
/// ("LeftSideMenuOverlay")). The left part holds the options and coming-soon buttons; the play
/// buttons (pause, edge pieces, hint preview, scatter) show only in PlayScene.
/// What it shows follows the messages the scenes and PuzzleCtrl send:
/// - OnChangeScene: a scene was entered. Outside PlayScene the left part shows and the play
///   buttons hide; the options button hides in OptionScene itself.
/// - HideLeftMenu: a puzzle is being set up; in PlayScene the left part stays hidden until the
///   scene is left, except while the puzzle is paused.
/// - HideBtn / ShowBtn: the play buttons hide while the pieces are laid out and scattered, and
///   show when the puzzle is ready.
/// - InactiveRightSideMenu: the result is shown; the play buttons hide.
/// - SetPauseBtn, SetEdgeBtn, SetHintPreviewBtn: the button's on/off picture; while paused only
///   the pause button of the play buttons shows.
/// Its buttons hand each press on and do nothing more.
/// </summary>
public class LeftSideMenuOverlayHandler : MonoBehaviour, IHandlerBase, IGameScene
{
	public GameObject optionBtn;
	public GameObject commingSoonBtn;
	public GameObject pauseBtn;
	public GameObject edgeBtn;
	public GameObject hintPreviewBtn;
	public GameObject scatterBtn;

	// Sprite names of the buttons' on and off pictures (on: paused, edge pieces only, hint shown).
	public const string pauseOnSprite = "btn_pause_on";
	public const string pauseOffSprite = "btn_pause_off";
	public const string edgeOnSprite = "btn_edge_on";
	public const string edgeOffSprite = "btn_edge_off";
	public const string hintPreviewOnSprite = "btn_hint_on";
	public const string hintPreviewOffSprite = "btn_hint_off";

	bool leftHidden;
	bool btnHidden;
	bool paused;

	#region IHandlerBase implementation
	public void DoDataExchange()
	{
		Refresh();
	}
	#endregion

	#region IGameScene implementation
	/// <summary>
	/// Shown over a puzzle that is already under way (a save resumed at launch), the left part
	/// stays hidden as HideLeftMenu would have made it.
	/// </summary>
	public void OnEnterScene(object param)
	{
		leftHidden = InPlayScene();
		btnHidden = false;
		Refresh();
	}

	public void OnLeaveScene()
	{
	}
	#endregion

	#region Messages
	public void OnChangeScene()
	{
		if (!InPlayScene())
		{
			leftHidden = false;
			btnHidden = false;
		}
		Refresh();
	}

	public void HideLeftMenu()
	{
		leftHidden = true;
		Refresh();
	}

	public void HideBtn()
	{
		btnHidden = true;
		Refresh();
	}

	public void ShowBtn()
	{
		btnHidden = false;
		Refresh();
	}

	public void InactiveRightSideMenu()
	{
		HideBtn();
	}

	public void SetPauseBtn(bool on)
	{
		paused = on;
		SetSprite(pauseBtn, on ? pauseOnSprite : pauseOffSprite);
		Refresh();
	}

	public void SetEdgeBtn(bool on)
	{
		SetSprite(edgeBtn, on ? edgeOnSprite : edgeOffSprite);
	}

	public void SetHintPreviewBtn(bool on)
	{
		SetSprite(hintPreviewBtn, on ? hintPreviewOnSprite : hintPreviewOffSprite);
	}
	#endregion

	#region OnClick
	public void OnClickOption()
	{
		PlayButtonSound();
		Scene.ChangeTo("OptionScene");
	}

	public void OnClickCommingSoon()
	{
		PlayButtonSound();
		Scene.ShowPopup("CommingSoonPopup");
	}

	public void OnClickPause()
	{
		PlayButtonSound();
		Scene.SendMessage<PlaySceneHandler>("OnClickPaused");
	}

	public void OnClickHintPreview()
	{
		PlayButtonSound();
		FindPuzzleCtrl().ShowHintPreview();
	}

	public void OnClickEdgePiece()
	{
		PlayButtonSound();
		FindPuzzleCtrl().OnClickEdgePiece();
	}

	/// <summary>
	/// Scatters the pieces the way the puzzle's start does (PuzzleCtrl.FinishStartAnimation):
	/// organized when the option is on (the tablet layout on a tablet), random otherwise.
	/// </summary>
	public void OnClickScatter()
	{
		PuzzleCtrl ctrl = FindPuzzleCtrl();
		if (DataContainer<Data.Root>.Data.options.record.isOrganizedScatter)
		{
			if (BMTool.IsTablet())
				ctrl.OrganizeScatterPieceForTablet();
			else
				ctrl.OrganizeScatterPiece();
		}
		else
		{
			ctrl.ScatterPiece();
		}
	}
	#endregion

	bool InPlayScene()
	{
		return Scene.CurrentSceneName() == "PlayScene";
	}

	void Refresh()
	{
		bool inPlay = InPlayScene();
		bool left = !inPlay || !leftHidden || paused;
		optionBtn.SetActive(left && Scene.CurrentSceneName() != "OptionScene");
		commingSoonBtn.SetActive(left);

		bool play = inPlay && !btnHidden;
		pauseBtn.SetActive(play);
		edgeBtn.SetActive(play && !paused);
		hintPreviewBtn.SetActive(play && !paused);
		scatterBtn.SetActive(play && !paused);
	}

	static void SetSprite(GameObject button, string spriteName)
	{
		button.GetComponent<tk2dSprite>().SetSprite(spriteName);
	}

	static PuzzleCtrl FindPuzzleCtrl()
	{
		return (PuzzleCtrl)Object.FindObjectOfType(typeof(PuzzleCtrl));
	}

	static void PlayButtonSound()
	{
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
	}
}
