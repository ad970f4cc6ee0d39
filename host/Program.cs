// The start: a console program that plays Unity's part. It loads the start scene (one object holding
// Director, SoundManager and InputManager, beside the main camera), runs frames and reads commands,
// one a line, from standard input. README.md lists the commands and settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Drives the game from text: the constructor reads the settings and builds the start scene, and
/// each Run call performs one command and advances the game by the frames that command needs.
/// </summary>
public class HostRunner
{
	public HostRunner(string[] args)
	{
		string data = "data", server = null, photo = null;
		int width = 1920, height = 1080, seed = 1;
		float dpi = 420f;
		// Settings come in pairs of a name and a value. A name left without a value at the end is
		// ignored, and an unknown name throws. For example, "--screen 1280x720" gives width 1280
		// and height 720.
		for (int i = 0; i + 1 < args.Length; i += 2) {
			string value = args[i + 1];
			switch (args[i]) {
			case "--data": data = value; break;
			case "--server": server = value; break;
			case "--photo": photo = value; break;
			case "--seed": seed = int.Parse(value); break;
			case "--dpi": dpi = float.Parse(value, CultureInfo.InvariantCulture); break;
			case "--screen":
				string[] wh = value.Split('x');
				width = int.Parse(wh[0]);
				height = int.Parse(wh[1]);
				break;
			default: throw new ArgumentException("unknown setting " + args[i]);
			}
		}
		// The data folder is created if it is missing, and every path is made absolute before the
		// engine starts.
		Directory.CreateDirectory(data);
		EngineHost.Start(Path.GetFullPath(data), server == null ? null : Path.GetFullPath(server), width, height, dpi, seed,
			photo == null ? null : Path.GetFullPath(photo));

		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>().orthographic = true;
		camera.AddComponent<tk2dCamera>();
		GameObject start = new GameObject("Director");
		start.AddComponent<Director>();
		start.AddComponent<SoundManager>();
		start.AddComponent<InputManager>();
		// One frame runs before the first command is read.
		EngineHost.Frame();
	}

	public bool Quit { get { return EngineHost.QuitRequested; } }

	/// <summary>Runs one command line; returns false when the line is not understood.</summary>
	public bool Run(string line)
	{
		// A line of only spaces, or one whose first word starts with '#', is a comment and counts
		// as understood.
		string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#"))
			return true;
		switch (w[0]) {
		case "frames": Frames(int.Parse(w[1])); return true;
		// Runs ceil(T / FrameTime) frames. For example, T 0.5 with FrameTime 0.02 gives 25 frames,
		// and T 0.51 gives 26.
		case "wait": Frames((int)Math.Ceiling(Number(w[1]) / EngineHost.FrameTime)); return true;
		case "click": return Click(w);
		case "scroll":
			GameObject target = FindObject(w[1]);
			tk2dUIScrollbar bar = target == null ? null : target.GetComponent<tk2dUIScrollbar>();
			if (bar == null) {
				Console.WriteLine("no active scrollbar " + w[1]);
				return true;
			}
			bar.Value = Number(w[2]);
			Frames(1);
			return true;
		case "touch":
			// FINGER PHASE X Y, repeated for more fingers in the same frame (a pinch).
			var touches = new List<Touch>();
			// Each finger takes four words, and a group of fewer than four at the end is dropped.
			// The phase is matched without regard to case, so "began" works.
			for (int i = 1; i + 3 < w.Length; i += 4)
				touches.Add(new Touch(int.Parse(w[i]), (TouchPhase)Enum.Parse(typeof(TouchPhase), w[i + 1], true), new Vector2(Number(w[i + 2]), Number(w[i + 3]))));
			Input.SetTouches(touches.ToArray());
			Frames(1);
			return true;
		case "mouse":
			// down, drag and up give states 1, 2 and 3; any other word gives -1.
			int state = Array.IndexOf(new[] { "", "down", "drag", "up" }, w[1]);
			Input.SetMouse(state, new Vector3(Number(w[2]), Number(w[3]), 0f));
			Frames(1);
			// After the frame, down or drag leaves the button reported as held (2) for the next
			// frames, and up leaves it released (0). No frame runs for this state.
			Input.SetMouse(state == 3 ? 0 : 2, new Vector3(Number(w[2]), Number(w[3]), 0f));
			if (state == 3) Input.SetMouse(0, new Vector3(Number(w[2]), Number(w[3]), 0f));
			return true;
		case "escape":
			Input.SetKeyDown(KeyCode.Escape);
			Frames(1);
			return true;
		case "pause":
			// Both pause and resume are delivered before the single frame runs.
			Broadcast("OnApplicationPause", true);
			Broadcast("OnApplicationPause", false);
			Frames(1);
			return true;
		case "screen": Screen(); return true;
		}
		// Main prints "unknown command" for this.
		return false;
	}

	void Frames(int n)
	{
		// A quit (ExitPopup's Yes) ends the game with the frame it was asked in.
		for (int i = 0; i < n; i++) {
			EngineHost.Frame();
			// The loop stops on the frame a quit is asked for, even if more frames were requested.
			if (Quit) break;
		}
	}

