// Stands in for the Unity engine's runtime services (Time, Screen, Application, Debug) and adds the
// stand-in-only EngineHost through which the host starts the world and runs frames.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string DataPath = Path.Combine(Path.GetTempPath(), "gamedata");
		public static string ServerPath;
		public static string PhotoPath;
		public const float FrameTime = 1f / 30f;
		public static bool QuitRequested;
		public static event Action OnFrame;

		// Resets the whole world and applies the settings.
		public static void Start(string dataPath, string serverPath, int screenWidth, int screenHeight, float dpi, int seed, string photoPath)
		{
			Runtime.Reset();
			Loader.Reset();
			DataPath = dataPath;
			ServerPath = serverPath;
			PhotoPath = photoPath;
			if (!string.IsNullOrEmpty(dataPath)) Directory.CreateDirectory(dataPath);
			Screen.width = screenWidth;
			Screen.height = screenHeight;
			Screen.dpi = dpi;
			Random.Seed(seed);
			Time.Reset();
			PlayerPrefs.Reload();
			Resources.ClearCache();
			Input.Reset();
			QuitRequested = false;
		}

		public static void Frame() { Runtime.Frame(); }
		public static List<GameObject> AllObjects() { return Runtime.Objects.FindAll(g => !g.destroyed); }

		internal static void RaiseFrame() { var f = OnFrame; if (f != null) f(); }
		internal static void Log(string line)
		{
			Console.WriteLine(line);
		}
	}

	public static class Time
	{
		static float t;
		static int frames;
		internal static void Reset() { t = 0; frames = 0; }
		internal static void Advance(float dt) { t += dt; frames++; }
		public static float time { get { return t; } }
		public static float realtimeSinceStartup { get { return t; } }
		public static float deltaTime { get { return EngineHost.FrameTime; } }
		public static int frameCount { get { return frames; } }
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 640;
		public static int height { get; internal set; } = 960;
		public static float dpi { get; internal set; } = 320f;
	}


	public static class Application
	{
		public static string persistentDataPath { get { return EngineHost.DataPath; } }
		// Takes effect at the end of the frame (Runtime.Quit).
		public static void Quit() { EngineHost.QuitRequested = true; }
		// Builds the scene's root object at once (see Loader).
		public static void LoadLevelAdditive(string name) { Loader.LoadScene(name); }
	}

	public static class Debug
	{
		public static void Log(object message) { EngineHost.Log(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { EngineHost.Log("[Warning] " + message); }
		public static void LogError(object message) { EngineHost.Log("[Error] " + message); }
	}
}
