using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The package list, level list, choose play, in progress, options and popups, run from the start.</summary>
public class ScreenTests
{
	// A new player's first launch, through the tutorial puzzle to the package list.
	const string Tutorial = "wait 1; mouse down 500 500; wait 3; click PlayScene OnClickPuzzles; wait 1";
	const string ToPackages = "wait 1; click IntroScene OnClickPlay; frames 1";
	const string Move = "touch 0 began 1630 73; touch 0 moved 1000 500; touch 0 ended 1000 500";

	static string Run(string commands, string data, params string[] more)
	{
		return GameHost.Run(commands, new[] { "--data", data, "--screen", "1920x1080", "--seed", "1" }.Concat(more).ToArray());
	}

	/// <summary>A data folder whose player has finished the tutorial, with these PlayerPrefs strings added.</summary>
	static string Player(params string[] keyValues)
	{
		string data = GameHost.NewDataFolder();
		Run(Tutorial, data);
		return SetPrefs(data, keyValues);
	}

	static string SetPrefs(string data, params string[] keyValues)
	{
		string path = Path.Combine(data, "PlayerPrefs.json");
		var prefs = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(path));
		for (int i = 0; i + 1 < keyValues.Length; i += 2)
			prefs["strings"][keyValues[i]] = keyValues[i + 1];
		File.WriteAllText(path, prefs.ToJsonString());
		return data;
	}

	/// <summary>A picture server folder holding "bundle:asset" zips of one placeholder picture.</summary>
	static string Server(params string[] bundles)
	{
		string dir = Path.Combine(GameHost.NewDataFolder(), "jigsawpuzzleparty");
		Directory.CreateDirectory(dir);
		string png = Path.Combine(AppContext.BaseDirectory, "Resources", "Texture", "widgetBG.png");
		foreach (string b in bundles) {
			string[] p = b.Split(':');
			using (ZipArchive zip = ZipFile.Open(Path.Combine(dir, p[0] + "_android.unity3d"), ZipArchiveMode.Create))
				zip.CreateEntryFromFile(png, p[1] + ".png");
		}
		return Path.GetDirectoryName(dir);
	}

	/// <summary>What was printed from the N-th (from 1) `screen` on.</summary>
	static string[] Screen(string output, int n) { return output.Split("scene: ")[n].Split('\n'); }

	static string Scene(string output, int n) { return output.Split("scene: ")[n].Split('\n')[0].Trim(); }

	static string Tiles(string[] screen, string part)
	{
		return string.Join(",", screen.Where(l => l.Contains("PackageHandler(Clone)/" + part)).Select(l => Regex.Match(l, "\"(.*)\"").Groups[1].Value));
	}

	[Fact]
	public void PackageListShowsTilesThreeToARowAndOpensEachKind()
	{
		string day = DateTime.Now.Day.ToString();
		string server = Server("autumn_p0:p0", "daily_" + day + "_preview:" + day + "_preview", "daily_" + day + ":" + day);
		string data = Player("wallet_inventory", "[\"pack_castles\",1,\"pack_oceans\",1]",
			"Package_3", "{\"isLock\":false,\"boughtDate\":\"2026/01/02 10:00:00\",\"isPlayed\":true}",
			"Package_8", "{\"isLock\":false,\"boughtDate\":\"2026/03/04 10:00:00\",\"isPlayed\":false}");
		string output = Run(ToPackages + "; screen", data, "--server", server);
		string[] list = Screen(output, 1);
		Assert.Equal("PackageScene", Scene(output, 1));
		string names = Tiles(list, "packageName");
		// Free and bought packs in catalog order, the bought ones newest first, then the store and camera tiles.
		Assert.StartsWith("Kittens,Autumn,Oceans,Puppies,", names);
		Assert.True(names.IndexOf("Oceans") < names.IndexOf("Castles"));
		Assert.EndsWith("Bonus: Paid Trophy,Daily Puzzle,,", names);
		Assert.DoesNotContain("My Photo", names);
		int count = names.Split(',').Length;
		// Three to a row: the x of the tiles goes left, middle, right.
		var xs = list.Where(l => l.Contains("PackageHandler(Clone)/packageName")).Select(l => Regex.Match(l, @"@\((-?\d+)").Groups[1].Value).Take(4).ToArray();
		Assert.Equal(new[] { xs[0], xs[1], xs[2], xs[0] }, xs);
		Assert.Contains(list, l => l.Contains("preview texture 0_preview") && l.Contains("@(" + xs[0]));  // internal, from Resources
		Assert.Contains(list, l => l.Contains("preview texture p0"));                                     // downloaded
		Assert.Contains(list, l => l.Contains("preview texture " + day + "_preview"));                    // the daily picture
		Assert.Equal(count - 6, list.Count(l => l.Contains("PackageHandler(Clone)/wifi")));              // the rest are offline
		Assert.Equal(2, list.Count(l => l.Contains("PackageHandler(Clone)/lockObj")));                   // the two bonus packs
		// Free packs read "free", a bought pack "new" until it is first opened, then "purchased".
		string labels = string.Join(",", list.Where(l => l.Contains("newGO sprite")).Select(l => l.Split(' ')[2]));
		Assert.StartsWith("free,free,new,free,", labels);
		Assert.Single(Regex.Matches(labels, "purchased"));
		Assert.Contains(list, l => l.Contains("preview texture Shop"));
		Assert.Contains(list, l => l.Contains("preview texture Camera"));

		// Each kind of tile opens its scene; Escape goes back to the list, and from the list to the intro.
		output = Run(ToPackages + "; click PackageHandler(Clone)#2 OnClickSelf; screen; escape; click PackageHandler(Clone)#" + (count - 2)
			+ " OnClickSelf; screen; escape; click PackageHandler(Clone)#" + (count - 1) + " OnClickSelf; screen; escape; click PackageHandler(Clone)#"
			+ count + " OnClickSelf; screen; escape; escape; screen", data, "--server", server);
		Assert.Equal("LevelScene", Scene(output, 1));
		Assert.Equal("ChoosePlayScene", Scene(output, 2));
		Assert.Contains(Screen(output, 2), l => l.Contains("photo texture " + day));
		Assert.Equal("StoreScene", Scene(output, 3));
		Assert.Equal("ChoosePlayScene", Scene(output, 4));
		Assert.Contains(Screen(output, 4), l => l.Contains("cameraBtn"));
		Assert.Equal("IntroScene", Scene(output, 5));
		Assert.DoesNotContain("[Error] ", output.Replace("[Error] AssetBundleManager error", ""));
	}

	[Fact]
	public void LevelListShowsStarsAndRateAndALockedBonusNote()
	{
		string data = Player("Level_1_0", "{\"starCount\":3}", "Level_1_1", "{\"starCount\":1}");
		// Kittens is the first tile, the first bonus pack the 50th (after the other free packs).
		string output = Run(ToPackages + "; click PackageHandler(Clone)#1 OnClickSelf; screen; click LevelWidgetHandler(Clone)#2 OnClickSelf; screen; escape; escape; click PackageHandler(Clone)#50 OnClickSelf; screen; escape; screen", data);
		string[] levels = Screen(output, 1);
		Assert.Equal("LevelScene", Scene(output, 1));
		Assert.Contains("titleText text \"Kittens\"", output);
		Assert.Equal(3, levels.Count(l => l.Contains("LevelWidgetHandler(Clone)/preview texture")));
		Assert.Equal("star01_02,star01_02,star01_02,star01_02,star01_01,star01_01,star01_01,star01_01,star01_01",
			string.Join(",", levels.Where(l => Regex.IsMatch(l, "LevelWidgetHandler.Clone./star. sprite")).Select(l => l.Split(' ')[2])));
		Assert.Contains("starRateText text \"45%\"", levels[0] + string.Join("\n", levels));   // 4 of 9 stars, rounded up
		Assert.DoesNotContain(levels, l => l.Contains("LevelScene/description"));
		Assert.Equal("ChoosePlayScene", Scene(output, 2));
		Assert.Contains(Screen(output, 2), l => l.Contains("photo texture 1"));
		Assert.Equal("LevelScene", Scene(output, 3));
		Assert.Contains(Screen(output, 3), l => l.Contains("description text \"This puzzle package is locked."));
		Assert.Contains("Unlock it by winning 3 trophies", output);
		Assert.Equal("PackageScene", Scene(output, 4));
	}

	[Fact]
	public void ChoosePlaySetsSizeStarsRotateAndPicture()
	{
		string server = Server("autumn_0:0");
		string data = Player();
		string output = Run(ToPackages + "; click PackageHandler(Clone)#2 OnClickSelf; click LevelWidgetHandler(Clone)#1 OnClickSelf; screen; "
			+ "scroll fieldHeightSlider 1; screen; scroll fieldHeightSlider 0.35; screen; click ChoosePlayScene OnClickRotate; screen; "
			+ "click ChoosePlayScene OnClickStar1; screen; click ChoosePlayScene OnClickStar3; screen; click ChoosePlayScene OnClickStartPlay; wait 1; screen", data, "--server", server);
		Func<int, string> shows = n => string.Join(",", Screen(output, n).Where(l => Regex.IsMatch(l, "pieceNumText|/star. sprite|rotateCheck|wifi"))
			.Select(l => l.Contains("text") ? Regex.Match(l, "\"(.*)\"").Groups[1].Value : l.Contains("rotateCheck") ? "R" : l.Contains("wifi") ? "W" : l.Contains("hole") ? "o" : "*"));
		Assert.Contains(Screen(output, 1), l => l.Contains("photo texture 0"));
		Assert.Equal("16,*,o,o", shows(1));
		Assert.Equal("400,*,*,o", shows(2));
		Assert.Equal("25,*,o,o", shows(3));     // 0.35 of the way: the 4th of ten sizes, 5 a side
		Assert.Equal("25,R,*,o,o", shows(4));
		Assert.Equal("16,*,o,o", shows(5));
		Assert.Equal("64,R,*,*,*", shows(6));
		Assert.Equal("PlayScene", Scene(output, 7));
		Assert.Contains("startStageEvent(autumn_1)", output);

		// Offline: the offline icon, and Play tells that the picture must be downloaded once.
		output = Run(ToPackages + "; click PackageHandler(Clone)#2 OnClickSelf; click LevelWidgetHandler(Clone)#2 OnClickSelf; screen; click ChoosePlayScene OnClickStartPlay; screen; escape; screen", data, "--server", server);
		Assert.Contains(Screen(output, 1), l => l.Contains("ChoosePlayScene/wifi"));
		Assert.Contains("popups: ErrorPopup", Screen(output, 2)[1]);
		Assert.Contains("info text \"This puzzle must be downloaded once", output);
		Assert.Equal("popups: ", Screen(output, 3)[1].Trim() + " ");
	}

	[Theory]
	[InlineData("", 54, "Upgrade", "BuyPackageScene")]
	[InlineData("[\"premiumedition\",1]", 55, "Play", "ErrorPopup")]
	public void OwnPhotoNeedsPremiumAndAPhoto(string wallet, int cameraTile, string button, string onPlay)
	{
		string data = Player("wallet_inventory", wallet);
		string photo = Path.Combine(AppContext.BaseDirectory, "Resources", "Texture", "widgetBG.png");
		// The camera tile is the last one; the premium edition, once bought, has a tile too.
		string output = Run(ToPackages + "; click PackageHandler(Clone)#" + cameraTile + " OnClickSelf; screen; click ChoosePlayScene OnClickStartPlay; screen; escape; "
			+ "click ChoosePlayScene OnClickGallery; frames 2; click ChoosePlayScene OnClickStartPlay; wait 1; screen", data, "--photo", photo);
		Assert.Contains(Screen(output, 1), l => l.Contains("btnTextUp text \"" + button + "\""));
		Assert.Contains(Screen(output, 1), l => l.Contains("choosePhotoText"));
		Assert.True(Scene(output, 2) == onPlay || Screen(output, 2)[1].Contains(onPlay));
		if (wallet.Length > 0) {
			Assert.Contains("info text \"Choose a photo first.\"", output);
			Assert.Contains("native: album gives " + photo, output);
			Assert.Equal("PlayScene", Scene(output, 3));
		}
	}

	// Plays kittens' first levels (at 4x4), each with one move, so each leaves a save.
	static string PlayKittens(int levels)
	{
		string cmds = ToPackages + "; click PackageHandler(Clone)#1 OnClickSelf";
		for (int i = 1; i <= levels; i++)
			cmds += "; click LevelWidgetHandler(Clone)#" + i + " OnClickSelf; click ChoosePlayScene OnClickStar1; click ChoosePlayScene OnClickStartPlay; wait 4; " + Move + "; click PlayScene OnClickPuzzles; wait 1";
		return cmds;
	}

	[Fact]
	public void InProgressEditsDeletesAndResumesSaves()
	{
		string data = Player();
		Run(PlayKittens(3), data);
		SetPrefs(data, "PlayingPuzzleKey", "");   // setup: leave the last puzzle so the next launch opens at the intro
		string output = Run(ToPackages + "; screen; click PackageHandler(Clone)#1 OnClickSelf; screen; click InProgressScene OnClickEdit; screen; click InProgressScene OnClickDone; screen; "
			+ "click InProgressScene OnClickEdit; click InProgressWidgetHandler(Clone)#1 OnClickDelete; screen; click DeletePopup OnClickNo; screen; "
			+ "click InProgressWidgetHandler(Clone)#1 OnClickDelete; click DeletePopup OnClickYes; screen; click InProgressWidgetHandler(Clone)#2 OnClickSelf; wait 4; screen", data);
		Assert.Contains(Screen(output, 1), l => l.Contains("PackageHandler(Clone)/preview texture InProgress"));
		Assert.StartsWith("In Progress,Kittens,", Tiles(Screen(output, 1), "packageName"));
		Func<int, string, int> count = (n, part) => Screen(output, n).Count(l => l.Contains("InProgressWidgetHandler(Clone)/" + part));
		Assert.Equal("InProgressScene", Scene(output, 2));
		Assert.Equal(3, count(2, "preview texture"));
		Assert.Equal(3, count(2, "completeRate"));
		Assert.Equal(0, count(2, "deleteBtn"));
		Assert.Equal(3, count(3, "deleteBtn"));
		Assert.Equal(0, count(4, "deleteBtn"));
		Assert.Contains("DeletePopup", Screen(output, 5)[1]);
		Assert.Contains("info text \"Delete saved game?\"", output);
		Assert.Equal(3, count(6, "preview texture"));
		Assert.Equal(2, count(7, "preview texture"));
		Assert.Equal("PlayScene", Scene(output, 8));
		Assert.Contains("startStageEvent(kittens_3)", output);   // the second tile left is the third level

		output = Run(ToPackages + "; click PackageHandler(Clone)#1 OnClickSelf; click InProgressScene OnClickEdit; click InProgressWidgetHandler(Clone)#1 OnClickDelete; click DeletePopup OnClickYes; "
			+ "click InProgressScene OnClickDeleteAll; screen; click DeletePopup OnClickNo; click InProgressScene OnClickDeleteAll; click DeletePopup OnClickYes; screen", data);
		Assert.Contains("info text \"Delete all saved games?\"", output);
		Assert.Equal("PackageScene", Scene(output, 2));
		Assert.DoesNotContain("In Progress", Tiles(Screen(output, 2), "packageName"));
		Assert.DoesNotContain("_Save", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
	}

	[Fact]
	public void OptionsToggleShapesResetAndRestore()
	{
		string data = Player("Level_1_2", "{\"starCount\":2}");
		string output = Run(ToPackages + "; click PackageHandler(Clone)#1 OnClickSelf; click LevelWidgetHandler(Clone)#1 OnClickSelf; click ChoosePlayScene OnClickStartPlay; wait 4; screen; "
			+ Move + "; click LeftSideMenuOverlay OnClickOption; screen; "
			+ "click OptionScene OnClickShowPuzzlePreview; click OptionScene OnClickShowTime; click OptionScene OnClickShowPieceShadow; click OptionScene OnClickOrganizedScatter; "
			+ "click OptionScene OnClickBGM; click OptionScene OnClickSound; click OptionScene OnClickPiece4; click OptionScene OnClickRestore; screen; "
			+ "escape; click PlayScene OnClickPuzzles; click LevelWidgetHandler(Clone)#2 OnClickSelf; click ChoosePlayScene OnClickStartPlay; wait 4; " + Move + "; screen", data);
		string[] before = Screen(output, 1), options = Screen(output, 2), after = Screen(output, 3), next = Screen(output, 4);
		Assert.Equal("OptionScene", Scene(output, 2));
		Assert.Equal(5, options.Count(l => l.Contains("Check sprite")));   // all on but organized scatter
		Assert.Contains(options, l => l.Contains("OptionScene/piece1 sprite piece_set_01"));
		Assert.Equal(4, options.Count(l => Regex.IsMatch(l, "OptionScene/pieceShape. texture")));
		// Each toggle flips and shows its check; the chosen shape is marked.
		Assert.Equal("organizedScatterCheck", string.Join(",", after.Where(l => l.Contains("Check sprite")).Select(l => l.Split('/', ' ')[1])));
		Assert.Contains(after, l => l.Contains("OptionScene/piece4 sprite piece_set_01"));
		Assert.Contains(after, l => l.Contains("OptionScene/piece1 sprite piece_set_02"));
		// Restore asks the billing, which fails here: no popup.
		Assert.Contains("store: restore failed", output);
		Assert.Equal("popups: ", after[1].Trim() + " ");
		// The next puzzle follows them: no preview, shadow, time or music, and the fourth shape in its save.
		Assert.Contains(before, l => l.Contains("puzzles/preview texture"));
		Assert.DoesNotContain(next, l => l.Contains("preview texture") || l.Contains("shadowGroup"));
		Assert.Contains(next, l => l.Contains("timer text \"\""));
		Assert.DoesNotContain("play play_bgm", output.Substring(output.IndexOf("PIECE.SET")));
		string prefs = File.ReadAllText(Path.Combine(data, "PlayerPrefs.json"));
		byte[] save = Convert.FromBase64String(Regex.Match(prefs, "\"1_1_Save\": \"([^\"]+)\"").Groups[1].Value);
		Assert.Equal(3, BitConverter.ToInt16(save, 3));

		// Reset clears every save, every level record and the resume key; the next launch opens at the intro.
		output = Run("wait 1; screen; click LeftSideMenuOverlay OnClickOption; click OptionScene OnClickResetPuzzles; screen; escape; screen; click OptionScene OnClickResetPuzzles; click ResetPopup OnClickOK; screen", data);
		Assert.Equal("PlayScene", Scene(output, 1));
		Assert.Contains("ResetPopup", Screen(output, 2)[1]);
		Assert.Equal("popups: ", Screen(output, 3)[1].Trim() + " ");
		Assert.Equal("popups: ", Screen(output, 4)[1].Trim() + " ");
		prefs = File.ReadAllText(Path.Combine(data, "PlayerPrefs.json"));
		Assert.DoesNotContain("_Save", prefs);
		Assert.Contains("\"PlayingPuzzleKey\": \"\"", prefs);
		Assert.DoesNotContain("starCount\\u0022:2", prefs);
		output = Run("wait 1; screen", data);
		Assert.Equal("IntroScene", Scene(output, 1));
	}

	[Fact]
	public void PopupsDoWhatTheirButtonsSayAndEscapeClosesThem()
	{
		string data = Player();
		Run(PlayKittens(1), data);
		SetPrefs(data, "PlayingPuzzleKey", "");
		string play = "; click ChoosePlayScene OnClickStartPlay; screen; ";
		string output = Run("wait 1; escape; screen; escape; screen; escape; click ExitPopup OnClickNo; screen; "
			+ "click LeftSideMenuOverlay OnClickCommingSoon; screen; escape; click LeftSideMenuOverlay OnClickCommingSoon; click CommingSoonPopup OnClickOK; screen; "
			+ "click IntroScene OnClickPlay; click PackageHandler(Clone)#2 OnClickSelf; click LevelWidgetHandler(Clone)#1 OnClickSelf"
			+ play + "escape; screen" + play + "click ContinuePopup OnClickContinue; wait 4; screen; click PlayScene OnClickPuzzles; click LevelWidgetHandler(Clone)#1 OnClickSelf"
			+ play + "click ContinuePopup OnClickStartNew; wait 4; screen; click PlayScene OnClickPuzzles; click LevelWidgetHandler(Clone)#2 OnClickSelf; click ChoosePlayScene OnClickStar3"
			+ play + "wait 8; screen; escape; screen; escape; click ExitPopup OnClickYes; screen", data);
		string[] popups = Enumerable.Range(1, output.Split("scene: ").Length - 1).Select(n => Scene(output, n) + "|" + Screen(output, n)[1].Trim()).ToArray();
		Assert.Equal(new[] {
			"IntroScene|popups: ExitPopup", "IntroScene|popups:", "IntroScene|popups:",
			"IntroScene|popups: CommingSoonPopup", "IntroScene|popups:",
			"ChoosePlayScene|popups: ContinuePopup", "ChoosePlayScene|popups:", "ChoosePlayScene|popups: ContinuePopup", "PlayScene|popups:",
			"ChoosePlayScene|popups: ContinuePopup", "PlayScene|popups:",
			"PlayScene|popups:", "PlayScene|popups: RotateInfoPopup", "PlayScene|popups:",
		}, popups.Take(14).ToArray());
		Assert.Contains("native: quit", output);
	}

	[Fact]
	public void StartingTheDailyPuzzleAnewTakesTodaysPicture()
	{
		int day = DateTime.Now.Day, earlier = day == 1 ? 2 : day - 1;
		string server = Server("daily_" + day + ":" + day);
		string data = Player();
		// The daily pack is the 52nd tile; with a save, the in-progress tile comes first.
		Run(ToPackages + "; click PackageHandler(Clone)#52 OnClickSelf; click ChoosePlayScene OnClickStartPlay; wait 4; " + Move, data, "--server", server);
		SetPrefs(data, "PlayingPuzzleKey", "", "Level_60_0", "{\"pieceNum\":4,\"progressImageNum\":" + earlier + "}");   // setup: the save is from an earlier day
		string output = Run(ToPackages + "; click PackageHandler(Clone)#53 OnClickSelf; click ChoosePlayScene OnClickStartPlay; click ContinuePopup OnClickStartNew; wait 4; screen", data, "--server", server);
		Assert.Equal("PlayScene", Scene(output, 1));
		Assert.Equal("popups:", Screen(output, 1)[1].Trim());
		Assert.DoesNotContain("daily_" + earlier, output);
		Assert.Contains(Screen(output, 1), l => l.Contains("preview texture " + day));
	}
}
