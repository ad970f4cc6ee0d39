using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The package list, level list, choose play, in progress, options and popups, run from the start.
[Collection("engine in process")]   // some buy packs in this process
public class ScreenTests
{
	// The first launch plays the tutorial; Puzzles leads on to the package list.
	const string Tutorial = "wait 1; mouse down 500 500; wait 3; click PlayScene OnClickPuzzles; wait 1";
	const string ToPackages = "wait 1; click IntroScene OnClickPlay; wait 1";
	const string Move = "touch 0 began 1630 73; touch 0 moved 1000 500; touch 0 ended 1000 500";

	static string Run(string commands, string data, params string[] more)
	{
		// Short forms: PH#N, LW#N tap the N-th package or level tile (and wait for its downloads); CP, IP, OP, IW#, DP, SM, CO click on a scene or popup.
		commands = Regex.Replace(commands, @"(PH|LW)#(\d+)", m => "click " + (m.Groups[1].Value == "PH" ? "Package" : "LevelWidget") + "Handler(Clone)#" + m.Groups[2].Value + " OnClickSelf; wait 1");
		string[] forms = { "CP ", "ChoosePlayScene ", "IP ", "InProgressScene ", "OP ", "OptionScene ", "IW#", "InProgressWidgetHandler(Clone)#",
			"DP ", "DeletePopup ", "SM ", "LeftSideMenuOverlay ", "CO ", "ContinuePopup ", "PUZZLES", "PlayScene OnClickPuzzles" };
		for (int i = 0; i < forms.Length; i += 2)
			commands = commands.Replace(forms[i], "click " + forms[i + 1]);
		return GameHost.Run(commands, new[] { "--data", data, "--screen", "1920x1080", "--seed", "1" }.Concat(more).ToArray());
	}

	// A player past the tutorial, with these PlayerPrefs strings set.
	static string Player(params string[] keyValues)
	{
		string data = GameHost.NewDataFolder();
		Run(Tutorial, data);
		return GameHost.SetPrefs(data, keyValues);
	}

	// The output from the N-th `screen` on, its scene, its popups.
	static string[] Screen(string o, int n) { return o.Split("scene: ")[n].Replace("PackageHandler(Clone)/", "PH/").Split('\n'); }

	static string Popup(string o, int n) { return Screen(o, n)[1].Trim(); }

	static bool Has(string[] screen, string part) { return screen.Any(l => l.Contains(part)); }

	static int Count(string[] screen, string part) { return screen.Count(l => l.Contains(part)); }

