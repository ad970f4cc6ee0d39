// Stands in for the device's local reminders (PriveLio.Alarm): they are kept in Registered and logged.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriveLio
{
	public static class Alarm
	{
		public class Entry
		{
			public string title;
			public string message;
			public DateTime when;
			public bool enableSound;
		}

		// The reminders now set, in the order they were registered.
		public static readonly List<Entry> Registered = new List<Entry>();

		public static void AllUnRegister()
		{
			Registered.Clear();
			Debug.Log("alarm: all unregistered");
		}

		public static void Register(string title, string message, DateTime when, bool enableSound)
		{
			Registered.Add(new Entry { title = title, message = message, when = when, enableSound = enableSound });
			Debug.Log("alarm: " + when.ToString("yyyy/MM/dd HH:mm:ss") + " \"" + title + "\" \"" + message + "\"");
		}
	}
}
