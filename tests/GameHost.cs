using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

/// <summary>Runs the start (host/) as its own process, as the README does, on a script of commands.</summary>
static class GameHost
{
	public const string Png = "Resources/Texture/widgetBG.png";

	public static string NewDataFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "puzzle-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>Sets these PlayerPrefs strings (key, value, ...) in the data folder, the file made if there is none.</summary>
	public static string SetPrefs(string data, params string[] keyValues)
	{
		string path = Path.Combine(data, "PlayerPrefs.json");
		var prefs = System.Text.Json.Nodes.JsonNode.Parse(File.Exists(path) ? File.ReadAllText(path) : "{\"strings\":{}}");
		for (int i = 0; i + 1 < keyValues.Length; i += 2)
			prefs["strings"][keyValues[i]] = keyValues[i + 1];
		File.WriteAllText(path, prefs.ToJsonString());
		return data;
	}

	/// <summary>A picture server folder holding "bundle:asset" zips of one placeholder picture.</summary>
	public static string Server(params string[] bundles)
	{
		string dir = NewDataFolder();
		Directory.CreateDirectory(Path.Combine(dir, "jigsawpuzzleparty"));
		foreach (string[] b in bundles.Select(b => b.Split(':')))
			using (ZipArchive zip = ZipFile.Open(Path.Combine(dir, "jigsawpuzzleparty", b[0] + "_android.unity3d"), ZipArchiveMode.Create))
				zip.CreateEntryFromFile(Path.Combine(AppContext.BaseDirectory, Png), b[1] + ".png");
		return dir;
	}

	/// <summary>Launches the start inside the test's own process, its game data read anew as in a new process.</summary>
	public static HostRunner InProcess(params string[] settings)
	{
		typeof(DataContainer<Data.Root>).GetField("data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		return new HostRunner(settings);
	}

	/// <summary>
	/// Buys these items (packs' iap ids) in a launch in this process, as a player does: store, the pack's tile,
	/// Buy, with the billing stand-in paid by this test's own call, then OK. The game is left at the package list.
	/// </summary>
	public static HostRunner Buy(string data, params string[] iaps)
	{
		HostRunner host = InProcess("--data", data);
		host.Run("click IntroScene OnClickPlay");
		foreach (string iap in iaps) {
			var unowned = DataContainer<Data.Root>.Data.packages.Where(p => p.iap != null && PriveLio.Wallet.GetItemCount(p.iap) <= 0).ToList();
			host.Run("wait 1");
			host.Run("click PackageScene OnClickStore");
			host.Run("click MorePackageWidgetHandler(Clone)#" + (unowned.FindIndex(p => p.iap == iap) + 1) + " OnClickSelf");
			PriveLio.StoreService.PayForTests = true;
			try { host.Run("click BuyPackageScene OnBuy"); }
			finally { PriveLio.StoreService.PayForTests = false; }
			host.Run("wait 1");
			host.Run("click FinishPurchasePopup OnClickOK");
		}
		return host;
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