	static float Number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static List<GameObject> Active()
	{
		return EngineHost.AllObjects().Where(o => o != null && o.activeInHierarchy).ToList();
	}

	/// <summary>NAME or NAME#N: the N-th (from 1) active object of that name.</summary>
	static GameObject FindObject(string spec)
	{
		// "Button#2" gives the second active object named Button, in AllObjects order. A number
		// past the last match gives null.
		string[] p = spec.Split('#');
		int n = p.Length > 1 ? int.Parse(p[1]) : 1;
		return Active().Where(o => o.name == p[0]).Skip(n - 1).FirstOrDefault();
	}

	bool Click(string[] w)
	{
		GameObject target = FindObject(w[1]);
		if (target == null) {
			Console.WriteLine("no active object " + w[1]);
			return true;
		}
		Collider collider = target.GetComponent<Collider>();
		// An object with no collider can still be clicked; only a disabled collider blocks it.
		if (collider != null && !collider.enabled) {
			Console.WriteLine("not clickable: " + w[1]);
			return true;
		}
		// The first component, in GetComponents order, that has an instance method of that name
		// (public or not) takes the call.
		foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>()) {
			MethodInfo method = behaviour.GetType().GetMethod(w[2], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method == null)
				continue;
			ParameterInfo[] ps = method.GetParameters();
			object[] values = new object[ps.Length];
			// A Component parameter gets the target's own component of that type. Otherwise the
			// fourth word fills it: as text for string, as text for object unless it starts with a
			// digit or '-' (then an int, so "3" gives 3), and converted to the type for anything
			// else. Any other parameter count gets nulls.
			if (ps.Length == 1) {
				Type t = ps[0].ParameterType;
				if (typeof(Component).IsAssignableFrom(t))
					values[0] = target.GetComponent(t);
				else if (w.Length > 3)
					values[0] = t == typeof(string) || t == typeof(object) && !char.IsDigit(w[3][0]) && w[3][0] != '-' ? (object)w[3]
						: Convert.ChangeType(Number(w[3]), t == typeof(object) ? typeof(int) : t, CultureInfo.InvariantCulture);
			}
			method.Invoke(behaviour, values);
			Frames(1);
			return true;
		}
		Console.WriteLine("no method " + w[2] + " on " + w[1]);
		return true;
	}

	static void Broadcast(string message, object arg)
	{
		// The objects are copied to a list before any message is sent, and the walk goes over that
		// copy.
		foreach (GameObject o in EngineHost.AllObjects().ToList())
			if (o != null && o.activeInHierarchy)
				o.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
	}

	static string PathOf(Transform t)
	{
		// Builds the path from the root down, e.g. "Director/Panel/Label".
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	void Screen()
	{
		Console.WriteLine("scene: " + Scene.CurrentSceneName());
		Console.WriteLine("popups: " + string.Join(", ", Scene.OpenPopupNames()));
		Console.WriteLine("overlays: " + string.Join(", ", Scene.OpenOverlayNames()));
		Camera cam = Scene.SceneCamera;
		foreach (GameObject o in Active()) {
			string shows = Shows(o);
			if (shows == null)
				continue;
			// The position is in screen pixels through the scene camera; with no camera, the world
			// position is printed.
			Vector3 p = cam != null ? cam.WorldToScreenPoint(o.transform.position) : o.transform.position;
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} @({2:0},{3:0})", PathOf(o.transform), shows, p.x, p.y));
		}
	}

	/// <summary>What an object draws: its text, sprite or texture name; null when it draws nothing.</summary>
	static string Shows(GameObject o)
	{
		Vector3 scale = o.transform.lossyScale;
		// A zero scale on either axis makes the object count as drawing nothing.
		if (scale.x == 0f || scale.y == 0f)
			return null;
		tk2dTextMesh text2d = o.GetComponent<tk2dTextMesh>();
		if (text2d != null)
			return "text \"" + text2d.text + "\"";
		TextMesh text = o.GetComponent<TextMesh>();
		if (text != null)
			return "text \"" + text.text + "\"";
		tk2dBaseSprite sprite = o.GetComponent<tk2dBaseSprite>();
		if (sprite != null)
			return sprite.scale.x == 0f || sprite.scale.y == 0f ? null : "sprite " + sprite.CurrentSpriteName;
		Renderer r = o.GetComponent<Renderer>();
		if (r != null && r.enabled && r.sharedMaterial != null && r.sharedMaterial.mainTexture != null)
			return "texture " + r.sharedMaterial.mainTexture.name;
		return null;
	}

	public static void Main(string[] args)
	{
		HostRunner host = new HostRunner(args);
		string line;
		// Stops at a quit or at the end of input.
		while (!host.Quit && (line = Console.ReadLine()) != null) {
			if (!host.Run(line))
				Console.WriteLine("unknown command: " + line);
		}
	}
}
