using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

/// <summary>J1 launch, J2 intro, J16 sound and music, J17 analytics and reminders, run from the start.</summary>
public class LaunchTests
{
	static string Launch(string data, string commands)
	{
		return GameHost.Run(commands, "--data", data, "--seed", "1");
	}

	static JsonElement Prefs(string data)
	{
		return JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json"))).RootElement;
	}

	// A record kept as JSON text under a PlayerPrefs string key, e.g. "Options" or "Package_58".
	static JsonElement Record(string data, string key)
	{
		return JsonDocument.Parse(Prefs(data).GetProperty("strings").GetProperty(key).GetString()).RootElement;
	}

	static string[] Lines(string output, string prefix)
	{
		return output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(prefix)).ToArray();
	}

	// Offline, the package list's picture downloads fail and the game logs each failure as an error.
	static void NoErrorsBut(string output, string allowed)
	{
		Assert.All(Lines(output, "[Error]"), l => Assert.StartsWith("[Error] " + allowed, l));
	}

	[Fact]
	public void FirstLaunchShowsTheIntroWithMusicAndReminders()
	{
		string data = GameHost.NewDataFolder();
		DateTime before = DateTime.Today;
		string output = Launch(data, "wait 1; screen");

		Assert.Contains("scene: IntroScene", output);
		Assert.Contains("IntroScene/touchToStart sprite", output);
		Assert.DoesNotContain("IntroScene/playBtn", output);
		Assert.Single(Lines(output, "[Sound] play bgm volume 1 loop"));
		Assert.Contains("ads started", output);
		Assert.Contains("overlays: \n", output.Replace("\r", ""));

		// Three reminders, at noon 3, 7 and 15 days from today, after the old ones are cleared.
		string[] alarms = Lines(output, "alarm: ");
		Assert.Equal(4, alarms.Length);
		Assert.Equal("alarm: all unregistered", alarms[0]);
		Func<DateTime, bool> setFrom = day => new[] { 3, 7, 15 }.Select((n, i) =>
			alarms[i + 1].StartsWith("alarm: " + day.AddDays(n).ToString("yyyy/MM/dd") + " 12:00:00 \"Jigsaw puzzle party\" \"")).All(ok => ok);
		Assert.True(setFrom(before) || setFrom(DateTime.Today), string.Join("\n", alarms));

		// Tutorial settings: 3 pieces a side, no rotation; the two bonus packs locked.
		JsonElement options = Record(data, "Options");
		Assert.Equal(3, options.GetProperty("pieceNum").GetInt32());
		Assert.False(options.GetProperty("isRotate").GetBoolean());
		Assert.False(options.GetProperty("isFirstExcute").GetBoolean());
		Assert.False(options.GetProperty("isFinishTutorial").GetBoolean());
		Assert.True(Record(data, "Package_58").GetProperty("isLock").GetBoolean());
		Assert.True(Record(data, "Package_59").GetProperty("isLock").GetBoolean());
		Assert.False(Prefs(data).GetProperty("strings").TryGetProperty("Package_57", out _));
		Assert.DoesNotContain("[Error]", output);
	}

	[Fact]
	public void LaterLaunchesRaiseThePieceCountOnceAndShowTheSideMenu()
	{
		string data = GameHost.NewDataFolder();
		Launch(data, "wait 1");
		string output = Launch(data, "wait 1; screen");

		Assert.Contains("scene: IntroScene", output);
		Assert.Contains("overlays: LeftSideMenuOverlay", output);
		Assert.Contains("[Sound] play bgm volume 1 loop", output);
		Assert.Equal(3, Lines(output, "alarm: 20").Length);
		JsonElement options = Record(data, "Options");
		Assert.Equal(4, options.GetProperty("pieceNum").GetInt32());
		Assert.True(options.GetProperty("isFinishTutorial").GetBoolean());
		Assert.DoesNotContain("[Error]", output);

		// Once only: a piece count the player chose later stays on the next launch.
		string prefs = File.ReadAllText(Path.Combine(data, "PlayerPrefs.json"));
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), prefs.Replace("pieceNum\\u0022:4", "pieceNum\\u0022:6"));
		Launch(data, "wait 1");
		Assert.Equal(6, Record(data, "Options").GetProperty("pieceNum").GetInt32());
	}

	[Fact]
	public void IntroStartsTheTutorialThenOffersPlayAndExit()
	{
		string data = GameHost.NewDataFolder();
		// Before the tutorial is finished, any press starts the tutorial puzzle.
		string output = Launch(data, "wait 1; mouse down 500 900; wait 2; screen");
		Assert.Contains("scene: PlayScene", output);
		Assert.Contains("overlays: TutorialOverlay", output);
		Assert.Contains("analytics: startStageEvent(Tutorial_0)", output);
		Assert.Contains("[Sound] play play_bgm volume 1 loop", output);
		Assert.DoesNotContain("[Error]", output);

		// Afterwards: Play shows, the prompt is gone; Back asks to exit, No stays, Play opens the packages.
		output = Launch(data, "wait 1; screen; escape; screen; click ExitPopup OnClickNo; screen; click IntroScene OnClickPlay; wait 1; screen");
		string[] screens = output.Replace("\r", "").Split("scene: ");
		Assert.Equal(5, screens.Length);
		Assert.StartsWith("IntroScene\npopups: \n", screens[1]);
		Assert.Contains("IntroScene/playBtn sprite", screens[1]);
		Assert.DoesNotContain("touchToStart", screens[1]);
		Assert.StartsWith("IntroScene\npopups: ExitPopup\n", screens[2]);
		Assert.Contains("[Sound] play btn volume 1", screens[2]);
		Assert.StartsWith("IntroScene\npopups: \n", screens[3]);
		Assert.Contains("[Sound] play btn volume 1", screens[3]);
		Assert.StartsWith("PackageScene\n", screens[4]);
		Assert.Single(Lines(output, "[Sound] play bgm"));
		NoErrorsBut(output, "AssetBundleManager error on ");

		// Yes ends the game: nothing after it runs.
		output = Launch(data, "wait 1; escape; click ExitPopup OnClickYes; screen");
		Assert.Contains("native: quit", output);
		Assert.DoesNotContain("scene: ", output);
	}

	[Fact]
	public void SoundAndMusicFollowTheirOptions()
	{
		string data = GameHost.NewDataFolder();
		Launch(data, "wait 1");
		// Sound off: that click still sounds, later ones do not; music off stops the music.
		string output = Launch(data, "wait 1; click LeftSideMenuOverlay OnClickOption; wait 1; click OptionScene OnClickSound; "
			+ "click OptionScene OnClickBGM; escape; click IntroScene OnClickPlay");
		Assert.Equal(2, Lines(output, "[Sound] play btn volume 1").Length);
		Assert.Single(Lines(output, "[Sound] stop bgm"));
		Assert.Equal("[Sound] stop bgm", Lines(output, "[Sound]").Last());
		Assert.False(Record(data, "Options").GetProperty("sfx").GetBoolean());
		Assert.False(Record(data, "Options").GetProperty("bgm").GetBoolean());

		// Both stay off on the next launch, in play too; music on again starts the screen's track.
		output = Launch(data, "wait 1; click IntroScene OnClickPlay; wait 1; click PackageHandler(Clone)#42 OnClickSelf; wait 1; "
			+ "click LevelWidgetHandler(Clone) OnClickSelf; wait 1; click ChoosePlayScene OnClickStartPlay; wait 4; "
			+ "click LeftSideMenuOverlay OnClickOption; click OptionScene OnClickBGM; escape; wait 1");
		Assert.Contains("analytics: startStageEvent(flowers_1)", output);
		Assert.Equal(new[] { "[Sound] play bgm volume 1 loop", "[Sound] stop bgm", "[Sound] play play_bgm volume 1 loop" }, Lines(output, "[Sound]"));
	}

	[Fact]
	public void PauseReportsTheDownloadSamplesOnce()
	{
		string data = GameHost.NewDataFolder();
		Launch(data, "wait 1");
		string output = Launch(data, "wait 1; pause; click IntroScene OnClickPlay; wait 1; pause; pause");
		Assert.Equal(3, Lines(output, "Director.OnApplicationPause : True").Length);
		string[] reports = Lines(output, "analytics: logEvent(ABundle.Statics");
		Assert.Single(reports);
		int tries = Lines(output, "[Error] AssetBundleManager error on ").Length;
		Assert.True(tries > 0);
		Assert.Equal("analytics: logEvent(ABundle.Statics, 0, " + tries + ", 0)", reports[0]);
	}
}