	static string Prefs(string data) { return File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")); }

	static string Scene(string o, int n) { return o.Split("scene: ")[n].Split('\n')[0].Trim(); }

	static string Scenes(string o) { return string.Join(",", Enumerable.Range(1, o.Split("scene: ").Length - 1).Select(n => Scene(o, n))); }

	static string Tiles(string[] screen, string part)
	{
		return string.Join(",", screen.Where(l => l.Contains("PH/" + part)).Select(l => Regex.Match(l, "\"(.*)\"").Groups[1].Value));
	}

	[Fact]
	public void PackageListShowsTilesAndOpensEachKind()
	{
		string day = DateTime.Now.Day.ToString();
		string server = GameHost.Server("autumn_p0:p0", "daily_" + day + "_preview:" + day + "_preview", "daily_" + day + ":" + day);
		string data = Player();
		// Castles bought and opened once, Oceans bought a second later (the bought dates count seconds).
		GameHost.Buy(data, "pack_castles").Run("click PackageHandler(Clone)#3 OnClickSelf");
		Thread.Sleep(1000);
		GameHost.Buy(data, "pack_oceans");
		string o = Run("wait 1; click IntroScene OnClickPlay; screen; wait 1; screen; mouse down 960 100; mouse drag 960 1000; mouse up 960 1000; screen", data, "--server", server);
		Assert.True(Has(Screen(o, 1), "PH/loading/circle")); // a spinner while the pictures download
		string[] list = Screen(o, 2);
		string names = Tiles(list, "packageName");
		// Free and bought packs, the bought newest first, then the store and camera tiles.
		Assert.StartsWith("Kittens,Autumn,Oceans,Puppies,", names);
		Assert.EndsWith("Bonus: Paid Trophy,Daily Puzzle,,", names);
		int count = names.Split(',').Length;
		var xs = list.Where(l => l.Contains("PH/packageName")) // three to a row
			.Select(l => Regex.Match(l, @"@\((-?\d+)").Groups[1].Value).Take(4).ToArray();
		Assert.Equal(new[] { xs[0], xs[1], xs[2], xs[0] }, xs);
		Assert.True(Has(list, "preview texture 0_preview @(" + xs[0])); // internal, from Resources
		Assert.True(Has(list, "preview texture p0")); // downloaded
		Assert.True(Has(list, "preview texture " + day + "_preview")); // the daily picture
		Assert.Equal(count - 6, Count(list, "PH/wifi")); // the rest are offline
		Assert.Equal(2, Count(list, "PH/lockObj")); // the two bonus packs
		// Free packs read "free", a bought pack "new" until it is first opened, then "purchased".
		Assert.Matches("^free,free,new,free,[^p]*purchased[^p]*$", string.Join(",", list.Where(l => l.Contains("newGO sprite")).Select(l => l.Split(' ')[2])));
		// A drag up scrolls the list with the finger.
		Func<int, int> kittensY = n => int.Parse(Regex.Match(string.Join("\n", Screen(o, n)), "\"Kittens\" @\\(\\d+,(-?\\d+)").Groups[1].Value);
		Assert.Equal(kittensY(2) + 900, kittensY(3));

		// Each kind of tile opens its scene; Escape goes back, from the list to the intro.
		o = Run(ToPackages + "; PH#2; screen; escape; PH#" + (count - 2)
			+ "; screen; escape; PH#" + (count - 1) + "; screen; escape; PH#"
			+ count + "; screen; escape; escape; screen", data, "--server", server);
		Assert.Equal("LevelScene,ChoosePlayScene,StoreScene,ChoosePlayScene,IntroScene", Scenes(o));
		Assert.True(Has(Screen(o, 2), "photo texture " + day));
		Assert.True(Has(Screen(o, 4), "cameraBtn"));
	}

	[Fact]
	public void LevelListShowsStarsAndRateAndALockedBonusNote()
	{
		string data = Player("Level_1_0", "{\"starCount\":3}", "Level_1_1", "{\"starCount\":1}");
		// Kittens is the 1st tile, the first bonus pack the 50th.
		string o = Run(ToPackages + "; PH#1; screen; LW#2; screen; escape; escape; PH#50; screen; escape; screen", data);
		string[] levels = Screen(o, 1);
		Assert.Equal("LevelScene,ChoosePlayScene,LevelScene,PackageScene", Scenes(o));
		Assert.Equal(3, levels.Count(l => l.Contains("LevelWidgetHandler(Clone)/preview texture")));
		Assert.Equal("****ooooo", string.Concat(levels.Where(l => Regex.IsMatch(l, "Handler.Clone./star. sprite")).Select(l => l.Contains("_02") ? "*" : "o")));
		Assert.Contains("starRateText text \"45%\"", string.Join("\n", levels)); // 4 of 9 stars, rounded up
		Assert.True(Has(Screen(o, 3), "description text \"This puzzle package is locked."));
	}

	[Fact]
	public void ChoosePlaySetsSizeStarsRotateAndPicture()
	{
		string server = GameHost.Server("autumn_0:0");
		string data = Player();
		// Offline first: the second level has no bundle.
		string o = Run(ToPackages + "; PH#2; LW#2; screen; CP OnClickStartPlay; screen; escape; screen; escape; LW#1; screen; "
			+ "scroll fieldHeightSlider 1; screen; scroll fieldHeightSlider 0.35; screen; CP OnClickRotate; screen; "
			+ "CP OnClickStar1; screen; CP OnClickStar3; screen; CP OnClickStartPlay; wait 1; screen; wait 5; click RotateInfoPopup OnClickOK; "
			+ "touch 0 began 1630 91; touch 0 moved 1000 500; touch 0 ended 1000 500; wait 1", data, "--server", server);
		Assert.True(Has(Screen(o, 1), "ChoosePlayScene/wifi"));
		Assert.Equal("popups: ErrorPopup", Popup(o, 2));
		Assert.Contains("info text \"This puzzle must be downloaded once", o);
		Assert.Equal("popups:", Popup(o, 3));
		Func<int, string> shows = n => string.Join(",", Screen(o, n).Where(l => Regex.IsMatch(l, "pieceNumText|/star. sprite|rotateCheck"))
			.Select(l => l.Contains("text") ? Regex.Match(l, "\"(.*)\"").Groups[1].Value : l.Contains("rotateCheck") ? "R" : l.Contains("hole") ? "o" : "*"));
		Assert.True(Has(Screen(o, 4), "photo texture 0"));
		// The slider at 1 is the largest size, at 0.35 the 4th of ten (5 a side); the presets set 4 and 8 a side.
		Assert.Equal("16,*,o,o|400,*,*,o|25,*,o,o|25,R,*,o,o|16,*,o,o|64,R,*,*,*", string.Join("|", Enumerable.Range(4, 6).Select(shows)));
		Assert.Equal("PlayScene", Scene(o, 10));
		Assert.Contains("startStageEvent(autumn_1)", o);
		// Resumed at launch offline with the picture gone from the disk: the error, no board, then the package list.
		File.Delete(Path.Combine(data, "autumn_0_android.unity3d"));
		o = Run("wait 6; screen; click ErrorPopup OnClickOK; wait 1; screen", data);
		Assert.Equal("popups: ErrorPopup", Popup(o, 1));
		Assert.False(Has(Screen(o, 1), "/container/"));
		Assert.Equal("PackageScene", Scene(o, 2));
	}

	[Theory]
	[InlineData(false, 54, "Upgrade", "BuyPackageScene")]
	[InlineData(true, 55, "Play", "ErrorPopup")]
	public void OwnPhotoNeedsPremiumAndAPhoto(bool premium, int cameraTile, string button, string onPlay)
	{
		string data = Player();
		if (premium)
			GameHost.Buy(data, "premiumedition");
		string photo = Path.Combine(AppContext.BaseDirectory, GameHost.Png);
		// The camera tile is the last; the premium edition, once bought, has a tile.
		string o = Run(ToPackages + "; PH#" + cameraTile + "; screen; CP OnClickStartPlay; screen; escape; "
			+ "CP OnClickGallery; frames 2; CP OnClickStartPlay; wait 1; screen", data, "--photo", photo);
		Assert.True(Has(Screen(o, 1), "btnTextUp text \"" + button + "\""));
		Assert.True(Has(Screen(o, 1), "choosePhotoText"));
		Assert.True(Scene(o, 2) == onPlay || Popup(o, 2).Contains(onPlay));
		if (premium) {
			Assert.Contains("info text \"Choose a photo first.\"", o);
			Assert.Contains("native: album gives " + photo, o);
			Assert.Equal("PlayScene", Scene(o, 3));
		}
	}

	// Plays kittens' first levels (at 4x4), each with one move, so each leaves a save.
	static string PlayKittens(int levels)
	{
		string cmds = ToPackages + "; PH#1";
		for (int i = 1; i <= levels; i++)
			cmds += "; LW#" + i + "; CP OnClickStar1; CP OnClickStartPlay; wait 4; " + Move + "; PUZZLES; wait 1";
		return cmds;
	}

	[Fact]
	public void InProgressEditsDeletesAndResumesSaves()
	{
		string data = Player();
		Run(PlayKittens(3), data);
		GameHost.SetPrefs(data, "PlayingPuzzleKey", "");
		string o = Run(ToPackages + "; screen; PH#1; screen; IP OnClickEdit; screen; IP OnClickDone; screen; "
			+ "IP OnClickEdit; IW#1 OnClickDelete; screen; DP OnClickNo; screen; "
			+ "IW#1 OnClickDelete; DP OnClickYes; screen; IW#2 OnClickSelf; wait 4; screen", data);
		Assert.StartsWith("In Progress,Kittens,", Tiles(Screen(o, 1), "packageName"));
		Func<int, string, int> count = (n, part) => Count(Screen(o, n), "InProgressWidgetHandler(Clone)/" + part);
		Assert.Equal("3,3,3,3,3,2", string.Join(",", new[] { 2, 3, 4, 5, 6, 7 }.Select(n => count(n, "preview texture"))));
		Assert.Equal("0,3,0", string.Join(",", new[] { 2, 3, 4 }.Select(n => count(n, "deleteBtn"))));
		Assert.Contains("info text \"Delete saved game?\"", o);
		Assert.Equal("PlayScene", Scene(o, 8));
		Assert.Contains("startStageEvent(kittens_3)", o); // the second tile left

		o = Run(ToPackages + "; PH#1; IP OnClickEdit; IW#1 OnClickDelete; DP OnClickYes; "
			+ "IP OnClickDeleteAll; screen; DP OnClickNo; IP OnClickDeleteAll; DP OnClickYes; screen", data);
		Assert.Contains("info text \"Delete all saved games?\"", o);
		Assert.Equal("PackageScene", Scene(o, 2));
		Assert.DoesNotContain("In Progress", Tiles(Screen(o, 2), "packageName"));
		Assert.DoesNotContain("_Save", Prefs(data));
	}

	[Fact]
	public void OptionsToggleShapesResetAndRestore()
	{
		string data = Player("Level_1_2", "{\"starCount\":2}");
		string o = Run(ToPackages + "; PH#1; LW#1; CP OnClickStartPlay; wait 4; screen; "
			+ Move + "; SM OnClickOption; screen; "
			+ string.Join("", "ShowPuzzlePreview ShowTime ShowPieceShadow OrganizedScatter Piece4 Restore".Split(' ').Select(m => "OP OnClick" + m + "; ")) + "wait 1; screen; "
			+ "click RestorePopup OnClickOK; escape; PUZZLES; LW#2; CP OnClickStartPlay; wait 4; " + Move + "; screen", data);
		string[] before = Screen(o, 1), options = Screen(o, 2), after = Screen(o, 3), next = Screen(o, 4);
		Assert.Equal(5, Count(options, "Check sprite")); // all on but organized scatter
		Assert.True(Has(options, "OptionScene/piece1 sprite piece_set_01"));
		Assert.Equal(4, options.Count(l => Regex.IsMatch(l, "OptionScene/pieceShape. texture")));
		// Each toggle flips and shows its check (music and sound stay on); the chosen shape is marked.
		Assert.Equal("bgmCheck,sfxCheck,organizedScatterCheck", string.Join(",", after.Where(l => l.Contains("Check sprite")).Select(l => l.Split('/', ' ')[1])));
		Assert.True(Has(after, "OptionScene/piece4 sprite piece_set_01"));
		// Restore with nothing bought is done, restores nothing and says so.
		Assert.Contains("store: restore done, 0 restored", o);
		Assert.Equal("popups: RestorePopup", after[1].Trim());
		// The next puzzle follows them (no preview, shadow, time; the 4th shape in its save).
		Assert.True(Has(before, "puzzles/preview texture"));
		Assert.DoesNotContain(next, l => l.Contains("preview texture") || l.Contains("shadowGroup"));
		Assert.True(Has(next, "timer text \"\""));
		string prefs = Prefs(data);
		Assert.DoesNotContain("wallet_inventory", prefs);
		byte[] save = Convert.FromBase64String(Regex.Match(prefs, "\"1_1_Save\": \"([^\"]+)\"").Groups[1].Value);
		Assert.Equal(3, BitConverter.ToInt16(save, 3));

		// Reset clears saves, level records and the resume key: the next launch opens at the intro.
		o = Run("wait 1; screen; SM OnClickOption; OP OnClickResetPuzzles; screen; escape; screen; OP OnClickResetPuzzles; click ResetPopup OnClickOK; screen", data);
		Assert.Equal("PlayScene|popups: ResetPopup|popups:|popups:", Scene(o, 1) + "|" + string.Join("|", Enumerable.Range(2, 3).Select(n => Popup(o, n))));
		prefs = Prefs(data);
		Assert.DoesNotContain("_Save", prefs);
		Assert.Contains("\"PlayingPuzzleKey\": \"\"", prefs);
		Assert.DoesNotContain("starCount\\u0022:2", prefs);
		o = Run("wait 1; screen", data);
		Assert.Equal("IntroScene", Scene(o, 1));
	}

	[Fact]
	public void PopupsDoWhatTheirButtonsSayAndEscapeClosesThem()
	{
		string data = Player();
		Run(PlayKittens(1), data);
		GameHost.SetPrefs(data, "PlayingPuzzleKey", "");
		string play = "; CP OnClickStartPlay; screen; ";
		string o = Run("wait 1; escape; screen; escape; screen; escape; click ExitPopup OnClickNo; screen; "
			+ "SM OnClickCommingSoon; screen; escape; SM OnClickCommingSoon; click CommingSoonPopup OnClickOK; screen; "
			+ "click IntroScene OnClickPlay; PH#2; LW#1"
			+ play + "escape; screen" + play + "CO OnClickContinue; wait 4; screen; PUZZLES; LW#1"
			+ play + "CO OnClickStartNew; wait 4; screen; PUZZLES; LW#2; CP OnClickStar3"
			+ play + "wait 8; screen; escape; screen; escape; click ExitPopup OnClickYes; screen", data);
		string shown = string.Join(";", Enumerable.Range(1, 14).Select(n => (Scene(o, n) + Popup(o, n).Substring(7)).Replace("Scene", "")));
		Assert.Equal("Intro ExitPopup;Intro;Intro;Intro CommingSoonPopup;Intro;ChoosePlay ContinuePopup;ChoosePlay;ChoosePlay ContinuePopup;Play;"
			+ "ChoosePlay ContinuePopup;Play;Play;Play RotateInfoPopup;Play", shown);
		Assert.Contains("native: quit", o);
	}

	[Fact]
	public void StartingTheDailyPuzzleAnewTakesTodaysPicture()
	{
		int day = DateTime.Now.Day, earlier = day == 1 ? 2 : day - 1;
		string server = GameHost.Server("daily_" + day + ":" + day);
		string data = Player();
		// The daily pack is the 52nd tile, the 53rd after the in-progress tile.
		Run(ToPackages + "; PH#52; CP OnClickStartPlay; wait 4; " + Move, data, "--server", server);
		GameHost.SetPrefs(data, "PlayingPuzzleKey", "", "Level_60_0", "{\"pieceNum\":4,\"progressImageNum\":" + earlier + "}"); // an earlier day's save
		string o = Run(ToPackages + "; PH#53; CP OnClickStartPlay; CO OnClickStartNew; wait 4; screen", data, "--server", server);
		Assert.DoesNotContain("daily_" + earlier, o);
		Assert.True(Has(Screen(o, 1), "preview texture " + day));
	}
}
