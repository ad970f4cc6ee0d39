using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

/// <summary>Runs the start (host/) as its own process, as the README does, on a script of commands.</summary>
static class GameHost
{
	public static string NewDataFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "puzzle-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>Launches the start inside the test's own process, its game data read anew as in a new process.</summary>
	public static HostRunner InProcess(params string[] settings)
	{
		typeof(DataContainer<Data.Root>).GetField("data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		return new HostRunner(settings);
	}

	/// <summary>Launches the game with these settings, feeds it the commands and returns all it printed.</summary>
	public static string Run(string commands, params string[] settings)
	{
		ProcessStartInfo info = new ProcessStartInfo("dotnet") {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
		};
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
		foreach (string s in settings)
			info.ArgumentList.Add(s);
		using (Process p = Process.Start(info)) {
			var err = p.StandardError.ReadToEndAsync();
			p.StandardInput.Write(commands.Replace("; ", "\n") + "\n");
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			if (!p.WaitForExit(120000))
				p.Kill();
			return output + err.Result;
		}
	}
}
