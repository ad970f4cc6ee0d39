// Stands in for the Unity engine's Input (touches, mouse, keys), fed by the host through the stand-in-only
// Input.SetTouches / SetMouse / SetKeyDown. As on a phone, a single touch also drives the mouse calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Home = 278, Menu = 319, Mouse0 = 323, Mouse1 = 324
	}

	public struct Touch
	{
		public Touch(int fingerId, TouchPhase phase, Vector2 position)
		{
			this.fingerId = fingerId; this.phase = phase; this.position = position;
			deltaPosition = Vector2.zero; deltaTime = EngineHost.FrameTime; tapCount = 1;
		}
		public int fingerId { get; set; }
		public TouchPhase phase { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
	}

	public static class Input
	{
		static Touch[] touchList = new Touch[0];
		static readonly Dictionary<int, Vector2> lastTouchPos = new Dictionary<int, Vector2>();
		static int mouseState;          // 0 none, 1 down, 2 held, 3 up
		static Vector3 mousePos;
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		internal static void Reset()
		{
			touchList = new Touch[0]; lastTouchPos.Clear(); mouseState = 0; mousePos = Vector3.zero; keysDown.Clear();
		}

		// ---- host feeding ----
		// For one frame. deltaPosition is filled from the finger's last position.
		public static void SetTouches(Touch[] touches)
		{
			touchList = touches == null ? new Touch[0] : (Touch[])touches.Clone();
			for (int i = 0; i < touchList.Length; i++)
			{
				Vector2 last;
				if (touchList[i].phase != TouchPhase.Began && lastTouchPos.TryGetValue(touchList[i].fingerId, out last))
					touchList[i].deltaPosition = touchList[i].position - last;
				lastTouchPos[touchList[i].fingerId] = touchList[i].position;
			}
			if (touchList.Length > 0)
			{
				var t = touchList[0];
				mousePos = new Vector3(t.position.x, t.position.y, 0);
				mouseState = t.phase == TouchPhase.Began ? 1 : t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled ? 3 : 2;
			}
		}
		// state: 0 none, 1 down, 2 held, 3 up. Down turns into held, and up into none, after the frame.
		public static void SetMouse(int state, Vector3 pos) { mouseState = state; mousePos = pos; }
		// For one frame.
		public static void SetKeyDown(KeyCode key) { keysDown.Add(key); }

		internal static void EndFrame()
		{
			foreach (var t in touchList)
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) lastTouchPos.Remove(t.fingerId);
			touchList = new Touch[0];
			keysDown.Clear();
			if (mouseState == 1) mouseState = 2;
			else if (mouseState == 3) mouseState = 0;
		}

		// ---- the engine's API ----
		public static int touchCount { get { return touchList.Length; } }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
		public static Touch GetTouch(int index) { return touchList[index]; }
		public static bool multiTouchEnabled = true;
		public static Vector3 mousePosition { get { return mousePos; } }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseState == 1; }
		public static bool GetMouseButton(int button) { return button == 0 && (mouseState == 1 || mouseState == 2); }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseState == 3; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetKey(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool anyKeyDown { get { return keysDown.Count > 0 || mouseState == 1; } }
	}
}
