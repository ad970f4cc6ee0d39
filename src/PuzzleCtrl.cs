/*
 * Builds a square jigsaw for the current level, plays it, and saves progress. InitPuzzleCtrl
 * resets the view, loads the answer image (tutorial resource, internal pack, asset bundle or
 * gallery photo), and creates one piece group per piece. Those groups come either from a random
 * tab pattern or from the PlayerPrefs save; the pieces are then cooked, a shadow grid is laid
 * under them, and a new game's groups are scattered. TouchInfo callbacks drive play: the first
 * move starts the clock, and each finished move runs CheckPuzzles, which merges nearby groups and
 * then either ends the game or serializes the layout. Play time builds up in
 * currentLevel.record.playTime across pauses and disables, with startTime marking the start of the
 * current stretch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PriveLio;
using PriveLio.Diagnostics;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class PuzzleCtrl : MonoBehaviour
{
	public Camera viewCamera;
	public GameObject puzzles;
	/// <summary>
	/// Parent of every piece group. SetPaused deactivates it so the pieces are hidden while the
	/// paused UI shows.
	/// </summary>
	public GameObject container;
	public Preview preview;
	public GameObject board;
	public GameObject shadowGroup;
	public Preview hintPreview;
	public TextMesh timer;
	public GameObject pausedUI;
	public PieceCooker cooker;

	/// <summary>
	/// While true, Update stops refreshing the timer and OnDisable does not bank time, because
	/// SetPaused has already added those seconds.
	/// </summary>
	public bool isPaused = false;

	/// <summary>
	/// Indexed by puzzle index, row * boardSize + column. Neighbours are found as index - boardSize
	/// (up), + 1 (right), + boardSize (down) and - 1 (left).
	/// </summary>
	List<PieceHandler> pieces = new List<PieceHandler>();
	/// <summary>
	/// Each merge removes and destroys the absorbed group, so a count of 1 means the puzzle is one
	/// piece.
	/// </summary>
	List<PieceGroupHandler> pieceGroups = new List<PieceGroupHandler>();

	PieceGroupHandler activePieceGroup;
	/// <summary>
	/// Half the board's world width. One cell is space / boardSize * 2; for example 9.28125 / 4 * 2
	/// = 4.640625 on a 4x4 board. The previews are scaled to (space, space).
	/// </summary>
	float space = 9.28125f;
	float piecePixel; // Pixel size of a piece, in world
	/// <summary>
	/// Filled by SetPositionInfo: [0] top y, [1] right x, [2] bottom y (negative), [3] left x
	/// (negative), all in world units.
	/// </summary>
	float[] screenPosition = new float[4];

	/// <summary>
	/// Set by StartTimer on the first move. It marks that startTime holds the start of a stretch
	/// that has not yet been added to playTime.
	/// </summary>
	bool isStart = false;

	/// <summary>
	/// Static so other code can read it. Cleared while a level loads and when it completes; set
	/// true at the end of FinishStartAnimation unless the rotate info is shown first. The scatter
	/// methods also use it to choose the start or the reshuffle sound.
	/// </summary>
	public static bool isPossibleMove = false;
	public static bool isShowHintPreview = false;
	bool isRotate = false;
	bool isShowEdgePiece = false;

	/// <summary>
	/// realtimeSinceStartup at the start of the current timed stretch. It is reset on resume, so
	/// paused time is never counted.
	/// </summary>
	float startTime;
	Vector3 prevMousePosition;
	Vector3 prevMouseMovePosition;
	Vector3 prevMouseDownPosition;
	float prevTouchTime;                // Used to filter same touch which is double generated in EditorRemote.
	float zoomScale;                    // Amount of puzzle ctrl scale.
	int moveCount = 0;                  // How may piece moved.

	public static int boardSize = 0;    // How many pieces in one side. For example, if 4x4, it is 4.
	List<string> piecePatterns = new List<string>()
	{
		"FFFF", "FFFM", "FFFP", "FFMF", "FFMP", "FFPF", "FFPM", "FMFF", "FMFP", "FMMM",
		"FMMP", "FMPF", "FMPM", "FMPP", "FPFF", "FPFM", "FPFM", "FPMM", "FPPM", "MFFF",
		"MFFP", "MFMM", "MFMP", "MFPF", "MFPM", "MFPP", "MMFM", "MMFP", "MMMF", "MMMM",
		"MMMP", "MMPF", "MPMF", "MPMM", "MPPF", "PFFF", "PFFM", "PFMF", "PFMM", "PFMP",
		"PMFF", "PMFM", "PMFP", "PMMF", "PMMM", "PPFM", "PPMF"
	};

	/// <summary>
	/// The full puzzle image. It goes to every piece's SetData and to both previews, and
	/// InitPuzzleCtrl unloads it before loading the next level.
	/// </summary>
	Texture2D answerTexture;

	/// <summary>
	/// One slot per finger. Update routes each touch to the slot with its fingerId and ignores
	/// fingers numbered 10 or higher.
	/// </summary>
	TouchInfo[] touchInfos = new TouchInfo[10];

	/// <summary>
	/// Instance wrapper over the static flag, so setting it through any instance affects every
	/// reader.
	/// </summary>
	public bool IsPossibleMove { get { return isPossibleMove; } set { isPossibleMove = value; } }

	/// <summary>
	/// Pairs the analytics stage start with a single end. It is set when a start event is sent, and
	/// cleared when OnDisable ends the stage as failed or CheckPuzzles ends it as cleared, so
	/// OnEnable and InitPuzzleCtrl never both start one.
	/// </summary>
	bool isStartDwatt = false;

	void Awake()
	{
		// The screen bounds must exist before scatter, drag clamping or anything else reads
		// screenPosition.
		SetPositionInfo();
	}

	void Start()
	{
		// World length of one screen pixel, handed to PieceFactory before any piece is built.
		float pixelSize = PriveLio.BMTool.ConvertPixelToWorldLength(viewCamera, 1f);
		PieceFactory.SetPixelSizeInWorld(pixelSize);

		// Registers the callbacks that TouchInfo calls for move begin, move done, zoom change and
		// the hint toggle.
		TouchInfo.Init(viewCamera, transform, 
			OnPieceMoveBegin,
			OnPieceMoveDone,
			OnChangeScale,
			ShowHintPreview);
	}

	void Update()
	{
		// BeginUpdate and EndUpdate bracket the per-finger updates, so per-frame touch state is
		// prepared before the fingers report and settled after.
		TouchInfo.BeginUpdate();

		if (Input.touchCount > 0)
		{
			foreach (var touch in Input.touches)
				if (touch.fingerId < touchInfos.Length)
					touchInfos[touch.fingerId].UpdateTouch(touch);
		}

		TouchInfo.EndUpdate();

		// Timer setting.
		if (isStart && DataContainer.Data.options.record.isShowTime && !IsComplete() && !isPaused)
		{
			// Shows banked seconds plus the current stretch, each truncated to whole seconds. For
			// example, playTime 125 and 10.7 s elapsed give 125 + 10 = 135, shown as "02:15".
			int allSec = (int)DataContainer.Data.currentLevel.record.playTime + (int)(Time.realtimeSinceStartup - startTime);
			timer.text = string.Format("{0:D2}:{1:D2}", (int)allSec / 60, (int)allSec % 60);
		}
	}

	void OnEnable()
	{
		// The clock waits for the next piece move after re-enabling, so idle time before the first
		// move is not counted.
		isStart = false;
		if (DataContainer.Data.options.record.isShowTime)
		{
			if (DataContainer.Data.currentLevel != null)
			{
				timer.text = string.Format("{0:D2}:{1:D2}", (int)DataContainer.Data.currentLevel.record.playTime / 60, (int)DataContainer.Data.currentLevel.record.playTime % 60);
			}
		}
		else
		{
			timer.text = string.Empty;
		}

		// DWATT
		if (!isStartDwatt && DataContainer.Data.currentPackage != null)
		{
			isStartDwatt = true;
			if (DataContainer.Data.options.record.isFinishTutorial)
			{ 
				DWATTHelper.startStageEvent(string.Format("{0}_{1}", DataContainer.Data.currentPackage.name, DataContainer.Data.currentLevel.num + 1));
			}
			else
			{
				DWATTHelper.startStageEvent(string.Format("{0}_{1}", "Tutorial", 0));
			}
		}
	}

	void OnDisable()
	{
		if (!IsComplete() && isStart && !isPaused)
		{
			// Adds this run's seconds to the stored time. Must run before isStart is cleared, and
			// is skipped once complete, since completion resets playTime to 0, and while paused,
			// since pausing banked them.
			DataContainer.Data.currentLevel.record.playTime += (int)(Time.realtimeSinceStartup - startTime);
			DataContainer.Data.currentLevel.SaveContext();
		}
		isStart = false;

		// Leaving mid-level reports the stage as not cleared; after completion the flag is already
		// false, so nothing is sent.
		if (isStartDwatt)
		{
			isStartDwatt = false;
			DWATTHelper.endStageEvent(false, false);
		}
	}

	void OnPieceMoveBegin(TouchInfo touch)
	{
		// Only the first move of a session starts the clock; later moves keep the same startTime.
		if (!isStart)
			StartTimer();

		moveCount++;
	}

	void OnPieceMoveDone(TouchInfo touch)
	{
		// Cancle piece rotation when drag or touch any btn
		if (isRotate && touch.notMoved && !touch.IsTouchOptionBtn)
		{
			// In rotate mode a tap that did not move rotates the group, and CheckPuzzles runs as
			// the rotation's completion callback, so merges test the final angle.
			touch.piece.RotatePieceGroup(() => CheckPuzzles(touch));
		}
		else
		{
			CheckPuzzles(touch);
		}
	}

	void OnChangeScale(float scale)
	{
		// Stored for IsNearbyPiece's distance windows, for GetFormDistance, and for the reset in
		// DoCompleteAnimation.
		zoomScale = scale;
	}

	public void StartTimer()
	{
		isStart = true;
		startTime = Time.realtimeSinceStartup;
	}

	public void SetPaused()
	{
		// Resume: shows the pieces again and restarts startTime, so the paused interval is not
		// counted.
		if (isPaused)
		{
			isPaused = false;
			container.SetActive(true);
			startTime = Time.realtimeSinceStartup;

			pausedUI.SetActive(false);
		}
		else
		{
			// Pause: banks the elapsed seconds (truncated) into playTime and saves. The save runs
			// even when the clock never started.
			isPaused = true;
			container.SetActive(false);

			pausedUI.SetActive(true);

			if (isStart)
				DataContainer.Data.currentLevel.record.playTime += (int)(Time.realtimeSinceStartup - startTime);
			DataContainer.Data.currentLevel.SaveContext();
		}

		Scene.SendMessage<LeftSideMenuOverlayHandler>("SetPauseBtn", isPaused);
	}

	public void InitPaused()
	{
		// Resets only the visible pause state; it leaves isPaused and the timer untouched.
		container.SetActive(true);
		pausedUI.SetActive(false);
		Scene.SendMessage<LeftSideMenuOverlayHandler>("SetPauseBtn", false);
	}

	#region Generate
	/// <summary>
	/// Generate puzzle pieces by setting initial value.
	/// </summary>
	/// <returns>IEnumerator</returns>
	public IEnumerator GeneratePiece() { yield return StartCoroutine(InitPuzzleCtrl(false)); }

	/// <summary>
	/// 퍼즐 연결 및 완성 체크 후 결과 표시 또는 진행 상황 저장
	/// </summary>
	/// <param name="touch"> touch info</param>
	void CheckPuzzles(TouchInfo touch)
	{
		// touch.piece is the dragged group. CheckNeighbors merges nearby groups, and IsPutPos
		// tests whether the group landed on its board spot. One sound plays if either succeeds.
		var checkConnect = CheckNeighbors(touch.piece);
		var checkPut = touch.piece.IsPutPos();
		if (checkConnect || checkPut)
		{
			SingletonMonoBehaviour<SoundManager>.Instance.Play("block", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		}

		// Tutorial close and tap piece
		if (!DataContainer.Data.options.record.isFinishTutorial)
		{
			if (checkPut || checkConnect)
			{
				Scene.SendMessage<TutorialOverlayHandler>("CloseOverlayAnimation");
			}
		}

		// Yellow piece show
		if (isShowEdgePiece && IsCompleteEdge())
		{
			// Once every border piece is done, this turns the edge-only filter off, which shows
			// the hidden inner groups again.
			OnClickEdgePiece();
		}

		// Completion ends the stage as cleared, clears the in-progress key, swaps to the result
		// music and animation, and blocks moves.
		if (IsComplete())       // Check finish of puzzle.
		{
			if (isStartDwatt)
			{
				isStartDwatt = false;
				DWATTHelper.endStageEvent(true, false);
			}

			// An empty key records that no game is in progress.
			PlayerPrefs.SetString("PlayingPuzzleKey", string.Empty);

			SingletonMonoBehaviour<SoundManager>.Instance.StopBGM();
			SingletonMonoBehaviour<SoundManager>.Instance.Play("result_bgm", SingletonMonoBehaviour<Director>.Instance.volumeRate);

			DoCompleteAnimation();

			isPossibleMove = false;

			if (DataContainer.Data.options.record.isFinishTutorial)
			{
				// 완료시 저장 데이터 삭제
				SaveInstantData.DeleteSaveData(SaveInstantData.GetSaveDataKey());
			}

			// The record is reset for a replay: time and completion rate go back to 0 before the
			// result is shown.
			DataContainer.Data.currentLevel.record.playTime = 0;
			DataContainer.Data.currentLevel.record.completeRate = 0;
			DataContainer.Data.currentLevel.SaveContext();
			Scene.SendMessage<PlaySceneHandler>("ShowResult");
		}
		else if (DataContainer.Data.options.record.isFinishTutorial)         // Save the latest piece status.
		{
			string data = SaveInstantData.SerializeGame (pieceGroups, pieces);
			PlayerPrefs.SetString(SaveInstantData.GetSaveDataKey(), data);
			SaveCompleteness();

			// Records which save key holds the game in progress.
			PlayerPrefs.SetString("PlayingPuzzleKey", SaveInstantData.GetSaveDataKey());
		}
	}

	IEnumerator CreateNewPiece()
	{
		// A fresh layout restarts the level's time and completion rate.
		DataContainer.Data.currentLevel.record.completeRate = 0;
		DataContainer.Data.currentLevel.record.playTime = 0;
		DataContainer.Data.currentLevel.SaveContext();
		
		// Make Pattern
		int bs = boardSize - 1;
		// down[x, y] is the seam under row y at column x. There are boardSize columns and
		// boardSize - 1 inner seams. right[x, y] is the seam right of column x in row y.
		bool[,] down = new bool[bs + 1, bs];
		for (var y = 0; y < bs; y++)
		{
			// consq counts every value that repeats the previous one along the line, starting from
			// lastV = true, and it is never reset. Once it passes 2, each new value is inverted
			// before being stored.
			var consq = 0;
			var lastV = true;
			for (var x = 0; x < bs + 1; x++)
			{
				var rv = Random.value;
				var v = rv > 0.5f;
				if (v == lastV)
					consq++;
				if (consq > 2)
					v = !v;
				down[x, y] = v;
				lastV = v;
			}
		}
		bool[,] right = new bool[bs, bs + 1];
		for (var x = 0; x < bs; x++)
		{
			var consq = 0;
			var lastV = true;
			for (var y = 0; y < bs + 1; y++)
			{
				var rv = Random.value;
				var v = rv > 0.5f;
				if (v == lastV)
					consq++;
				if (consq > 2)
					v = !v;
				right[x, y] = v;
				lastV = v;
			}
		}
		var patterns = new string[boardSize * boardSize];
		for (var y = 0; y < boardSize; y++)
		{
			for (var x = 0; x < boardSize; x++)
			{
				var val = string.Empty;
				// Sides are written in up, right, down, left order, with P on the outer border. A
				// seam value gives M to one piece and F to the piece across it. For example, the
				// top-left piece with right[0,0] and down[0,0] both true becomes "PMMP", and its
				// right neighbour's left side becomes F.
				if (y == 0) val += "P"; else val += (down[x, y - 1] ? "F" : "M");
				if (x == boardSize - 1) val += "P"; else val += (right[x, y] ? "M" : "F");
				if (y == boardSize - 1) val += "P"; else val += (down[x, y] ? "M" : "F");
				if (x == 0) val += "P"; else val += (right[x - 1, y] ? "F" : "M");
				patterns[x + y * boardSize] = val;
			}
		}

		float boardSizeF = (float)boardSize - 1f;

		// Make pieces
		for (var i = 0; i < boardSize; i++)
		{
			for (var j = 0; j < boardSize; j++)
			{
				// Row i and column j give the same index as patterns[x + y * boardSize] with x = j
				// and y = i.
				var puzzleIndex = i * boardSize + j;
				int eulerZ = 0;
				if (isRotate)
				{
					var rand = Random.Range(0, 4);
					eulerZ = 90 * rand;
				}
				else
				{
					eulerZ = 0;
				}

				////////////////////////////////////////////////////////////////////////////////////
				// Create piece group & piece
				var createPieceGroup = Widget.Create<PieceGroupHandler>();
				createPieceGroup.transform.parent = container.transform;
				// Centres the grid on the origin. With boardSize 4, column 0 is at (0 - 1.5) *
				// 4.640625 = -6.9609375. Depth -0.001 * (index + 1) gives each group its own z,
				// and later groups have smaller z, which GetFrontPiece treats as in front.
				createPieceGroup.transform.localPosition = new Vector3((j - boardSizeF / 2f) * (space / boardSize * 2f), (boardSizeF / 2f - i) * (space / boardSize * 2f), -0.001f * (i * boardSize + j + 1));
				createPieceGroup.SetData(puzzleIndex, boardSize, eulerZ);
				pieceGroups.Add(createPieceGroup);

				var createPiece = Widget.Create<PieceHandler>();
				createPiece.transform.parent = createPieceGroup.transform;
				createPiece.transform.localPosition = Vector3.zero;
				createPiece.SetData(puzzleIndex, boardSize, patterns[puzzleIndex], answerTexture);
				pieces.Add(createPiece);

				createPieceGroup.ConnectPiece(createPiece);
				////////////////////////////////////////////////////////////////////////////////////
			}
			// Yields once per row to spread creation over frames.
			yield return null;
		}

		foreach (var piece in pieces)
		{
			// Runs only after every piece has its data.
			piece.SetPattern();
		}

		// The shadow grid reads Up and Right of every piece, so it needs the complete list.
		yield return StartCoroutine(SetPieceShadow());

		SetHintPreview();
		CheckShowPreview();

		moveCount = 0;
	}

	/// <summary>
	/// 시작 & 로드 로딩 완료 후 퍼즐 섞기
	/// </summary>
	/// <returns>IEnumerator</returns>
	IEnumerator FinishStartAnimation(bool saved)
	{
		// Frees assets left from the previous level before the load animation ends.
		Resources.UnloadUnusedAssets();

		Scene.SendMessage<PlaySceneHandler>("FinishLoadAnimation");

		yield return new WaitForSeconds(2f);

		// Only new games are scattered and optionally spun; a saved layout keeps its stored
		// positions and angles.
		if (!saved)
		{
			// Scatter pieces
			if (PriveLio.BMTool.IsTablet())
			{
				// Tablets use their own organized layout with wider bounds and extra strips above
				// and below the board.
				if (DataContainer.Data.options.record.isOrganizedScatter)
					OrganizeScatterPieceForTablet();
				else
					ScatterPiece();
			}
			else
			{
				if (DataContainer.Data.options.record.isOrganizedScatter)
					OrganizeScatterPiece();
				else
					ScatterPiece();
			}
			yield return new WaitForSeconds(1.5f);

			if (isRotate)
			{
				RotatePiece();
				yield return new WaitForSeconds(1f);
			}

			Scene.SendMessage<LeftSideMenuOverlayHandler>("ShowBtn");
		}

		// The first rotate game shows the rotate info instead of enabling moves here.
		if (isRotate && !DataContainer.Data.options.record.isFinishRotateInfo)
			Scene.SendMessage<PlaySceneHandler>("ShowRotateInfo");
		else
			IsPossibleMove = true;
	}

	public IEnumerator GeneratePieceBySaveData() 
	{
		string data = PlayerPrefs.GetString(SaveInstantData.GetSaveDataKey());

		var saveData = SaveInstantData.DeserializeGame(data);
		// A missing or unreadable save builds nothing.
		if (saveData == null) { yield break; }

		// Copies the saved board size, rotate mode and shape into the level record, because
		// InitPuzzleCtrl reads boardSize, isRotate and the shape path from there.
		DataContainer.Data.currentLevel.record.pieceNum = saveData.pieceNum;
		DataContainer.Data.currentLevel.record.isRotate = saveData.isRotate;
		DataContainer.Data.currentLevel.record.pieceShape = saveData.pieceShape;
		DataContainer.Data.currentLevel.SaveContext();

		yield return StartCoroutine(InitPuzzleCtrl(true));
	}

	IEnumerator CreatePieceBySaveData()
	{
		string data = PlayerPrefs.GetString(SaveInstantData.GetSaveDataKey());

		var saveData = SaveInstantData.DeserializeGame(data);
		float boardSizeF = (float)boardSize - 1f;

		// Blank pieces are created first so pieces[index] can be addressed by puzzle index before
		// any group exists.
		for (var i = 0; i < boardSize * boardSize; i++)
		{
			var createPiece = Widget.Create<PieceHandler>();
			pieces.Add(createPiece);
			yield return null;
		}

		if (saveData.putPieceIndices != null)
		{
			// Create fixed pieces
			for (var i = 0; i < saveData.putPieceIndices.Length; i++)
			{
				var index = saveData.putPieceIndices[i];
				// Here x is the row and y the column; the position below uses y horizontally, as
				// CreateNewPiece uses j.
				var x = index / boardSize;
				var y = index % boardSize;
				var createPieceGroup = Widget.Create<PieceGroupHandler>();
				createPieceGroup.transform.parent = container.transform;
				createPieceGroup.transform.localPosition = new Vector3((y - boardSizeF / 2f) * (space / boardSize * 2f), (boardSizeF / 2f - x) * (space / boardSize * 2f), 0f);
				createPieceGroup.SetData(index, boardSize, 0);
				// Pieces already on the board form fixed groups at z 0 with rotation 0, and their
				// colliders are disabled so they cannot be picked up.
				createPieceGroup.IsCorrect = true;

				pieces[index].transform.parent = createPieceGroup.transform;
				pieces[index].transform.localPosition = Vector3.zero;
				pieces[index].SetData(index, boardSize, SaveInstantData.PatternShortToString(saveData.putPiecePatterns[i]), answerTexture);
				pieces[index].IsSetPutPos = true;
				pieces[index].pieceCollider.enabled = false;
				pieceGroups.Add(createPieceGroup);
			}
		}

		// Starts at 1 so each restored loose group gets its own depth, -0.001 * count.
		int pieceGroupCnt = 1;
		foreach (var info in saveData.pieceGroupInfo)
		{
			////////////////////////////////////////////////////////////////////////////////////
			// Create group & piece
			var createPieceGroup = Widget.Create<PieceGroupHandler>();
			createPieceGroup.transform.parent = container.transform;
			var x = info.connectedIndices[0] / boardSize;
			var y = info.connectedIndices[0] % boardSize;
			createPieceGroup.transform.localPosition = new Vector3((y - boardSizeF / 2f) * (space / boardSize * 2f), (boardSizeF / 2f - x) * (space / boardSize * 2f), -0.001f * pieceGroupCnt);
			createPieceGroup.SetData(info.connectedIndices[0], boardSize, SaveInstantData.EulerZByteToInt(info.eulerZ));

			for (var i = 0; i < info.connectedIndices.Length; i++)
			{
				var index = info.connectedIndices[i];
				pieces[index].transform.parent = createPieceGroup.transform;
				pieces[index].transform.localPosition = Vector3.zero;
				pieces[index].SetData(index, boardSize, SaveInstantData.PatternShortToString(info.patterns[i]), answerTexture);
				createPieceGroup.ConnectPiece(pieces[index]);
			}

			createPieceGroup.transform.localPosition = new Vector3(SaveInstantData.ShortToFloat(info.posX), SaveInstantData.ShortToFloat(info.posY), -0.001f * pieceGroupCnt);
			// Rebuilds the per-side connected flags from group membership.
			CheckConnect(createPieceGroup);

			pieceGroups.Add(createPieceGroup);
			pieceGroupCnt++;
		}

		foreach (var piece in pieces)
		{
			piece.SetPattern();
		}

		// Shading.

		yield return StartCoroutine(SetPieceShadow());

		SetHintPreview();
		CheckShowPreview();

		moveCount = 0;
	}
	#endregion        // Generate

	/// <summary>
	/// Event of yellow btn.
	/// </summary>
	public void OnClickEdgePiece()
	{
		// Toggles the edge-only filter. Turning it on hides every unplaced group without a border
		// piece, and it is refused once the border is complete. Turning it off shows those groups
		// again.
		if (isShowEdgePiece)
		{
			isShowEdgePiece = false;

			foreach (var group in pieceGroups)
			{
				if (!group.IsHasEdgePiece && !group.IsCorrect)
				{
					group.gameObject.SetActive(true);
				}
			}
		}
		else if (!IsCompleteEdge())
		{
			isShowEdgePiece = true;

			foreach (var group in pieceGroups)
			{
				if (!group.IsHasEdgePiece && !group.IsCorrect)
				{
					group.gameObject.SetActive(false);
				}
			}
		}

		// The button shows the resulting state, which stays off when the border was already
		// complete.
		Scene.SendMessage<LeftSideMenuOverlayHandler>("SetEdgeBtn", isShowEdgePiece);
	}

	public void ScatterPiece()
	{
		if (!isPossibleMove)
		{
			// The first scatter, while moves are still disabled, gets the start sound; a reshuffle
			// during play gets the other.
			SingletonMonoBehaviour<SoundManager>.Instance.Play("start_scatter", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		}
		else
		{
			SingletonMonoBehaviour<SoundManager>.Instance.Play("scatter_001", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		}
		float gap = 10.4f;
		float pieceSize = space / boardSize * 2f;
		int cnt = 0;
		// Skips placed groups and, while the edge filter is on, groups without a border piece.
		foreach (var pieceGroup in pieceGroups)
		{
			if (!pieceGroup.IsCorrect)
			{
				if (isShowEdgePiece && !pieceGroup.IsHasEdgePiece) continue;

				// randX picks the side. randY is the horizontal offset outward from x = ±10.4, up
				// to the screen edge. randZ is the drop below the top row.
				int randX = UnityEngine.Random.Range(0, 2);
				int randY = UnityEngine.Random.Range(0, (int)Mathf.Floor(screenPosition[1] - gap));
				int randZ = UnityEngine.Random.Range(0, (int)Mathf.Floor(screenPosition[0] - screenPosition[2] - pieceSize));
				float posX;
				if (randX == 0)
				{
					posX = -1f * (gap + randY);
				}
				else
				{
					posX = gap + randY;
				}

				// On boards of 4 or more, a group that lands both near the side edge and near the
				// top goes to a fixed point near the top-right corner instead, whichever side was
				// picked.
				if (Mathf.Abs(posX) + (pieceSize / 2f) > screenPosition[1] - 3f
					&& screenPosition[0] - pieceSize - randZ > screenPosition[0] - 2f - pieceSize / 2f
					&& boardSize >= 4)
				{
					pieceGroup.MoveTo(new Vector3(screenPosition[1] - 3f, screenPosition[0] - 2f - pieceSize / 2f, pieceGroup.gameObject.transform.localPosition.z));
				}
				else
				{
					pieceGroup.MoveTo(new Vector3(posX, screenPosition[0] - pieceSize - randZ, pieceGroup.gameObject.transform.localPosition.z));
				}
				cnt++;
			}
		}
	}

	public void OrganizeScatterPiece()
	{
		if (!isPossibleMove)
		{
			SingletonMonoBehaviour<SoundManager>.Instance.Play("start_scatter", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		}
		else
		{
			SingletonMonoBehaviour<SoundManager>.Instance.Play("scatter_001", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		}

		// 조각 크기값 설정
		float pieceSize = space / boardSize * 2
		                  + 2f / boardSize * 2;
		// 조각 배치를 시작 할 쪽의 x,y값 (좌측 상단)
		float gap = 10.4f - (2f / boardSize * 2) + (pieceSize / 2f);

		// 완성되지 않은 조각그룹들 배열에 저장
		List<int> noFitPieceGroup = new List<int>();
		// Candidates are unplaced groups, limited to border groups while the edge filter is on.
		for (int i = 0; i < pieceGroups.Count; i++)
		{
			if (!pieceGroups[i].IsCorrect)
			{
				if (isShowEdgePiece && pieceGroups[i].IsHasEdgePiece || !isShowEdgePiece)
				{
					noFitPieceGroup.Add(i);
				}
			}
		}
		
		// 가로 관련 변수 (count, 현재 시작가능한 가로 위치, 최대 세로칸)
		int count = 0;
		int tCount = 0;
		int ttCount = 0;
		// y is the number of column slots per side, from the board gap to the screen edge. x is
		// the number of row slots from top to bottom.
		int y = (int)Mathf.Round(((screenPosition[1] - gap) / pieceSize));
		int x = (int)Mathf.Round((((screenPosition[0] * 2) - (space / boardSize)) / pieceSize));

		// 가로의 최대 넓이
		float nWideX = pieceSize * ((x + 1) / 2f);

		// 이미 배치된 조각들의 최대 가로 위치
		float wideX = (float)gap;

		// 조각 재배치 시작
		while (noFitPieceGroup.Count > 0)
		{
			// 일단 조각모음에서 랜덤하게 하나 가져옴
			int ranGroup = UnityEngine.Random.Range(0, noFitPieceGroup.Count);

			// The first pass fills columns outward from the board. After it, wideX equals the
			// right edge and later passes fill inward from the screen edge, offset by 0.75 of a
			// slot.
			float posX;
			// 이미 가로 하나를 빼간 다음일 경우 조각들을 배치할 최대 가로 위치
			if (wideX == screenPosition[1])
			{
				// 첫 칸에서 다음 line으로 배치를 옮길 경우
				if (tCount == y)
				{
					posX = gap + 0.25f * pieceSize;
					// 가로의 마지막 줄까지 꽉차 있다면 그 중간 위치
					if (posX > screenPosition[1] - pieceSize)
					{
						posX = screenPosition[1] - pieceSize / 2f - 0.1f;
					}
				}
				else
				{
					posX = wideX - (tCount + 0.75f) * pieceSize;
				}
			}
			else
			{
				if (tCount == y)
				{
					posX = screenPosition[1] - pieceSize * 0.5f;
				}
				else
				{
					posX = wideX + tCount * pieceSize;
				}
			}

			// 왼쪽 조각배치일 경우 x 좌표를 -로
			if (count % 2 == 0)
			{
				posX *= -1f;
			}

			// 세로 재배치 시작
			float posZ;
			if (ttCount == 0)
			{
				// 첫 칸일 경우
				posZ = screenPosition[0] - pieceSize / 2f;
			}
			else if (ttCount == x)
			{
				// 마지막 칸일 경우
				posZ = screenPosition[2] + pieceSize / 2f;
			}
			else
			{
				// 가운데의 경우
				posZ = nWideX - pieceSize * (ttCount + 0.5f);
			}

			// On boards of 4 or more the top-corner slots on both sides stay empty. The picked
			// group stays in the list and is tried at the next slot.
			if (Mathf.Abs(posX) > screenPosition[1] - 4f - pieceSize * 0.25f
				&& posZ > screenPosition[0] - 3f - pieceSize * 0.25f
				&& boardSize >= 4)
			{
			}
			else
			{
				pieceGroups[noFitPieceGroup[ranGroup]].MoveTo(new Vector3(posX, posZ, pieceGroups[noFitPieceGroup[ranGroup]].gameObject.transform.localPosition.z));
				noFitPieceGroup.RemoveAt(ranGroup);
			}

			// 가로 재배치 시작
			// 왼쪽부터 시작이니 count는 오른쪽이 아닐 경우 증가하지 않게 함
			if (count % 2 == 1)
			{
				// 한 가로줄을 다 돌았을 경우 ttCount를 리셋하고 tCount 증가
				if (ttCount >= x)
				{
					ttCount = 0;

					// 가로 줄을 다 돌았을 경우 tCount 를 리셋하고 wideX 를 가장 넓이 위치로 옮김
					if (tCount >= y)
					{
						tCount = 0;
						wideX = screenPosition[1];
					}
					else
					{
						tCount++;
					}
				}
				else
				{
					ttCount++;
				}
			}
			count++;
		}
	}

	public void OrganizeScatterPieceForTablet()
	{
		if (!isPossibleMove)
		{
			SingletonMonoBehaviour<SoundManager>.Instance.Play("start_scatter", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		}
		else
		{
			SingletonMonoBehaviour<SoundManager>.Instance.Play("scatter_001", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		}

		// 조각 크기값 설정
		float pieceSize = space / boardSize * 2f + 2f / boardSize * 2f;
		// 조각 배치를 시작 할 쪽의 x,y값 (좌측 상단)
		float gap = 10.4f - (2f / boardSize * 2) + (pieceSize / 2f);
		// 완성되지 않은 조각그룹들 배열에 저장
		List<int> noFitPieceGroup = new List<int>();
		for (int i = 0; i < pieceGroups.Count; i++)
		{
			if (!pieceGroups[i].IsCorrect)
			{
				if (isShowEdgePiece && pieceGroups[i].IsHasEdgePiece || !isShowEdgePiece)
				{
					noFitPieceGroup.Add(i);
				}
			}
		}
		
		// 가로 관련 변수 (count, 현재 시작가능한 가로 위치, 최대 세로칸)
		int count = 0;
		int tCount = 0;
		int ttCount = 0;
		int y = (int)Mathf.Round((((screenPosition[1] * 1.1f) - gap) / pieceSize));
		int x = (int)Mathf.Round((((screenPosition[0] * 1.1f * 2) - (space / boardSize)) / pieceSize));
		// z is the number of strip rows that fit between the board top (10.4) and the widened
		// screen top.
		int z = (int)Mathf.Round((((screenPosition[0] * 1.1f) - 10.4f) / pieceSize));

		// 가로의 최대 넓이
		float nWideX = pieceSize * ((x + 1) / 2f);

		// 이미 배치된 조각들의 최대 가로 위치
		float wideX = (float)gap;

		// After the first full side grid on boards larger than 5, placement switches to strips
		// above and below the board until z rows are filled, then returns to the side grid.
		bool isInEdge = false;

		int edgeCount = 0;
		int edgecount2 = 0;
		int edgecount3 = 0;

		// 조각 재배치 시작
		while (noFitPieceGroup.Count > 0)
		{
			// 일단 조각모음에서 랜덤하게 하나 가져옴
			int ranGroup = UnityEngine.Random.Range(0, noFitPieceGroup.Count);

			if (isInEdge)
			{
				// Strip slots start half a cell inside x = -10.4 and step one slot to the right.
				// Rows step down from the widened top, and even edgecount3 mirrors the slot to the
				// bottom.
				float posX = (-10.4f + (space / boardSize) + (edgeCount * pieceSize));

				float posZ = (screenPosition[0] * 1.1f - space / boardSize) - (pieceSize * edgecount2);
				if (edgecount3 % 2 == 0)
				{
					posZ *= -1f;
				}
				
				pieceGroups[noFitPieceGroup[ranGroup]].MoveTo(new Vector3(posX, posZ, pieceGroups[noFitPieceGroup[ranGroup]].gameObject.transform.localPosition.z));
				noFitPieceGroup.RemoveAt(ranGroup);
				
				// Like the side grid, the counters advance only after the second, top placement of
				// each pair.
				if (edgecount3 % 2 == 1)
				{
					edgeCount++;

					// When the next slot would pass x = 10.4 minus half a cell, placement wraps to
					// the next strip row.
					if (posX + pieceSize > 10.4f - (space / boardSize))
					{
						edgeCount = 0;
						
						edgecount2++;
						
						if (edgecount2 == z)
						{
							isInEdge = false;
						}
					}
				}
				edgecount3++;
			}
			else
			{
				float posX;
				// 이미 가로 하나를 빼간 다음일 경우 조각들을 배치할 최대 가로 위치
				if (wideX == screenPosition[1])
				{
					// 첫 칸에서 다음 line으로 배치를 옮길 경우
					if (tCount == y)
					{
						posX = gap + 0.25f * pieceSize;
						// 가로의 마지막 줄까지 꽉차 있다면 그 중간 위치
						if (posX > screenPosition[1] * 1.1f - pieceSize)
						{
							posX = screenPosition[1] * 1.1f - pieceSize / 2f - 0.1f;
						}
					}
					else
					{
						posX = wideX - (tCount + 0.75f) * pieceSize;
					}
				}
				else
				{
					if (tCount == y)
					{
						posX = screenPosition[1] * 1.1f - pieceSize * 0.5f;
					}
					else
					{
						posX = wideX + tCount * pieceSize;
					}
				}
				
				// 왼쪽 조각배치일 경우 x 좌표를 -로
				if (count % 2 == 0)
				{
					posX *= -1f;
				}
				
				// 세로 재배치 시작
				float posZ;
				if (ttCount == 0)
				{
					// 첫 칸일 경우
					posZ = screenPosition[0] * 1.1f - pieceSize / 2f;
				}
				else if (ttCount == x)
				{
					// 마지막 칸일 경우
					posZ = screenPosition[2] * 1.1f + pieceSize / 2f;
				}
				else
				{
					// 가운데의 경우
					posZ = nWideX - pieceSize * (ttCount + 0.5f);
				}
				
				// Strip slots are never skipped; this corner skip applies only to the side grid.
				if (Mathf.Abs(posX) > screenPosition[1] * 1.1f - 4f - pieceSize * 0.25f
					&& posZ > screenPosition[0] * 1.1f - 3f - pieceSize * 0.25f
					&& boardSize >= 4)
				{
				}
				else
				{
					pieceGroups[noFitPieceGroup[ranGroup]].MoveTo(new Vector3(posX, posZ, pieceGroups[noFitPieceGroup[ranGroup]].gameObject.transform.localPosition.z));
					noFitPieceGroup.RemoveAt(ranGroup);
				}
				
				// 가로 재배치 시작
				// 왼쪽부터 시작이니 count는 오른쪽이 아닐 경우 증가하지 않게 함
				if (count % 2 == 1)
				{
					// 한 가로줄을 다 돌았을 경우 ttCount를 리셋하고 tCount 증가
					if (ttCount >= x)
					{
						ttCount = 0;
						
						// 가로 줄을 다 돌았을 경우 tCount 를 리셋하고 wideX 를 가장 넓이 위치로 옮김
						if (tCount >= y)
						{
							if (boardSize > 5)
							{
								isInEdge = true;
							}
							tCount = 0;
							wideX = screenPosition[1];
						}
						else
						{
							tCount++;
						}
					}
					else
					{
						ttCount++;
					}
				}
				count++;
			}
		}
	}

	IEnumerator SetPieceShadow()
	{
		// Shading
		bool[,] H = new bool[boardSize, boardSize - 1];
		bool[,] V = new bool[boardSize - 1, boardSize];
		for (var y = 1; y < boardSize; y++)
		{
			for (var x = 0; x < boardSize; x++)
			{
				H[x, y - 1] = (pieces[y * boardSize + x].Up == "M");
			}
		}
		for (var x = 0; x < boardSize - 1; x++)
		{
			for (var y = 0; y < boardSize; y++)
			{
				V[x, y] = (pieces[y * boardSize + x].Right == "M");
			}
		}

		Mesh mesh = PieceFactory.BuildGridMesh(H, V);

		// The grid texture uses the shape set in PathHolder.currentPathIdx by InitPuzzleCtrl.
		Texture2D edgeTex = cooker.CreateGridTexture(PathHolder.currentPathIdx, boardSize, 18.6f, 8f, false);
		yield return null;

		Debugger.Assert(edgeTex != null);

		shadowGroup.GetComponent<MeshFilter>().sharedMesh = mesh;
		shadowGroup.renderer.material.mainTexture = edgeTex;

		// The mesh is always built; only its visibility follows the option.
		CheckShowShadow();
	}

	public void CheckShowShadow()
	{
		if (!DataContainer.Data.options.record.isShowPieceShadow)
			shadowGroup.SetActive(false);
		else
			shadowGroup.SetActive(true);
	}

	public void CheckShowPreview()
	{
		// A zero scale hides the faint full-image preview without deactivating it.
		if (!DataContainer.Data.options.record.isShowPuzzlePreview)
			preview.transform.localScale = Vector3.zero;
		else
			preview.transform.localScale = new Vector3(space, space, 1f);
	}

	public void ShowHintPreview()
	{
		// Showing the hint moves the board from z 2 to -49, next to the hint preview at z -50, and
		// scales the hint to full size; hiding reverses both.
		if (isShowHintPreview)
		{
			isShowHintPreview = false;
			board.transform.SetLocalPositionZ(2f);
			hintPreview.transform.localScale = Vector3.zero;
		}
		else
		{
			isShowHintPreview = true;
			board.transform.SetLocalPositionZ(-49f);
			hintPreview.transform.localScale = new Vector3(space, space, 1f);
		}

		Scene.SendMessage<LeftSideMenuOverlayHandler>("SetHintPreviewBtn", isShowHintPreview);
	}

	void SetHintPreview()
	{
		preview.SetTexture(answerTexture);
		hintPreview.SetTexture(answerTexture);
	}

	void RotatePiece()
	{
		// Every group, placed or not, gets DoRotatePiece with no callback.
		foreach (var pieceGroup in pieceGroups)
		{
			pieceGroup.DoRotatePiece(null);
		}
	}

	/// <summary>
	/// 1. Initialize variables 
	/// 2. Cook puzzle pieces into the 3D objects we can really see  
	/// </summary>
	/// <returns>IEnumerator</returns>
	IEnumerator InitPuzzleCtrl(bool isBySaveData)
	{
		// Starts the stage event here when OnEnable has not; unlike OnEnable, this does not check
		// for a package.
		if (!isStartDwatt)
		{
			isStartDwatt = true;
			if (DataContainer.Data.options.record.isFinishTutorial)
			{
				DWATTHelper.startStageEvent(string.Format("{0}_{1}", DataContainer.Data.currentPackage.name, DataContainer.Data.currentLevel.num + 1));
			}
			else
			{
				DWATTHelper.startStageEvent(string.Format("{0}_{1}", "Tutorial", 0));
			}
		}

		// Initialize variable
		Resources.UnloadUnusedAssets();
		// Releases the previous level's image before loading the next.
		if (answerTexture != null)
		{
			Resources.UnloadAsset(answerTexture);
		}

		PathHolder.currentPathIdx = DataContainer.Data.currentLevel.record.pieceShape;
		isPossibleMove = false;

		// Finishes any running tweens at once, so they cannot move the transforms after the resets
		// below.
		HOTween.Complete(puzzles.transform);
		HOTween.Complete(transform);

		isShowHintPreview = false;
		isShowEdgePiece = false;

		activePieceGroup = null;
		isPaused = false;
		
		isStart = false;

		Scene.SendMessage<LeftSideMenuOverlayHandler>("SetHintPreviewBtn", isShowHintPreview);
		Scene.SendMessage<LeftSideMenuOverlayHandler>("SetPauseBtn", isPaused);
		Scene.SendMessage<LeftSideMenuOverlayHandler>("SetEdgeBtn", isShowEdgePiece);

		if (DataContainer.Data.options.record.isShowTime)
		{
			timer.text = string.Format("{0:D2}:{1:D2}", (int)DataContainer.Data.currentLevel.record.playTime / 60, (int)DataContainer.Data.currentLevel.record.playTime % 60);
		}
		else
		{
			timer.text = string.Empty;
		}

		// Initialize position info
		if (PriveLio.BMTool.IsTablet())
		{
			// Tablets start slightly zoomed out; the same value feeds the merge distance windows.
			zoomScale = 0.9f;
		}
		else
		{
			zoomScale = 1f;
		}

		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		
		puzzles.transform.localPosition = Vector3.zero;
		puzzles.transform.localScale = new Vector3(zoomScale, zoomScale, 1f);

		board.transform.localPosition = new Vector3(0f, -0.04f, 2f);
		board.transform.localScale = Vector3.one;
		
		hintPreview.transform.localScale = Vector3.zero;
		hintPreview.transform.localPosition = new Vector3(0f, 0f, -50f);
		
		// Initialize level data
		boardSize = DataContainer.Data.currentLevel.record.pieceNum;
		isRotate = DataContainer.Data.currentLevel.record.isRotate;

		TouchInfo.SetBoardSize(boardSize);
		pausedUI.SetActive(false);
		
		// Destroy takes effect at the end of the frame, but the lists are cleared at once, so the
		// build below starts empty.
		foreach (var piece in pieces)
		{
			Destroy(piece.gameObject);
		}
		pieces.Clear();
		
		foreach (var pieceGroup in pieceGroups)
		{
			Destroy(pieceGroup.gameObject);
		}
		pieceGroups.Clear();
		
		Data.Package pack = DataContainer.Data.currentPackage;

		// Get puzzle texture
		if (!DataContainer.Data.options.record.isFinishTutorial)
		{
			answerTexture = Resources.Load("Texture/Tutorial") as Texture2D;
			yield return StartCoroutine(CreateNewPiece());
			CookPiece();
		}
		else if (DataContainer.Data.IsInternalImagePack(pack))        // Internal package
		{
			answerTexture = ResourceManager.GetTexture(pack.name + "/" + DataContainer.Data.currentLevel.num);

			if (isBySaveData)
			{
				yield return StartCoroutine(CreatePieceBySaveData());
			}
			else
			{
				yield return StartCoroutine(CreateNewPiece());
			}
			CookPiece();
			
			// Saved groups then get SetLocatePiece and RotateWithoutAnimation, which apply the
			// layout without animation.
			if (isBySaveData)
			{
				foreach (var pieceGroup in pieceGroups)
				{
					pieceGroup.SetLocatePiece();
					pieceGroup.RotateWithoutAnimation();
				}
			}
		}
		else if (DataContainer.Data.currentPackage.num < DataContainer.Data.packages.Length - 1)          // Add cloud image
		{
            string bundleName;

            // 마지막 팩일 경우
            if(DataContainer.Data.currentPackage.num == DataContainer.Data.packages[DataContainer.Data.packages.Length-2].num)
            {
                bundleName = DataContainer.Data.currentPackage.name + "_" + DataContainer.Data.currentLevel.record.progressImageNum.ToString();
            } else {
                bundleName = DataContainer.Data.currentPackage.name + "_" + DataContainer.Data.currentLevel.num.ToString();
            }

            AssetBundle assetBundle = AssetBundleManager.getAssetBundle(bundleName);

            // A bundle that is not loaded yet is downloaded first, and the download path finishes
            // building the level itself.
            if (assetBundle == null)
			{
                yield return StartCoroutine(SetAnswerTextureForPaidPackage(bundleName, isBySaveData));
            }
			else
			{
                SetAnswerTexture(assetBundle, bundleName);

                if (isBySaveData)
                {
                    yield return StartCoroutine(CreatePieceBySaveData());
                }
                else
                {
                    yield return StartCoroutine(CreateNewPiece());
                }

                CookPiece();

                if (isBySaveData)
                {
                    foreach (var pieceGroup in pieceGroups)
                    {
                        pieceGroup.SetLocatePiece();
                        pieceGroup.RotateWithoutAnimation();
                    }
                }
            }
        }
		else																			// Gallery image
		{
			answerTexture = ResourceManager.GetTexture("PhotoPath");

			if (answerTexture == null)
			{
				yield return StartCoroutine(GetPhoto(PlayerPrefs.GetString("PhotoPath", string.Empty), isBySaveData));
			}
			else
			{
				if (isBySaveData)
				{
					yield return StartCoroutine(CreatePieceBySaveData());
				}
				else
				{
					yield return StartCoroutine(CreateNewPiece());
				}
				CookPiece();
				
				if (isBySaveData)
				{
					foreach (var pieceGroup in pieceGroups)
					{
						pieceGroup.SetLocatePiece();
						pieceGroup.RotateWithoutAnimation();
					}
				}
			}
		}
		// Runs after every branch, including those where no image loaded.
		yield return StartCoroutine(FinishStartAnimation(isBySaveData));
	}

	/// <summary>
	/// 사진을 갤러리(SDCard)로 부터 불러오는 함수
	/// </summary>
	/// <param name="filePath">파일 경로</param>
	/// <param name="isBySaveData">세이브 데이터 유무</param>
	IEnumerator GetPhoto(string filePath, bool isBySaveData)
	{
		yield return StartCoroutine(ResourceManager.GetPhoto(filePath));

		answerTexture = ResourceManager.GetTexture("PhotoPath");

		// Without a photo the error popup shows and no pieces are built.
		if (answerTexture == null)
		{
			Scene.ShowPopup("ErrorPopup");
		}
		else
		{
			if (isBySaveData)
			{
				yield return StartCoroutine(CreatePieceBySaveData());
			}
			else
			{
				yield return StartCoroutine(CreateNewPiece());
			}
			CookPiece();
			
			if (isBySaveData)
			{
				foreach (var pieceGroup in pieceGroups)
				{
					pieceGroup.SetLocatePiece();
					pieceGroup.RotateWithoutAnimation();
				}
			}
		}
	}

	void CookPiece()
	{
		// Builds the visible meshes for all pieces, then resets every group's scale to one.
		cooker.Cook(pieces);
		foreach( var pieceGroup in pieceGroups )
			pieceGroup.gameObject.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// 게임에 사용할 이미지 변경
	/// </summary>
	void SetAnswerTexture(AssetBundle assetBundle, string bundleName)
	{
		if (assetBundle != null)
		{
			
			// The second-to-last package loads its image by progressImageNum, matching the bundle
			// name chosen in InitPuzzleCtrl.
			if (DataContainer.Data.currentPackage.num == DataContainer.Data.packages[DataContainer.Data.packages.Length - 2].num)
			{
				answerTexture = assetBundle.Load(DataContainer.Data.currentLevel.record.progressImageNum.ToString()) as Texture2D;
			}
			else
			{
				answerTexture = assetBundle.Load(DataContainer.Data.currentLevel.num.ToString()) as Texture2D;
			}
			
			// The bundle is released through AssetBundleManager once the image has been taken from
			// it.
			AssetBundleManager.Unload(bundleName, false);
		}
		else
		{
			Scene.ShowPopup("ErrorPopup");
		}
	}

	IEnumerator SetAnswerTextureForPaidPackage(string packageName, bool isBySaveData)
	{
		yield return StartCoroutine(AssetBundleManager.downloadAssetBundle(packageName));

		AssetBundle assetBundle = AssetBundleManager.getAssetBundle(packageName);

		// A failed download shows the error popup inside SetAnswerTexture, and the method stops
		// before building pieces.
		SetAnswerTexture(assetBundle, packageName);
		if (assetBundle == null)
			yield break;

		if (isBySaveData)
		{
			yield return StartCoroutine(CreatePieceBySaveData());
		}
		else
		{
			yield return StartCoroutine (CreateNewPiece());
		}

		CookPiece();
		
		if (isBySaveData)
		{
			foreach (var pieceGroup in pieceGroups)
			{
				pieceGroup.SetLocatePiece();
				pieceGroup.RotateWithoutAnimation();
			}
		}
	}

	/// <summary>
	/// When a puzzle is put into another puzzle, merge two puzzles.
	/// </summary>
	/// <param name="checkPieceGroup">source puzzle</param>
	bool CheckNeighbors(PieceGroupHandler checkPieceGroup)
	{
		// A null group merges nothing.
		if ( checkPieceGroup == null )
			return false;

		// For each member side not yet joined, the neighbour is found by index and kept if the
		// edge filter allows it, its group has the same rotation, it sits in the right relative
		// position, and it is not fixed on the board.
		var connectedPieces = checkPieceGroup.connectedPieces;
		var nearbyPieceGroups = new List<PieceHandler>();
		foreach (var p in connectedPieces)
		{
			if (!p.IsConnectedUp)
			{
				var neighbor = pieces[p.Index - boardSize];
				if (CheckEdge(neighbor) && IsSameRotation(neighbor, checkPieceGroup) && IsNearbyPiece(p, neighbor, "up", checkPieceGroup.EulerZ) && !nearbyPieceGroups.Contains(neighbor)
				    && !neighbor.IsSetPutPos)
				{
					nearbyPieceGroups.Add(neighbor);
				}
			}
			if (!p.IsConnectedRight)
			{
				var neighbor = pieces[p.Index + 1];
				if (CheckEdge(neighbor) && IsSameRotation(neighbor, checkPieceGroup) && IsNearbyPiece(p, neighbor, "right", checkPieceGroup.EulerZ) && !nearbyPieceGroups.Contains(neighbor)
				    && !neighbor.IsSetPutPos)
				{
					nearbyPieceGroups.Add(neighbor);
				}
			}
			if (!p.IsConnectedDown)
			{
				var neighbor = pieces[p.Index + boardSize];
				if (CheckEdge(neighbor) && IsSameRotation(neighbor, checkPieceGroup) && IsNearbyPiece(p, neighbor, "down", checkPieceGroup.EulerZ) && !nearbyPieceGroups.Contains(neighbor)
				    && !neighbor.IsSetPutPos)
				{
					nearbyPieceGroups.Add(neighbor);
				}
			}
			if (!p.IsConnectedLeft)
			{
				var neighbor = pieces[p.Index - 1];
				if (CheckEdge(neighbor) && IsSameRotation(neighbor, checkPieceGroup) && IsNearbyPiece(p, neighbor, "left", checkPieceGroup.EulerZ) && !nearbyPieceGroups.Contains(neighbor)
				    && !neighbor.IsSetPutPos)
				{
					nearbyPieceGroups.Add(neighbor);
				}
			}
		}
		if ( nearbyPieceGroups.Count == 0 )
			return false;
		foreach (var nearby in nearbyPieceGroups)
		{
			// Several candidates can belong to one group. After the first merge moves all of that
			// group's pieces in, later candidates are already members and are skipped.
			if (checkPieceGroup.connectedPieces.Contains(nearby))
			{
				continue;
			}

			var nearbyPieceGroup = nearby.gameObject.transform.parent.GetComponent<PieceGroupHandler>();
			var nearbyPieces = nearbyPieceGroup.connectedPieces;
			if (nearbyPieces.Count > 0)
			{
				foreach (var nearbyPiece in nearbyPieces)
				{
					// Every piece of the neighbour group is reparented into the moved group. The
					// emptied group is then removed, its tweens are finished, and it is destroyed.
					nearbyPiece.gameObject.transform.parent = checkPieceGroup.gameObject.transform;
					checkPieceGroup.ConnectPiece(nearbyPiece);
					if (!DataContainer.Data.options.record.isFinishTutorial )
						Scene.SendMessage<TutorialOverlayHandler>("CloseOverlayAnimation");
				}
				pieceGroups.Remove(nearbyPieceGroup);
				HOTween.Complete(nearbyPieceGroup.gameObject.transform);
				Destroy(nearbyPieceGroup.gameObject);
			}
		}

		// Returns true whenever any candidate was found, then refreshes the joined-side flags of
		// all members.
		checkPieceGroup.DoTween(false);
		CheckConnect(checkPieceGroup);

		return true;
	}

	void CheckConnect(PieceGroupHandler checkPieceGroup)
	{
		var connectedPieces = checkPieceGroup.connectedPieces;
		foreach (var p in connectedPieces)
		{
			var index = p.Index;
			// Flags only change from false to true, when the piece across that side is in the same
			// group.
			if (!p.IsConnectedUp && connectedPieces.Contains(pieces[index - boardSize]))
			{
				p.IsConnectedUp = true;
			}
			if (!p.IsConnectedRight && connectedPieces.Contains(pieces[index + 1]))
			{
				p.IsConnectedRight = true;
			}
			if (!p.IsConnectedDown && connectedPieces.Contains(pieces[index + boardSize]))
			{
				p.IsConnectedDown = true;
			}
			if (!p.IsConnectedLeft && connectedPieces.Contains(pieces[index - 1]))
			{
				p.IsConnectedLeft = true;
			}
		}
	}

	void SaveCompleteness()
	{
		int valCnt = 0;
		foreach (var p in pieces)
		{
			if (p.IsSetPutPos)
			{
				valCnt++;
			}
		}
		int val2Cnt = 0;
		foreach (var p in pieceGroups)
		{
			if (p.IsCorrect)
			{
				val2Cnt++;
			}
		}
		// A merge of k groups counts as joins; placed pieces count beyond their groups. For
		// example, with boardSize 4, 12 groups of which 3 are correct and 3 placed pieces: 16 - 9
		// + 3 - 3 = 7, so the rate is 700 / 16 = 43 after integer division.
		int totalConnection = boardSize * boardSize - (pieceGroups.Count - val2Cnt) + valCnt - val2Cnt;

		DataContainer.Data.currentLevel.record.completeRate = totalConnection * 100 / (boardSize * boardSize);
		DataContainer.Data.currentLevel.SaveContext();
	}

	#region Check
	bool CheckEdge(PieceHandler neighbor)
	{
		// While only border groups are shown, only border pieces can be merged in.
		if (isShowEdgePiece)
		{
			if (neighbor.IsEdge)
			{
				return true;
			}
			return false;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// Check position relationship which is close to another puzzle piece.
	/// </summary>
	/// <param name="piece">source puzzle piece</param>
	/// <param name="neighbor">target puzzle</param>
	bool IsNearbyPiece(PieceHandler piece, PieceHandler neighbor, string direction, int eulerZ)
	{
		var piecePosition = piece.gameObject.transform.position;
		var neightborPostion = neighbor.gameObject.transform.position;
		var isPos = false;
		// Axis window of one cell ±1 unit before the x2/boardSize scale, times the zoom. For
		// boardSize 4 at zoom 1 that is 4.140625 to 5.140625, around a cell of 4.640625.
		var minCollisionDist = (space - 1f) / boardSize * 2f * zoomScale;
		var maxCollisionDist = (space + 1f) / boardSize * 2f * zoomScale;

		// The side is named in puzzle terms, so it is turned by the group's rotation into the
		// screen direction to test.
		string checkDirection = GetDirection(direction, eulerZ);

		if (checkDirection == "up")
		{
			if (neightborPostion.y - piecePosition.y > minCollisionDist
			    && neightborPostion.y - piecePosition.y < maxCollisionDist)
			{
				isPos = true;
			}
		}
		else if (checkDirection == "right")
		{
			if (neightborPostion.x - piecePosition.x > minCollisionDist
			    && neightborPostion.x - piecePosition.x < maxCollisionDist)
			{
				isPos = true;
			}
		}
		else if (checkDirection == "down")
		{
			if (piecePosition.y - neightborPostion.y > minCollisionDist
			    && piecePosition.y - neightborPostion.y < maxCollisionDist)
			{
				isPos = true;
			}
		}
		else if (checkDirection == "left")
		{
			if (piecePosition.x - neightborPostion.x > minCollisionDist
			    && piecePosition.x - neightborPostion.x < maxCollisionDist)
			{
				isPos = true;
			}
		}
		piecePosition.z = 0f;
		neightborPostion.z = 0f;

		float diff = Vector3.Distance(piecePosition, neightborPostion);

		// Both the axis offset and the flat distance must fit. The distance window is tighter,
		// ±0.7: 4.290625 to 4.990625 in the same example.
		if (isPos && diff > (space - 0.7f) / boardSize * 2f * zoomScale
		    && diff < (space + 0.7f) / boardSize * 2f * zoomScale)
		{
			return true;
		}
		return false;
	}

	string GetDirection(string originDirection, int eulerZ)
	{
		// Maps a puzzle-frame side to its screen direction after a Z rotation. For example, "up"
		// at 90 becomes "left". Any angle other than 0, 90 or 180 is treated as 270.
		string val = "up";
		if (originDirection == "up")
		{
			if (eulerZ == 0)
			{
				val = "up";
			}
			else if (eulerZ == 90)
			{
				val = "left";
			}
			else if (eulerZ == 180)
			{
				val = "down";
			}
			else
			{
				val = "right";
			}
		}
		else if (originDirection == "right")
		{
			if (eulerZ == 0)
			{
				val = "right";
			}
			else if (eulerZ == 90)
			{
				val = "up";
			}
			else if (eulerZ == 180)
			{
				val = "left";
			}
			else
			{
				val = "down";
			}
		}
		else if (originDirection == "down")
		{
			if (eulerZ == 0)
			{
				val = "down";
			}
			else if (eulerZ == 90)
			{
				val = "right";
			}
			else if (eulerZ == 180)
			{
				val = "up";
			}
			else
			{
				val = "left";
			}
		}
		else // left
		{
			if (eulerZ == 0)
			{
				val = "left";
			}
			else if (eulerZ == 90)
			{
				val = "down";
			}
			else if (eulerZ == 180)
			{
				val = "right";
			}
			else
			{
				val = "up";
			}
		}

		return val;
	}

	bool IsSameRotation(PieceHandler neighbor, PieceGroupHandler checkPieceGroup)
	{
		// Compares the rounded world Z angles of the neighbour's group and the moved group.
		if (Mathf.Round(neighbor.gameObject.transform.parent.transform.eulerAngles.z)
		    == Mathf.Round(checkPieceGroup.gameObject.transform.eulerAngles.z))
		{
			return true;
		}
		return false;
	}
	#endregion // Check

	#region Get info
	void SetPositionInfo()
	{
		// Converts the bottom-left screen corner to world space and mirrors it, so the bounds are
		// symmetric about the origin.
		var vec = viewCamera.ScreenToWorldPoint(Vector3.zero);
		screenPosition[0] = Mathf.Abs(vec.y);
		screenPosition[1] = Mathf.Abs(vec.x);
		screenPosition[2] = -Mathf.Abs(vec.y);
		screenPosition[3] = -Mathf.Abs(vec.x);
	}

	Vector3 GetPieceDistance(Vector3 pieceGroupPos, Vector3 mousePos, Vector3 prevMousePos, PieceGroupHandler pieceGroup)
	{
		var distance = mousePos - prevMousePos;
		distance.z = 0f;
		// Half extents use 0.375 of a cell per covered cell. An axis whose move would push the
		// group past a screen edge is zeroed, while the other axis still moves.
		var halfCellSize = space / boardSize * 0.75f;
		var puzzlePieceHWidth = halfCellSize * (pieceGroup.maxX - pieceGroup.minX + 1);
		var puzzlePieceHHeight = halfCellSize * (pieceGroup.maxY - pieceGroup.minY + 1);
		if (pieceGroupPos.y + distance.y > screenPosition[0] - puzzlePieceHHeight || pieceGroupPos.y + distance.y < screenPosition[2] + puzzlePieceHHeight)
		{
			distance.y = 0f;
		}
		if (pieceGroupPos.x + distance.x > screenPosition[1] - puzzlePieceHWidth || pieceGroupPos.x + distance.x < screenPosition[3] + puzzlePieceHWidth)
		{
			distance.x = 0f;
		}
		return distance;
	}

	Vector3 GetFormDistance(Vector3 formPos, Vector3 mousePos, Vector3 prevMousePos)
	{
		var distance = mousePos - prevMousePos;
		// Bounds grow with zoom. At zoom 1 they are zero, so any move off the origin is cancelled;
		// at 1.5 the form may move up to half the screen either way.
		float scaleVal = zoomScale - 1f;
		if (formPos.y + distance.y > screenPosition[0] * scaleVal || formPos.y + distance.y < screenPosition[2] * scaleVal)
		{
			distance.y = 0f;
		}
		if (formPos.x + distance.x > screenPosition[1] * scaleVal || formPos.x + distance.x < screenPosition[3] * scaleVal)
		{
			distance.x = 0f;
		}
		distance.z = 0f;

		return distance;
	}

	PieceHandler GetFrontPiece(RaycastHit[] hits)
	{
		PieceHandler hitTarget = null;
		// Picks the hit piece with the smallest world z, and returns null when no hit has a
		// PieceHandler.
		foreach (var h in hits)
		{
			var piece = h.collider.gameObject.GetComponent<PieceHandler>();
			if (piece != null)
			{
				if (hitTarget == null)
				{
					hitTarget = piece;
				}
				else if (piece.gameObject.transform.position.z < hitTarget.gameObject.transform.position.z)
				{
					hitTarget = piece;
				}
			}
		}
		return hitTarget;
	}

	bool IsComplete()
	{
		// One group means every piece is joined. Otherwise every piece must be on its board spot;
		// an empty piece list also counts as complete.
		if (pieceGroups.Count == 1)       // Puzzle expected whole one.
			return true;

		bool val = true;
		foreach (var p in pieces)
		{
			val = p.IsSetPutPos;
			if (!val)
				break;
		}
		return val;
	}

	bool IsCompleteEdge()
	{
		// True when every border piece is placed. Otherwise it checks only the first group holding
		// a border piece, which must hold all 4 * (boardSize - 1) of them, for example 12 on a 4x4
		// board.
		bool val = true;
		foreach (var p in pieces)
		{
			if (p.IsEdge && !p.IsSetPutPos)
			{
				val = false;
				break;
			}
		}

		if (val) return val;

		foreach (var group in pieceGroups)
		{
			if (group.IsHasEdgePiece)
			{
				int cnt = 0;
				foreach (var p in group.connectedPieces)
				{
					if (p.IsEdge)
					{
						cnt++;
					}
				}
				if (cnt == (boardSize - 1) * 4)
				{
					val = true;
				}
				break;
			}
		}
		return val;
	}

	void DoCompleteAnimation()
	{
		// Shows the full image. If the puzzle ended as one group, the pieces fade and the image
		// moves forward to z 0 to take their place.
		hintPreview.transform.localScale = new Vector3(space, space, 1f);
		
		if (pieceGroups.Count == 1)
		{
			foreach (var p in pieces)
			{
				p.FadeOut();
			}
			hintPreview.transform.localPosition = new Vector3(0f, 0f, 0f);
		}
		
		PriveLio.GameObjectExt.FadeIn(hintPreview.gameObject, 0.7f, 1f);
		
		// Undoes any zoom-in before the whole puzzle shrinks to 0.75 and slides to (-5.5, 2.3) for
		// the result screen.
		if (zoomScale > 1f)
		{
			HOTween.To(transform, 0.7f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.Linear));
			HOTween.To(transform, 0.7f, new TweenParms().Prop("localPosition", Vector3.zero).Ease(EaseType.Linear));
		}
		HOTween.To(puzzles.transform, 0.7f, new TweenParms().Prop("localScale", new Vector3(0.75f, 0.75f, 1f)).Ease(EaseType.Linear));
		HOTween.To(puzzles.transform, 0.7f, new TweenParms().Prop("localPosition", new Vector3(-5.5f, 2.3f, 0f)).Ease(EaseType.Linear));
	}
	#endregion // Get info
}
