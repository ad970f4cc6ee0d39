// Stands in for the device's native side (PriveLio.NativeInterface): the camera and the photo album
// hand back the photo file named by the host's setting (EngineHost.PhotoPath), or an empty path
// when there is none (a cancelled pick); quitting asks the engine to quit.
using System;
using System.IO;
using UnityEngine;

namespace PriveLio
{
	public static class NativeInterface
	{
		public static void TakePhoto(int width, int height, string tempName, Action<string> callback)
		{
			Pick("camera", callback);
		}

		public static void SelectAlbum(int width, int height, string tempName, Action<string> callback)
		{
			Pick("album", callback);
		}

		public static void ApplicationQuit()
		{
			Debug.Log("native: quit");
			Application.Quit();
		}

		static void Pick(string source, Action<string> callback)
		{
			string path = EngineHost.PhotoPath;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				path = string.Empty;
			Debug.Log("native: " + source + " gives " + (path.Length > 0 ? path : "nothing"));
			if (callback != null)
				callback(path);
		}
	}
}
