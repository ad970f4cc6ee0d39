// Stands in for the Unity engine's Input (touches, mouse, keys), fed by the host through the stand-in-only
// Input.SetTouches / SetMouse / SetKeyDown. As on a phone, a single touch also drives the mouse calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended }

	public enum KeyCode
	{
		Escape = 27
	}

	public struct Touch
	{
		public Touch(int fingerId, TouchPhase phase, Vector2 position)
		{
			this.fingerId = fingerId; this.phase = phase; this.position = position;
		}
		public int fingerId { get; set; }
		public TouchPhase phase { get; set; }
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		static Touch[] touchList = new Touch[0];
		static int mouseState;          // 0 none, 1 down, 2 held, 3 up
		static Vector3 mousePos;
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		internal static void Reset()
		{
			touchList = new Touch[0]; mouseState = 0; mousePos = Vector3.zero; keysDown.Clear();
		}

		// ---- host feeding ----
		// For one frame.
		public static void SetTouches(Touch[] touches)
		{
			touchList = touches == null ? new Touch[0] : (Touch[])touches.Clone();
			if (touchList.Length > 0)
			{
				var t = touchList[0];
				mousePos = new Vector3(t.position.x, t.position.y, 0);
				mouseState = t.phase == TouchPhase.Began ? 1 : t.phase == TouchPhase.Ended ? 3 : 2;
			}
		}
		// state: 0 none, 1 down, 2 held, 3 up. Down turns into held, and up into none, after the frame.
		public static void SetMouse(int state, Vector3 pos) { mouseState = state; mousePos = pos; }
		// For one frame.
		public static void SetKeyDown(KeyCode key) { keysDown.Add(key); }

		internal static void EndFrame()
		{
			touchList = new Touch[0];
			keysDown.Clear();
			if (mouseState == 1) mouseState = 2;
			else if (mouseState == 3) mouseState = 0;
		}

		// ---- the engine's API ----
		public static int touchCount { get { return touchList.Length; } }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
		public static Vector3 mousePosition { get { return mousePos; } }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseState == 1; }
		public static bool GetMouseButton(int button) { return button == 0 && (mouseState == 1 || mouseState == 2); }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseState == 3; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
	}
}
