namespace PriveLio.Diagnostics
{
	// Checks that log an error when they fail; they never throw.
	public static class Debugger
	{
		public static void Assert(bool condition)
		{
			if (!condition)
				UnityEngine.Debug.LogError("Assertion failed");
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition)
				UnityEngine.Debug.LogError("Assertion failed: " + message);
		}
	}
}
