/*
 * Tracks touches on the puzzle board and turns them into piece drags, board pans and pinch zooms.
 * Each frame, BeginUpdate clears the shared list, UpdateTouch runs on each touch's struct and
 * appends a copy, and EndUpdate reads the touches that hold no piece. One such touch pans the
 * board and two zoom it, and both paths clamp the board to the view. Static state from Init
 * (board, view rectangle, pixel-to-world factors, callbacks, scale) and from SetBoardSize (inner
 * clamp rectangle) is shared by all instances, so Init must run before any touch is handled.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PriveLio;
using Holoville.HOTween;

struct TouchInfo {
	public Touch touch;
	public Vector2 initialWorldPos;
	public Vector2 currentWorldPos;

	public PieceGroupHandler piece;
	public Vector2 piecePickPos;
	/// <summary>
	/// True until the touch has moved 0.5 world units or more from where it started; once false, it
	/// stays false for that touch.
	/// </summary>
	public bool notMoved;
	
	/// <summary>
	/// This is static, so it reflects the most recent Pick by any touch, not only this one.
	/// </summary>
	private static bool isTouchOptionBtn;
	public bool IsTouchOptionBtn {
		get { return isTouchOptionBtn; }
	}
	
	/// <summary>
	/// Holds copies, because TouchInfo is a struct; later changes to a caller's value do not appear
	/// here.
	/// </summary>
	public static List<TouchInfo> activeTouches = new List<TouchInfo>();
	/// <summary>
	/// Finger ids of the current pinch pair; both are set to -1 when a pinch ends.
	/// </summary>
	private static int[] zoomFingers = new int[2];
	/// <summary>
	/// Together with offsetF, this converts pixels to world units: offsetF moves the origin to the
	/// screen centre, and scaleF gives world units per pixel.
	/// </summary>
	private static Vector2 scaleF;
	private static Vector2 offsetF;
	
	private static Transform board;
	private static float boardScale;
	
	private static float pickOffsetY;
	private static Rect viewRect;
	/// <summary>
	/// The view rectangle pulled in by half a cell on each side; a dragged piece's position is
	/// clamped to it.
	/// </summary>
	private static Rect viewRectInner;
	private static System.Action<TouchInfo> onPieceMoveBegin;
	private static System.Action<TouchInfo> onPieceMoveDone;
	private static System.Action<float> onChangeScale;
	private static System.Action onHintPreviewOff;
	
	private static Vector2 singleFingerOffset;
	private static bool singleFinger = false;

	/// <summary>
	/// Z-order counter for picked pieces: each pick uses the value and then increments it, so the
	/// most recently picked piece lies nearest the camera.
	/// </summary>
	private static int depth = 0;
	
	/// <summary>
	/// Sets all the shared state. boardScale starts at 0.9 on tablets and 1 otherwise and is
	/// reported through onChangeScale immediately, so that callback must be non-null. depth
	/// restarts at 0.
	/// </summary>
	public static void Init(Camera cam, Transform t, 
		System.Action<TouchInfo> _onPieceMoveBegin, 
		System.Action<TouchInfo> _onPieceMoveDone,
		System.Action<float> _onChangeScale,
		System.Action _onHintPreviewOff) 
	{
		board = t;
		
		pickOffsetY = BMTool.ConvertMillimeterToWorldLength(cam, 3f);
		
		onPieceMoveBegin = _onPieceMoveBegin;
		onPieceMoveDone = _onPieceMoveDone;
		onChangeScale = _onChangeScale;
		onHintPreviewOff = _onHintPreviewOff;
		
		tk2dCamera tk2Dcam = cam.gameObject.GetComponent<tk2dCamera>();
		viewRect = tk2Dcam.ScreenExtents;
		
		// For example, 20 world units across 1000 pixels gives scaleF.x = 0.02.
		scaleF = new Vector2(viewRect.width / cam.pixelWidth, viewRect.height / cam.pixelHeight);
		offsetF = new Vector2(-cam.pixelWidth * 0.5f, -cam.pixelHeight * 0.5f);
		
		if (BMTool.IsTablet()) {
			boardScale = 0.9f;
		} else {
			boardScale = 1f;
		}
		
		onChangeScale(boardScale);
		
		depth = 0;
	}
	
	/// <summary>
	/// Must run after Init, because it copies viewRect. The inset w is half of 20/size: with size
	/// 4, 20/4*0.5 = 2.5, so each edge moves in by 2.5 units.
	/// </summary>
	public static void SetBoardSize(int size) {
		viewRectInner = viewRect;
		float w = 20f / size * 0.5f;
		viewRectInner.min += new Vector2(w, w);
		viewRectInner.max -= new Vector2(w, w);
	}
	
	/// <summary>
	/// For example, on a 1000x500 screen the centre pixel (500,250) maps to (0,0).
	/// </summary>
	static Vector2 ToWorldPos(Vector2 pixelPos) {
		return new Vector2(
			(pixelPos.x + offsetF.x) * scaleF.x,
			(pixelPos.y + offsetF.y) * scaleF.y);
	}
	
	/// <summary>
	/// Casts a ray along +z from z = -100 and walks the hits from lowest z first. A SideMenu hit
	/// ends the pick with null. An OptionBtn hit sets the flag and is skipped, as are other
	/// non-piece colliders and any piece group that is still tweening. Returns the group of the
	/// first remaining piece, or null.
	/// </summary>
	private static PieceGroupHandler Pick(Vector2 worldPos) {
		Ray ray = new Ray(new Vector3(worldPos.x, worldPos.y, -100), Vector3.forward);
		
		RaycastHit[] hits = 
			Physics.RaycastAll(ray).OrderBy(p => p.transform.position.z).ToArray();
		
		if (hits.Length > 0) {
			// The flag is cleared only when something is hit; with no hits it keeps its previous
			// value.
			isTouchOptionBtn = false;
			foreach (RaycastHit hit in hits) {
				PieceHandler piece = hit.collider.gameObject.GetComponent<PieceHandler>();
				if (piece == null){
					if (hit.collider.tag == "SideMenu"){
						return null;
					}
					else if (hit.collider.tag == "OptionBtn"){
						isTouchOptionBtn = true;
					}
					continue;
				}
				
				// Assumes each piece is a direct child of a PieceGroupHandler object, so the whole
				// group is what gets dragged.
				PieceGroupHandler pieceGroup = piece.transform.parent.GetComponent<PieceGroupHandler>();
				if (HOTween.IsTweening(pieceGroup.transform)) {
					continue;
				}
				return pieceGroup;
			}
		}

		return null;
	}

	public static void BeginUpdate() {
		activeTouches.Clear();
	}
	
	public static void EndUpdate() {
		TouchInfo[] noPieceTouches = 
			activeTouches.Where(t => t.piece == null).ToArray();
			
		// Any count other than one ends the pan, so the next single-finger frame captures a fresh
		// offset.
		if (noPieceTouches.Length != 1) {
			singleFinger = false;
		}
		
		if (noPieceTouches.Length == 1) {
			// single finger
			TouchInfo t = noPieceTouches[0];
			// On the first frame of a pan, the board's position less the finger's offset so far is
			// captured, since t is a copy, so the pan is relative to this moment.
			if (!singleFinger) {
				singleFingerOffset = (Vector2)board.localPosition - t.Offset;
				singleFinger = true;
			}
			
			if (t.touch.phase == TouchPhase.Moved) {
				// The board follows the finger's total travel since it touched down, added to the
				// offset captured at the start of the pan.
				board.localPosition = t.Offset + singleFingerOffset;
				FixPuzzleCtrlPosition();
			}
		} else if (noPieceTouches.Length == 2) {
			// pinch
			if (noPieceTouches[0].touch.fingerId == zoomFingers[0] && noPieceTouches[1].touch.fingerId == zoomFingers[1]) {
				Vector2 initialVec = noPieceTouches[0].initialWorldPos - noPieceTouches[1].initialWorldPos;
				Vector2 currentVec = noPieceTouches[0].currentWorldPos - noPieceTouches[1].currentWorldPos;
				
				// The ratio of the current to the initial finger distance is multiplied by the
				// committed scale and clamped to 1–2.5. For example, fingers starting 4 apart and
				// now 6 apart at scale 1.2 give 1.5*1.2 = 1.8.
				float pinchScaleF = currentVec.magnitude / initialVec.magnitude;
				pinchScaleF = Mathf.Clamp(boardScale * pinchScaleF, 1f, 2.5f);
				
				board.localScale = new Vector3(pinchScaleF, pinchScaleF, 1f);
				
				// When either finger lifts, the scale is committed and reported, and the pair is
				// cleared.
				if (noPieceTouches[0].touch.phase == TouchPhase.Ended || noPieceTouches[1].touch.phase == TouchPhase.Ended) {
					boardScale = board.localScale.x;
					onChangeScale(boardScale);
					
					zoomFingers[0] = -1;
					zoomFingers[1] = -1;
				}
			} else {
				boardScale = board.localScale.x;
				onChangeScale(boardScale);
				
				zoomFingers[0] = noPieceTouches[0].touch.fingerId;
				zoomFingers[1] = noPieceTouches[1].touch.fingerId;
			}
			
			FixPuzzleCtrlPosition();
		}
	}
	
	/// <summary>
	/// Keeps the scaled board covering the view: at scale s the board may move (s-1) half-widths
	/// from the view centre on each axis. For example, width 20 at scale 1.5 allows x within the
	/// centre ±5, and at scale 1 the board is pinned to the centre. z is forced to 0.
	/// </summary>
	static void FixPuzzleCtrlPosition() {
		Vector3 pos = board.position;
		
		float k = ( board.transform.localScale.x - 1f );
		float xOffset = viewRect.width * 0.5f * k;
		float yOffset = viewRect.height * 0.5f * k;
		
		if (pos.y > viewRect.center.y + yOffset) {
			pos.y = viewRect.center.y + yOffset;
		}
		
		if (pos.x > viewRect.center.x + xOffset) {
			pos.x = viewRect.center.x + xOffset;
		}
		
		if (pos.y < viewRect.center.y - yOffset) {
			pos.y = viewRect.center.y - yOffset;
		}
		
		if (pos.x < viewRect.center.x - xOffset) {
			pos.x = viewRect.center.x - xOffset;
		}
		
		pos.z = 0f;
		board.position = pos;
	}

	Vector2 Offset {
		get {
			return currentWorldPos - initialWorldPos;
		}
	}
	
	void ResetWorldPosToCurrent() {
		initialWorldPos = currentWorldPos;
	}

	/// <summary>
	/// Does nothing while PuzzleCtrl.isPossibleMove is false; the touch is not even added to
	/// activeTouches.
	/// </summary>
	public void UpdateTouch(Touch t) {
		if(!PuzzleCtrl.isPossibleMove){
			return;
		}
		
		touch = t;
		
		TouchPhase phase = touch.phase;
		Vector2 screenPos = touch.position;
		
		switch (phase) {
		case TouchPhase.Began:
			initialWorldPos = ToWorldPos(screenPos);
			currentWorldPos = initialWorldPos;

			piece = Pick(initialWorldPos);
			if (piece != null) {
				// The counter first jumps to boardSize squared, so a picked piece's z starts at
				// -0.001*boardSize² and each later pick goes further negative.
				if (depth < PuzzleCtrl.boardSize * PuzzleCtrl.boardSize) {
					depth = PuzzleCtrl.boardSize * PuzzleCtrl.boardSize;
				}
				
				piece.transform.SetLocalPositionZ(-0.001f * depth++);
				
				// Offset from the finger to the piece's origin, kept so the piece keeps its grip
				// point instead of jumping under the finger.
				piecePickPos = new Vector2(piece.transform.position.x, piece.transform.position.y) - initialWorldPos;
				if (onPieceMoveBegin != null) {
					onPieceMoveBegin(this);
				}
			}
			notMoved = true;
			break;
		case TouchPhase.Ended:
			currentWorldPos = ToWorldPos(screenPos);
			if (piece != null) {
				if (onPieceMoveDone != null) {
					onPieceMoveDone(this);
				}
			}
			break;
		case TouchPhase.Moved:
		case TouchPhase.Stationary:
			currentWorldPos = ToWorldPos(screenPos);
			
			if (notMoved) {
				notMoved = Vector2.Distance(initialWorldPos, currentWorldPos) < 0.5f;
			}
			
			if (piece != null) {
				// No drag happens while the static option-button flag is set.
				if(!IsTouchOptionBtn){
					Vector3 pos = currentWorldPos + piecePickPos;
					pos.x = Mathf.Clamp(pos.x, viewRectInner.min.x, viewRectInner.max.x);
					pos.y = Mathf.Clamp(pos.y, viewRectInner.min.y, viewRectInner.max.y);
					pos.z = piece.transform.position.z;
					piece.transform.position = pos;
					
					if(PuzzleCtrl.isShowHintPreview){
						// Moving the piece to within 10.4 of the board origin in local x turns the
						// hint preview off.
						if( Mathf.Abs(piece.transform.localPosition.x) < 10.4f ){
							if (onHintPreviewOff != null) {
								onHintPreviewOff();
							}
						}
					}
				}			
			} else {
				// A touch that started on empty board can still grab a piece it slides onto, but
				// only while the board is not zoomed in.
				if (board.localScale.x <= 1f) {
					piece = Pick(currentWorldPos);
				}
			}
			break;
		}
		// A copy is appended after each update, including on Ended, so EndUpdate sees touches as
		// they finish.
		activeTouches.Add(this);
	}
}
