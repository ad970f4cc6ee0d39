// Stands in for the analytics service (DWATTHelper): each event is kept in Events and logged.
using System.Collections.Generic;
using UnityEngine;

public static class DWATTHelper
{
	// Every event so far, oldest first, written "name(arg, arg, ...)", e.g. "logEvent(OPTIONS, PIECE.SET, 0)".
	public static readonly List<string> Events = new List<string>();

	public static void logEvent(string name, string a, string b) { Record("logEvent", name, a, b); }
	public static void logEvent(string name, string a, string b, string c) { Record("logEvent", name, a, b, c); }
	public static void startStageEvent(string stage) { Record("startStageEvent", stage); }
	public static void endStageEvent(bool cleared, bool flag) { Record("endStageEvent", cleared.ToString(), flag.ToString()); }
	public static void logItemBuy(string itemId, int count, string where) { Record("logItemBuy", itemId, count.ToString(), where); }
	public static void logItemEarn(string itemId, int count, string where) { Record("logItemEarn", itemId, count.ToString(), where); }
	public static void logItemUse(string itemId, int count, string where) { Record("logItemUse", itemId, count.ToString(), where); }

	static void Record(string kind, params string[] args)
	{
		string line = kind + "(" + string.Join(", ", args) + ")";
		Events.Add(line);
		Debug.Log("analytics: " + line);
	}
}
