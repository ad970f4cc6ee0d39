/*
 * Drives the game two ways. GameHost.Run launches the host as its own process on a command script,
 * and the printed text is cut into one part per "screen" command. InProcess runs the engine inside
 * the test through HostRunner, so tests can read game objects and static data directly. Expand
 * rewrites the "d" drag shorthand into touch commands before a script is sent. AssertInterlock,
 * AssertMesh and AssertTabFits check generated boards. The last tests call the save format and
 * GetDirection with no running game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs the classes of one named collection one after another, never in parallel. In-process
/// runs share static engine state such as DataContainer data, Scene and PuzzleCtrl.boardSize.
/// </summary>
[Collection("engine in process")]
public class PlayTests
{
	/// <summary>
	/// Passed as Run's screen argument, which splits it on spaces into the four settings
	/// "--screen", "2048x1536", "--dpi", "264".
	/// </summary>
	const string Tablet = "--screen 2048x1536 --dpi 264";
	// Solves the tutorial on the phone by placing every piece (seed 1), then goes on to ChoosePlay.
	const string TutorialPhone = "wait 1; mouse down 500 900; wait 5; d 1654 366 704 872; d 1736 96 958 872; d 342 528 1292 872; d 1574 234 624 568; d 206 150 1038 538; d 1790 258 1292 538; d 72 204 624 204; d 1520 420 958 204; d 1574 96 1292 204; wait 5; click PlayScene OnClickNext; wait 1; ";

	// "d X0 Y0 X1 Y1" drags one finger from one point to another.
	static string Expand(string script)
	{
		// \b stops a word ending in d (such as "ended") from matching. Only "d" followed by
		// exactly four integers is rewritten.
		return Regex.Replace(script, @"\bd (\d+) (\d+) (\d+) (\d+)", m => {
			int[] v = Enumerable.Range(1, 4).Select(i => int.Parse(m.Groups[i].Value)).ToArray();
			// The middle move uses integer midpoints, and the end point appears twice ({4} {5}).
			// Example: "d 10 20 30 41" becomes "touch 0 began 10 20; touch 0 moved 20 30; touch 0
			// moved 30 41; touch 0 ended 30 41".
			return string.Format("touch 0 began {0} {1}; touch 0 moved {2} {3}; touch 0 moved {4} {5}; touch 0 ended {4} {5}",
				v[0], v[1], (v[0] + v[2]) / 2, (v[1] + v[3]) / 2, v[2], v[3]);
		});
	}

	static string[] Run(string data, string script, string screen = null)
	{
		// The optional screen string is split on spaces, so one argument can carry several
		// settings, such as Tablet.
		var args = new List<string> { "--data", data };
		if (screen != null) args.AddRange(screen.Split(' '));
		string output = GameHost.Run(Expand(script), args.ToArray());
		// offline, the package list's picture downloads fail
		Assert.DoesNotContain("[Error]", Regex.Replace(output, @"\[Error\] AssetBundleManager error.*", ""));
		// The zero-width lookahead keeps "scene: " at the start of each part, so the part for the
		// k-th "screen" command is parts[k].
		return Regex.Split(output, "(?=scene: )");   // [0]: before the first screen, then one part a screen
	}

	static string[] Pieces(string part)
	{
		// Sorting makes the list independent of print order, so boards from different launches or
		// screens compare as equal arrays.
		return part.Split('\n').Where(l => l.Contains("/container/")).Select(l => l.Trim()).OrderBy(l => l).ToArray();
	}

	static Dictionary<string, string> Prefs(string data)
	{
		var json = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
		// The values are JSON text kept as strings, so tests check them with substring asserts.
		return json.RootElement.GetProperty("strings").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString());
	}

	[Theory]
	[InlineData(null, "d 1654 366 1482 96; wait 1; screen; d 342 528 1292 872; d 1574 234 624 568; d 206 150 1038 538; d 1790 318 1292 598; d 72 204 624 204; d 1520 420 958 204; d 1574 96 1292 204; d 1432 178 654 872",
		"OnClickNext", "ChoosePlayScene")]
	[InlineData(Tablet, "d 1743 548 350 1441; d 1740 575 1381 229; wait 1; screen; d 302 752 1449 1193; d 1640 367 493 795; d 233 168 1021 665; d 1809 426 1449 785; d 233 337 593 337; d 347 1277 1021 337; d 1640 199 1349 337; d 1381 173 593 1113",
		"OnClickPuzzles", "PackageScene")]
	public void TutorialJoinsPiecesAndEndsWithThreeStars(string screen, string moves, string button, string next)
	{
		string data = GameHost.NewDataFolder();
		// The script has four "screen" commands: the tutorial board, after the opening two drags,
		// the result, and the scene the button leads to.
		string[] parts = Run(data, "wait 1; mouse down 500 900; wait 5; screen; " + moves + "; wait 6; screen; click PlayScene " + button + "; wait 2; screen", screen);
		Assert.Contains("overlays: TutorialOverlay", parts[1]);
		// The tutorial is 3 pieces a side, so nine piece lines.
		Assert.Equal(9, Pieces(parts[1]).Length);
		Assert.Contains("[Sound] play block", parts[1]);
		Assert.Contains("/PG0/P1_", parts[2]);                           // P1 joined P0's group
		Assert.DoesNotContain("TutorialOverlay", parts[2]);
		Assert.Contains("analytics: endStageEvent(True", parts[2]);
		// Matches both "star" and indexed "star[0]"-style names.
		Assert.Equal(6, Regex.Matches(parts[3], @"PlayScene/star\[?\d\]? sprite").Count);   // three slots and three stars
		Assert.Contains("scene: " + next, parts[4]);
		Assert.Contains("\"isFinishTutorial\":true", Prefs(data)["Options"]);
	}

	[Fact]
	public void PlayJoinsSnapsFiltersPausesAndScoresTheResult()
	{
		string data = GameHost.NewDataFolder();
		string[] parts = Run(data, TutorialPhone + "click ChoosePlayScene OnClickStar1; click ChoosePlayScene OnClickStartPlay; wait 5; screen; "
			+ "d 344 505 1235 815; d 1626 69 1537 663; screen; d 444 447 881 661; screen; "
			+ "click LeftSideMenuOverlay OnClickEdgePiece; screen; click LeftSideMenuOverlay OnClickEdgePiece; "
			+ "click LeftSideMenuOverlay OnClickHintPreview; screen; click LeftSideMenuOverlay OnClickHintPreview; "
			+ "wait 300; click LeftSideMenuOverlay OnClickPause; screen; wait 10; click LeftSideMenuOverlay OnClickPause; screen; "
			+ "d 1518 663 580 912; d 390 501 1131 912; d 1626 231 1332 912; d 1518 447 580 661; d 286 555 1081 661; d 128 177 1282 661; d 1788 771 580 411; "
			+ "d 70 663 831 411; d 1680 609 1081 411; d 1235 865 1282 411; d 286 393 580 160; d 394 717 831 160; d 232 231 1081 160; d 394 177 1332 160; "
			+ "wait 8; screen; click RatePopup OnClickRate; click PlayScene OnClickNext; wait 1; screen");
		// 4x4 board, every piece on screen, touching sides interlock
		string[] start = Pieces(parts[1]);
		// Line [1] is the board after the start. Later indices follow the script's "screen"
		// commands: join, snap, edge filter, hint, paused, resumed, result, next scene.
		Assert.Equal(16, start.Length);
		var pattern = new Dictionary<int, string>();
		foreach (string line in start) {
			// Captures the piece index, its four-letter side pattern and the screen position
			// printed after "@".
			Match m = Regex.Match(line, @"/P(\d+)_(\w{4})/cache .*@\((-?\d+),(-?\d+)\)");
			pattern[int.Parse(m.Groups[1].Value)] = m.Groups[2].Value;
			Assert.InRange(int.Parse(m.Groups[3].Value), 0, 1920);
			Assert.InRange(int.Parse(m.Groups[4].Value), 0, 1080);
		}
		AssertInterlock(pattern, 4);
		// the join, then the snap saves layout, rate and resume key
		Assert.Contains("/PG0/P1_", parts[2]);
		// The exact line pins P5's rendered position after the snap.
		Assert.Contains("/P5_" + pattern[5] + "/cache texture Rendered by cooker 2048x2048 @(835,665)", parts[3]);
		// edge pieces only: the loose inner pieces 6, 9, 10 hide; placed 5 stays
		Assert.DoesNotContain("/P6_", parts[4]);
		Assert.Contains("/P5_", parts[4]);
		Assert.Contains("hintPreview texture", parts[5]);
		Assert.DoesNotContain("hintPreview texture", parts[6]);
		// paused: the board hides and the time stops; resumed: back
		Assert.Empty(Pieces(parts[6]));
		Assert.Contains("timer text \"05:", parts[6]);
		Assert.Equal(16, Pieces(parts[7]).Length);
		Assert.Contains("timer text \"05:", parts[7]);
		// the last piece ends the puzzle: one star on a phone 4x4, the rate popup after five minutes
		Assert.Contains("popups: RatePopup", parts[8]);
		// Three star slots plus one star.
		Assert.Equal(4, Regex.Matches(parts[8], @"PlayScene/star\[?\d\]? sprite").Count);
		Assert.Contains("store: page opened", parts[8]);
		Assert.Contains("scene: ChoosePlayScene", parts[9]);
		Dictionary<string, string> prefs = Prefs(data);
		// Level records are keyed "Level_<pack>_<level>". A finished puzzle leaves the resume key
		// blank and removes that level's save.
		Assert.Contains("\"starCount\":1", prefs["Level_49_0"]);
		Assert.Contains("\"isRating\":true", prefs["Options"]);
		Assert.Equal("", prefs["PlayingPuzzleKey"]);
		Assert.False(prefs.ContainsKey("49_0_Save"));
	}

	/// <summary>
	/// Pieces are numbered row-major, i = r * n + c. Each pattern's letters give top, right,
	/// bottom, left. 'P' appears exactly on the board's border sides. Across every shared side the
	/// two letters, sorted, must be "FM". Example n = 4, i = 5: p[5][1] pairs with p[6][3], and
	/// p[5][2] with p[9][0].
	/// </summary>
	static void AssertInterlock(Dictionary<int, string> p, int n)
	{
		for (int i = 0; i < n * n; i++) {
			int r = i / n, c = i % n;
			Assert.Equal(r == 0, p[i][0] == 'P');
			Assert.Equal(c == n - 1, p[i][1] == 'P');
			Assert.Equal(r == n - 1, p[i][2] == 'P');
			Assert.Equal(c == 0, p[i][3] == 'P');
			if (c < n - 1) Assert.Equal("FM", new string(new[] { p[i][1], p[i + 1][3] }.OrderBy(x => x).ToArray()));
			if (r < n - 1) Assert.Equal("FM", new string(new[] { p[i][2], p[i + n][0] }.OrderBy(x => x).ToArray()));
		}
	}

	[Fact]
	public void ResumeRestoresTheBoardAtLaunchAndFromContinue()
	{
		string data = GameHost.NewDataFolder();
		string[] first = Run(data, TutorialPhone + "click ChoosePlayScene OnClickStar1; click ChoosePlayScene OnClickRotate; click ChoosePlayScene OnClickStartPlay; wait 6; "
			+ "screen; click RotateInfoPopup OnClickOK; wait 30; click LeftSideMenuOverlay OnClickPause; click LeftSideMenuOverlay OnClickPause; "
			+ "d 290 775 1235 815; d 236 613 960 540; d 1231 811 831 661; wait 1; screen; wait 20; click LeftSideMenuOverlay OnClickPause; wait 30; escape; click ExitPopup OnClickYes");
		Assert.Contains("popups: RotateInfoPopup", first[1]);
		// The sorted piece lines at the moment of quitting; every later board in the resumed runs
		// must match them.
		string[] left = Pieces(first[2]);
		Assert.Equal(16, left.Length);
		// A pause before the first move banks nothing; quitting from the exit popup while paused banks the time up to the pause and ends the stage.
		Assert.Contains("analytics: endStageEvent(False", first[2]);
		Assert.Matches("playTime\":2\\d,", Prefs(data)["Level_49_0"]);

		// No command comes before "wait 6", so the launch itself resumes the saved board. The drag
		// from 831 661 starts where the third drag of the first run placed a piece. Retry then
		// StartPlay offers ContinuePopup; Continue restores the board and StartNew deals a fresh
		// one.
		string[] again = Run(data, "wait 6; screen; d 831 661 300 300; screen; click PlayScene OnClickRetry; wait 1; click ChoosePlayScene OnClickStartPlay; screen; "
			+ "click ContinuePopup OnClickContinue; wait 6; screen; click PlayScene OnClickRetry; wait 1; click ChoosePlayScene OnClickStartPlay; click ContinuePopup OnClickStartNew; wait 6; screen");
		Assert.Contains("scene: PlayScene", again[1]);                 // resumed at launch, with the play music
		Assert.Contains("analytics: startStageEvent(flowers_1)", again[0]);
		Assert.Contains("[Sound] play play_bgm volume 1 loop", again[0]);
		Assert.DoesNotContain("[Sound] play bgm", again[0]);
		Assert.Equal(left, Pieces(again[1]));                          // groups where they were
		Assert.Equal(left, Pieces(again[2]));                          // the placed piece stays fixed
		Assert.Contains("popups: ContinuePopup", again[3]);
		Assert.Equal(left, Pieces(again[4]));
		Assert.NotEqual(left, Pieces(again[5]));                        // a new board
	}

	// A player past the tutorial (its flag set in the PlayerPrefs of a first launch), these level records fully starred,
	// the game run in this process on this screen, at ChoosePlay of this Kittens level (an internal picture).
	static HostRunner InProcess(string screen, int level, params (int pack, int levels)[] starred)
	{
		// One out-of-process launch writes the default PlayerPrefs. The test then edits them
		// before the in-process run reads them.
		string data = GameHost.NewDataFolder(), path = Path.Combine(data, "PlayerPrefs.json");
		GameHost.Run("wait 1", "--data", data);
		var prefs = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(path));
		var s = prefs["strings"];
		s["Options"] = s["Options"].GetValue<string>().Replace("\"isFinishTutorial\":false", "\"isFinishTutorial\":true");
		foreach (var p in starred)
			for (int l = 0; l < p.levels; l++)
				s["Level_" + p.pack + "_" + l] = "{\"pieceNum\":4,\"isRotate\":false,\"pieceShape\":0,\"playTime\":0,\"progressImageNum\":0,\"starCount\":3,\"completeRate\":0}";
		File.WriteAllText(path, prefs.ToJsonString());
		// GameHost.InProcess clears the cached game data so these prefs are read anew. Splitting
		// on spaces lets screen also carry "--dpi".
		var host = GameHost.InProcess(("--data " + data + " --screen " + screen + " --seed 1").Split(' '));
		// Plays through to the first package and the level tile numbered by level.
		Do(host, "click IntroScene OnClickPlay; wait 1; click PackageHandler(Clone)#1 OnClickSelf; wait 1; click LevelWidgetHandler(Clone)#" + level + " OnClickSelf; wait 1");
		Assert.Equal("ChoosePlayScene", Scene.CurrentSceneName());
		return host;
	}

	static void Do(HostRunner host, string script)
	{
		// Unlike GameHost.Run, nothing is expanded here. Each command must succeed, and a failure
		// names the command.
		foreach (string line in script.Split("; "))
			Assert.True(host.Run(line), line);
	}

	static List<PieceGroupHandler> Groups()
	{
		// Every active object that has a PieceGroupHandler.
		return EngineHost.AllObjects().Where(o => o.activeInHierarchy).Select(o => o.GetComponent<PieceGroupHandler>()).Where(g => g != null).ToList();
	}

	static void AssertLooseGroupsOnScreen(string what)
	{
		// Only groups not yet in place (IsCorrect false) must lie strictly inside the screen.
		foreach (PieceGroupHandler g in Groups().Where(g => !g.IsCorrect)) {
			Vector3 p = Scene.SceneCamera.WorldToScreenPoint(g.transform.position);
			Assert.True(p.x > 0 && p.x < Screen.width && p.y > 0 && p.y < Screen.height, what + " " + g.name + " at " + p);
		}
	}

	[Theory]
	[InlineData("1920x1080 --dpi 420", 0)]
	[InlineData("1920x1080 --dpi 420", 1)]
	[InlineData("1920x1080 --dpi 420", 2)]
	[InlineData("1920x1080 --dpi 420", 3)]
	[InlineData("2048x1536 --dpi 264", 0)]
	public void EveryBoardSizeAndShapeInterlocksWithValidMeshesAndScattersOnScreen(string screen, int shape)
	{
		HostRunner host = InProcess(screen, 1);
		// Meshes and neighbour pairs are shared between pieces, so each one is checked once across
		// all ten boards.
		var checkedMeshes = new HashSet<Mesh>();
		var checkedPairs = new HashSet<(Mesh, Mesh, bool)>();
		// Set on the options record before each start, so every board in the loop is built with
		// this shape.
		DataContainer<Data.Root>.Data.options.record.pieceShape = shape;
		for (int i = 0; i < 10; i++) {
			// The slider moves from 0 to 1 in steps of 1/9. Example: i = 5 gives 0.5556 and 8
			// pieces a side.
			Do(host, "scroll fieldHeightSlider " + (i / 9f).ToString(System.Globalization.CultureInfo.InvariantCulture)
				+ "; click ChoosePlayScene OnClickStartPlay; wait 3.6");
			int n = PuzzleCtrl.boardSize;
			Assert.Equal(new[] { 2, 3, 4, 5, 6, 8, 10, 13, 16, 20 }[i], n);
			Assert.Equal(shape, PathHolder.currentPathIdx);
			AssertLooseGroupsOnScreen(n + " random");
			var mesh = new Dictionary<int, Mesh>();
			var pattern = new Dictionary<int, string>();
			foreach (GameObject o in EngineHost.AllObjects().Where(o => o.activeInHierarchy)) {
				Match m = Regex.Match(o.name, @"^P(\d+)_(\w{4})$");
				if (!m.Success) continue;
				pattern[int.Parse(m.Groups[1].Value)] = m.Groups[2].Value;
				mesh[int.Parse(m.Groups[1].Value)] = o.GetComponent<MeshFilter>().sharedMesh;
			}
			Assert.Equal(n * n, pattern.Count);
			AssertInterlock(pattern, n);
			for (int k = 0; k < n * n; k++) {
				if (checkedMeshes.Add(mesh[k])) AssertMesh(mesh[k]);
				// Index k + 1 is the right neighbour and k + n the one below, which is toward -y.
				if (k % n < n - 1 && checkedPairs.Add((mesh[k], mesh[k + 1], true))) AssertTabFits(mesh[k], mesh[k + 1], new Vector2(1, 0));
				if (k / n < n - 1 && checkedPairs.Add((mesh[k], mesh[k + n], false))) AssertTabFits(mesh[k], mesh[k + n], new Vector2(0, -1));
			}
			// Set only for this click and cleared after, so each size checks both a random and an
			// organized scatter.
			DataContainer<Data.Root>.Data.options.record.isOrganizedScatter = true;
			Do(host, "click LeftSideMenuOverlay OnClickScatter; wait 1.1");
			DataContainer<Data.Root>.Data.options.record.isOrganizedScatter = false;
			AssertLooseGroupsOnScreen(n + " organized");
			Do(host, "click PlayScene OnClickRetry; frames 2");
		}
	}

	// Solves the board by touch: front groups first (the higher index), each turned upright by taps, then dragged onto its place.
	static void Solve(HostRunner host)
	{
		// putPos is private and local to the group's parent. It is turned into world space with
		// TransformPoint, then into screen space.
		FieldInfo place = typeof(PieceGroupHandler).GetField("putPos", BindingFlags.Instance | BindingFlags.NonPublic);
		Func<Vector3, string> at = p => (int)p.x + " " + (int)p.y;
		// ToList takes a snapshot first, since drags join groups while the loop runs.
		foreach (PieceGroupHandler g in Groups().OrderByDescending(g => g.Index).ToList()) {
			if (g.IsCorrect) continue;
			string from = at(Scene.SceneCamera.WorldToScreenPoint(g.transform.position));
			// One tap per quarter turn: EulerZ 270 gives three taps, each followed by a
			// quarter-second wait.
			for (int turns = g.EulerZ / 90; turns > 0; turns--)
				Do(host, "touch 0 began " + from + "; touch 0 ended " + from + "; wait 0.25");
			Vector3 to = Scene.SceneCamera.WorldToScreenPoint(g.transform.parent.TransformPoint((Vector3)place.GetValue(g)));
			Do(host, Expand("d " + from + " " + at(to)));
		}
	}

	[Fact]
	public void TabletStarsUnlockBonusPacksAndRateAndRotatePopupsShowOnce()
	{
		// Kittens' third level; Kittens' other two, Autumn and Puppies (free) and Castles (paid) fully starred.
		HostRunner host = InProcess("2048x1536 --dpi 264", 3, (1, 2), (2, 10), (4, 6), (3, 12));
		Data.Package[] packs = DataContainer<Data.Root>.Data.packages;
		Assert.True(packs[58].record.isLock && packs[59].record.isLock);
		var seen = new List<string>();
		// Pushes the recorded start five minutes back, so the result counts as five minutes of
		// play.
		PlayerPrefs.SetFloat("StartTime", Time.realtimeSinceStartup - 300f);   // five minutes of play by the result
		foreach (string choice in new[] { "scroll fieldHeightSlider 0.5556", "click ChoosePlayScene OnClickStar2", "click ChoosePlayScene OnClickStar3" }) {
			Do(host, choice + "; click ChoosePlayScene OnClickStartPlay; wait 5");
			// Records the board size, "R" when rotation is on, and the open popups.
			seen.Add(PuzzleCtrl.boardSize + (DataContainer<Data.Root>.Data.currentLevel.record.isRotate ? "R" : "") + string.Join("", Scene.OpenPopupNames()));
			// Not wrapped in Do, because the popup is only open on a rotated board's first start.
			host.Run("click RotateInfoPopup OnClickOK");
			Solve(host);
			Do(host, "wait 6");
			// Records the stars and which of packs 58 and 59 are now unlocked.
			seen.Add(DataContainer<Data.Root>.Data.currentLevel.record.starCount + " stars" + (packs[58].record.isLock ? "" : " 58") + (packs[59].record.isLock ? "" : " 59")
				+ string.Join("", Scene.OpenPopupNames().Select(p => " " + p)));
			Do(host, "click RatePopup OnClickLater; wait 1");
			Assert.Empty(Scene.OpenPopupNames());
			Do(host, "click PlayScene OnClickRetry; wait 1");
		}
		Do(host, "click ChoosePlayScene OnClickStartPlay; wait 5");   // the same rotated board again: no rotate info
		seen.Add(PuzzleCtrl.boardSize + "R" + string.Join("", Scene.OpenPopupNames()));
		// 8 a side is one star on a tablet; the paid pack's stars unlock 59 at once, the third free pack full unlocks 58
		Assert.Equal(new[] { "8", "1 stars 59 RatePopup", "10", "2 stars 59", "10RRotateInfoPopup", "3 stars 58 59", "10R" }, seen);
		Assert.Contains("\"starCount\":3", PlayerPrefs.GetString("Level_1_2"));
		Assert.Contains("\"isLock\":false", PlayerPrefs.GetString("Package_58"));
		Assert.False(DataContainer<Data.Root>.Data.options.record.isRating);   // Later left rating open
	}

	[Fact]
	public void APanAfterAPinchFollowsTheFingerFromThatMoment()
	{
		HostRunner host = InProcess("1920x1080 --dpi 420", 1);
		Do(host, "click ChoosePlayScene OnClickStartPlay; wait 5");
		Transform board = EngineHost.AllObjects().Select(o => o.GetComponent<PuzzleCtrl>()).First(c => c != null).transform;
		// The board's screen x, re-read on each call.
		Func<float> x = () => Scene.SceneCamera.WorldToScreenPoint(board.position).x;
		// Two fingers pinch out to twice the size; one lifts, the other pans on.
		Do(host, "touch 0 began 860 540 1 began 1060 540; touch 0 moved 760 540 1 moved 1160 540; touch 0 stationary 760 540 1 ended 1160 540; touch 0 moved 800 540");
		// Measured after the first one-finger move, so only the next 40-pixel step, from 800 to
		// 840, is checked.
		float before = x();
		Do(host, "touch 0 moved 840 540");
		Assert.Equal(2f, board.localScale.x);
		Assert.InRange(x() - before, 39.5f, 40.5f);
	}

	// The tab that juts out of one piece past their shared side (one unit along "toward") lies on the other's blank.
	static void AssertTabFits(Mesh a, Mesh b, Vector2 toward)
	{
		// Selects the vertices lying more than 0.51 past the centre along sign * toward, then
		// shifts them one unit back into the other mesh's frame. Example, toward (1, 0): a vertex
		// of a at (0.7, 0.1) becomes (-0.3, 0.1) and must be a vertex of b.
		Func<Mesh, float, Vector2[]> beyond = (m, sign) => m.vertices.Select(v => new Vector2(v.x, v.y))
			.Where(v => sign * (v.x * toward.x + v.y * toward.y) > 0.51f).Select(v => v - sign * toward).ToArray();
		Vector2[] ofA = beyond(a, 1f), ofB = beyond(b, -1f);
		// Exactly one of the two pieces may have vertices past the shared side.
		Assert.True(ofA.Length == 0 ^ ofB.Length == 0, "one tab on the shared side");
		Vector3[] blank = ofA.Length > 0 ? b.vertices : a.vertices;
		foreach (Vector2 t in ofA.Concat(ofB))
			Assert.Contains(blank, v => (new Vector2(v.x, v.y) - t).magnitude < 1e-4f);
	}

	// A valid piece mesh: its outline fanned into clockwise triangles that cover exactly the outline's area.
	static void AssertMesh(Mesh m)
	{
		Vector3[] v = m.vertices;
		int[] tri = m.triangles;
		// A fan over N outline vertices makes N - 2 triangles of three indices each.
		Assert.Equal((v.Length - 2) * 3, tri.Length);
		float area = 0f, polygon = 0f;
		for (int i = 0; i < tri.Length; i += 3) {
			Vector3 a = v[tri[i]], b = v[tri[i + 1]], c = v[tri[i + 2]];
			// The 2D cross product of (b - a) and (c - a), which is negative for a clockwise
			// triangle. Subtracting half of it adds that triangle's area as a positive amount.
			float cross = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
			Assert.True(cross < 1e-6f, "every triangle winds clockwise (or is a rounding sliver)");
			area -= cross / 2f;
		}
		for (int i = 0; i < v.Length; i++)
			polygon -= (v[i].x * v[(i + 1) % v.Length].y - v[(i + 1) % v.Length].x * v[i].y) / 2f;
		Assert.Equal(polygon, area, 3);
	}

	[Fact]
	public void SaveRoundTripsPatternsTurnsAndGroups()
	{
		string letters = "PMF";
		for (int k = 0; k < 81; k++) {
			// Letter indices 0, 1, 2 stand for P, M, F, with the top side as the base-3 high
			// digit. Example k = 50: "MFMF", packed as 1212, one decimal digit per side.
			string pattern = "" + letters[k / 27] + letters[k / 9 % 3] + letters[k / 3 % 3] + letters[k % 3];
			short packed = (short)(k / 27 * 1000 + k / 9 % 3 * 100 + k / 3 % 3 * 10 + k % 3);
			Assert.Equal(pattern, SaveInstantData.PatternShortToString(packed));
		}
		// A byte counts quarter turns, 0 to 3.
		Assert.Equal(new[] { 0, 90, 180, 270 }, Enumerable.Range(0, 4).Select(b => SaveInstantData.EulerZByteToInt((byte)b)));
		var save = new Data.InstantSave { pieceNum = 4, isRotate = true, pieceShape = 2, putPieceIndices = new short[] { 5 }, putPiecePatterns = new short[] { 1221 },
			pieceGroupInfo = new[] { new Data.PieceGroupInfo { posX = -12345, posY = 678, eulerZ = 3, connectedIndices = new short[] { 0, 1 }, patterns = new short[] { 21, 1202 } } } };
		var stream = new MemoryStream();
		save.SaveTo(new BinaryWriter(stream));
		// The binary save is read back from base64 text.
		Data.InstantSave back = SaveInstantData.DeserializeGame(Convert.ToBase64String(stream.ToArray()));
		Assert.Equal((4, true, 2), (back.pieceNum, back.isRotate, back.pieceShape));
		Assert.Equal(save.putPieceIndices, back.putPieceIndices);
		Assert.Equal(save.putPiecePatterns, back.putPiecePatterns);
		Data.PieceGroupInfo g = back.pieceGroupInfo.Single();
		Assert.Equal((-12.345f, 0.678f, 270), (SaveInstantData.ShortToFloat(g.posX), SaveInstantData.ShortToFloat(g.posY), SaveInstantData.EulerZByteToInt(g.eulerZ)));
		Assert.Equal(new short[] { 0, 1 }, g.connectedIndices);
		Assert.Equal(new short[] { 21, 1202 }, g.patterns);
	}

	[Fact]
	public void JoinDirectionFollowsTheGroupsTurn()
	{
		// Makes a PuzzleCtrl without running any constructor, enough to call the private
		// GetDirection by reflection.
		var ctrl = (PuzzleCtrl)RuntimeHelpers.GetUninitializedObject(typeof(PuzzleCtrl));
		MethodInfo direction = typeof(PuzzleCtrl).GetMethod("GetDirection", BindingFlags.Instance | BindingFlags.NonPublic);
		var vectors = new Dictionary<string, Vector2> { { "up", new Vector2(0, 1) }, { "right", new Vector2(1, 0) }, { "down", new Vector2(0, -1) }, { "left", new Vector2(-1, 0) } };
		foreach (var d in vectors)
			foreach (int euler in new[] { 0, 90, 180, 270 }) {
				// Turns the direction's unit vector by euler degrees. The name GetDirection
				// returns for that turn must map to the same vector.
				Vector3 turned = PriveLio.Vector3Ext.RotateZ(new Vector3(d.Value.x, d.Value.y, 0f), euler);
				Vector2 expected = vectors[(string)direction.Invoke(ctrl, new object[] { d.Key, euler })];
				Assert.True((new Vector2(turned.x, turned.y) - expected).magnitude < 1e-4f, d.Key + " turned " + euler);
			}
	}
}
