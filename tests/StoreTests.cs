/*
 * Tests the store and buy scenes, purchases, downloaded pictures kept on disk, and the wallet.
 * Each test drives the game with a command script through GameHost.Run and checks the text that
 * every `screen` command prints. Played prepares a data folder, Run adds that folder, seed 1 and
 * the landscape settings, and Screens cuts the output into one string per screen. Some tests call
 * GameHost.Buy and then read Wallet, DataContainer or PlayerPrefs directly in this process. Later
 * runs reuse the same data folder, so purchases and prefs written by earlier steps carry into
 * them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PriveLio;
using UnityEngine;
using Xunit;

/// <summary>Store, purchases, downloaded pictures and the wallet (J10, J11, J14, J15).</summary>
[Collection("engine in process")]
public class StoreTests
{
	/// <summary>
	/// The mouse coordinates in the scripts below, such as the drags at y 756 and x 960, are in
	/// this 1920x1080 space.
	/// </summary>
	static readonly string[] Landscape = { "--screen", "1920x1080", "--dpi", "420" };
	/// <summary>
	/// Every script piece ends in "; " so pieces can be joined with plain concatenation.
	/// </summary>
	const string ToPackages = "click IntroScene OnClickPlay; wait 1; ";
	// Tiles of a new player's package list: 52 free packs, then the store tile (#53); the daily pack is #52.
	const string StoreTile = "click PackageHandler(Clone)#53 OnClickSelf; wait 1; ";
	const string DailyTile = "click PackageHandler(Clone)#52 OnClickSelf; wait 1; ";
	/// <summary>
	/// Read once, so the server names, file names and assertions within a test all use the same day
	/// even if the clock passes midnight.
	/// </summary>
	static readonly int Day = DateTime.Now.Day;

	/// <summary>A data folder past the first launch (the tutorial), so the next launch opens the intro's Play.</summary>
	static string Played()
	{
		string data = GameHost.NewDataFolder();
		// A single one-second run is the whole first launch; the next Run on this folder starts
		// from the intro.
		GameHost.Run("wait 1", "--data", data);
		return data;
	}

	static string Run(string commands, string data, params string[] more)
	{
		// Extra arguments such as "--server" follow the fixed ones.
		return GameHost.Run(commands, new[] { "--data", data, "--seed", "1" }.Concat(Landscape).Concat(more).ToArray());
	}

	/// <summary>What each `screen` showed, in order.</summary>
	static string[] Screens(string output)
	{
		// Skip(1) drops the text before the first screen, so s[0] is the first screen and begins
		// with its scene name.
		return output.Split("scene: ").Skip(1).ToArray();
	}

	static float ScreenY(string screen, string what)
	{
		// Takes the y of the first "what @(x,y)" match; Regex.Escape lets names with dots or
		// brackets match literally.
		Match m = Regex.Match(screen, Regex.Escape(what) + @" @\(-?\d+,(-?\d+)\)");
		Assert.True(m.Success, what);
		return float.Parse(m.Groups[1].Value);
	}

	[Fact]
	public void StorePagesPromotedPacksListsPaidOnesAndOpensTheBuyScene()
	{
		// Four screens: the store, the pager after a left drag from x 960 to 600, the list after a
		// downward drag from y 200 to 600, then the buy scene opened from the fourth more-package
		// tile.
		string[] s = Screens(Run(ToPackages + StoreTile + "screen; "
			+ "mouse down 960 756; mouse drag 800 756; mouse drag 600 756; mouse up 600 756; screen; "
			+ "mouse down 960 200; mouse drag 960 300; mouse drag 960 600; mouse up 960 600; screen; "
			+ "click MorePackageWidgetHandler(Clone)#4 OnClickSelf; wait 1; screen", Played()));
		Assert.StartsWith("StoreScene", s[0]);
		Assert.Contains("Recommend/packageName text \"Premium Edition\"", s[0]);
		// The sale label must appear within one to three lines after the pack's name.
		Assert.Matches("\"Gardens\"(.*\n){1,3}.*label sprite sale", s[0]);
		Assert.Matches("\"Oceans\"(.*\n){1,3}.*label sprite new", s[0]);
		Assert.Contains("\"Lighthouses\"", s[0]);
		// Free packs are never offered in the store.
		Assert.DoesNotContain("\"Kittens\"", s[0]);
		Assert.Contains("Recommend/packageName text \"Castles\"", s[1]);
		// A drag downward moves the list with the finger, so Leaves ends up at a larger y.
		Assert.True(ScreenY(s[2], "packageName text \"Leaves\"") > ScreenY(s[1], "packageName text \"Leaves\""));
		// The vertical drag leaves the pager on the page the left drag reached.
		Assert.Contains("Recommend/packageName text \"Castles\"", s[2]);
		Assert.StartsWith("BuyPackageScene", s[3]);
		Assert.Contains("titleText text \"Gardens\"", s[3]);
	}

	[Fact]
	public void BuyShowsTitlePreviewsAndPriceAndAnUnpaidAnswerChangesNothing()
	{
		// Only the two premium preview pictures are served, for the buy scene's gallery.
		string server = GameHost.Server("premium_0_preview:0_preview", "premium_1_preview:1_preview");
		string output = Run(ToPackages + StoreTile + "click Recommend OnClickSelf; wait 1; screen; "
			+ "click BuyPackageScene OnBuy; screen; wait 1; screen; escape; wait 1; screen", Played(), "--server", server);
		string[] s = Screens(output);
		Assert.StartsWith("BuyPackageScene", s[0]);
		Assert.Contains("titleText text \"Premium Edition\"", s[0]);
		// The price text holds a line break between "Buy for" and the price.
		Assert.Contains("priceUp text \"Buy for\n$4.99\"", s[0]);
		Assert.Contains("BuyPackageScene/description sprite", s[0]);
		Assert.Contains("preview texture AdFree", s[0]);
		Assert.Contains("preview texture Camera", s[0]);
		Assert.Contains("preview texture 1_preview", s[0]);
		Assert.Contains("store: buy premiumedition not paid", output);
		Assert.Contains("Loading/message text \"Loading\"", s[1]);   // blocked while the store answers
		Assert.StartsWith("BuyPackageScene", s[2]);
		Assert.DoesNotContain("Loading/message", s[2]);
		// An empty popups line: the failed purchase opens no popup.
		Assert.Contains("popups: \n", s[2]);
		// Escape returns to the store, which still promotes the unbought Premium Edition.
		Assert.Contains("Recommend/packageName text \"Premium Edition\"", s[3]);
	}

	[Fact]
	public void APaidPurchaseOwnsThePackAndPremiumStopsAdsAndOpensTheOwnPhotoPack()
	{
		string data = Played();
		GameHost.Buy(data, "premiumedition");
		// GameHost.Buy ran in this process, so the first package's record can be checked right
		// away.
		Data.Package premium = DataContainer<Data.Root>.Data.packages[0];
		Assert.Equal(1, Wallet.GetItemCount("premiumedition"));
		Assert.False(premium.record.isLock);
		Assert.False(string.IsNullOrEmpty(premium.record.boughtDate));
		Assert.Contains(EngineHost.AllObjects(), o => o.name == "Loading" && !o.activeSelf);   // blocked, then let go
		Assert.Equal("PackageScene", Scene.CurrentSceneName());   // FinishPurchasePopup's OK leads there

		string output = Run(ToPackages + "screen; click PackageScene OnClickStore; wait 1; screen; escape; wait 1; "
			+ "click PackageScene OnClickCamera; wait 1; screen", data);
		string[] s = Screens(output);
		// No ads start once the premium edition is owned.
		Assert.DoesNotContain("ads started", output);
		Assert.Contains("packageName text \"Premium Edition\"", s[0]);
		Assert.StartsWith("StoreScene", s[1]);
		// A bought pack drops out of the store.
		Assert.DoesNotContain("Premium Edition", s[1]);
		Assert.StartsWith("ChoosePlayScene", s[2]);
		Assert.Contains("btnTextUp text \"Play\"", s[2]);

		// The store keeps what was bought: with the wallet cleared, Options' Restore gives it back.
		GameHost.SetPrefs(data, "wallet_inventory", "[]");
		// Restore is reached through the side menu's options on the next launch.
		output = Run("wait 1; click LeftSideMenuOverlay OnClickOption; click OptionScene OnClickRestore; wait 1; screen; "
			+ "click RestorePopup OnClickOK; escape; " + ToPackages + "screen", data);
		s = Screens(output);
		Assert.Contains("store: restore done, 1 restored", output);
		Assert.Contains("popups: RestorePopup", s[0]);
		Assert.Contains("packageName text \"Premium Edition\"", s[1]);
	}

	[Fact]
	public void DownloadedPicturesAreKeptOnDiskAndOfflineShowsTheIconAndError()
	{
		string server = GameHost.Server("daily_" + Day + "_preview:" + Day + "_preview", "daily_" + Day + ":" + Day);
		string data = Played();
		// The online run downloads the daily picture and writes its bundle into the data folder.
		string online = Run(ToPackages + DailyTile + "screen; pause", data, "--server", server);
		Assert.Contains("ChoosePlayScene/photo texture " + Day + " ", online);
		Assert.Matches(@"analytics: logEvent\(ABundle.Statics, 2, \d+, ", online);
		Assert.True(File.Exists(Path.Combine(data, "daily_" + Day + "_android.unity3d")));

		// No server this time, so both pictures have to come from the files kept on disk.
		string s = Run(ToPackages + "screen; " + DailyTile + "screen", data);
		Assert.Contains("preview texture " + Day + "_preview", s);
		Assert.Contains("ChoosePlayScene/photo texture " + Day + " ", s);
		Assert.DoesNotContain("error on daily", s);

		// A fresh folder with no server has nothing on disk and nothing to download, hence the
		// offline icon and the error popup.
		string offline = Run(ToPackages + DailyTile + "click ChoosePlayScene OnClickStartPlay; wait 1; screen", Played());
		Assert.Contains("ChoosePlayScene/wifi sprite", offline);
		Assert.Contains("popups: ErrorPopup", offline);
	}

	[Fact]
	public void TheWalletSavesToPlayerPrefsAndTheCloudAndTheGameLoadsIt()
	{
		string data = Played();
		GameHost.Buy(data, "pack_castles");
		Wallet.GainGameMoney(30, "test");
		Wallet.Instance.Save();
		Wallet.Instance.SaveToPlaytomic();
		// Save writes the balance to PlayerPrefs and SaveToPlaytomic writes it to the cloud; both
		// must read 30.
		Assert.Equal(30, PlayerPrefs.GetInt("wallet_balance"));
		Assert.Equal(30, PlaytomicCloud.IntForKey("wallet_balance"));
		WalletInstance fromCloud = new WalletInstance(Context.UncleBill);
		// The fresh wallet replaces Wallet.Instance before it loads, so it is loaded from the
		// cloud alone and not from the old instance.
		Wallet.Instance = fromCloud;
		fromCloud.LoadFromPlaytomic();
		Assert.Equal(1, fromCloud.GetItemCount("pack_castles"));
		Assert.Equal(30, fromCloud.balance);                // the saved coins come back, and the loaded wallet saves
		Assert.True(fromCloud.Save());

		// The next launch reads the purchase saved on disk: Castles moves from the store to the
		// package list.
		string[] s = Screens(Run(ToPackages + "screen; click PackageScene OnClickStore; wait 1; screen", data));
		Assert.Contains("packageName text \"Castles\"", s[0]);
		Assert.DoesNotContain("Castles", s[1]);
	}

	[Fact]
	public void WithEveryPackBoughtTheStoreIsSoldOutAndTheListHasThemAll()
	{
		string data = Played();
		// Paid packs are those with an iap id; buying all of them empties the store.
		Data.Package[] paid = DataContainer<Data.Root>.Data.packages.Where(p => p.iap != null).ToArray();
		GameHost.Buy(data, paid.Select(p => p.iap).ToArray());
		string[] s = Screens(Run(ToPackages + "screen; click PackageScene OnClickStore; wait 1; screen", data));
		Assert.All(paid, p => Assert.Contains("\"" + p.display + "\"", s[0]));
		Assert.All(paid, p => Assert.DoesNotContain("\"" + p.display + "\"", s[1]));
		Assert.Contains("StoreScene/soldOut sprite", s[1]);
		Assert.Contains("StoreScene/title sprite", s[1]);
		// With nothing left to sell, the promoted pager is not shown.
		Assert.DoesNotContain("/pager/Recommend", s[1]);
	}

	[Fact]
	public void WalletRulesForInfiniteClampedAndUnknownItems()
	{
		// Starts the engine directly on a fresh folder instead of through Run, so the wallet rules
		// below are tested in isolation.
		EngineHost.Start(GameHost.NewDataFolder(), null, 1920, 1080, 420, 1, null);
		Platform.Init();
		WalletInstance w = Wallet.Instance;
		// A reward count of -1 makes the item unlimited, as the checks below show.
		ShopItem unlimited = new ShopItem { id = "u", rewards = new[] { new ShopItem.Package { itemId = "hint", count = -1 } } };
		ShopItem three = new ShopItem { id = "t", rewards = new[] { new ShopItem.Package { itemId = "hint", count = 3 } } };
		ShopItem coins = new ShopItem { id = "c", rewards = new[] { new ShopItem.Package { itemId = "coin", count = 50 } } };

		Assert.False(w.Use("nothing", 1, "test"));           // unknown item
		w.Gain(three, "test");
		// Asking for 5 of 3 held still succeeds and leaves 0, not -2.
		Assert.True(w.Use("hint", 5, "test"));               // more than held: clamped at 0
		Assert.Equal(0, w.GetItemCount("hint"));
		Assert.False(w.Use("hint", 1, "test"));              // none left
		w.Gain(unlimited, "test");
		w.Gain(three, "test");                               // an infinite item keeps its count
		Assert.True(w.Use("hint", 1, "test"));
		Assert.Equal(-1, w.GetItemCount("hint"));
		// Refunding a counted reward leaves an unlimited item at -1.
		w.Refund(three);
		Assert.Equal(-1, w.GetItemCount("hint"));
		w.Gain("key", 2, "test");
		w.Refund(new ShopItem { id = "k", rewards = new[] { new ShopItem.Package { itemId = "key", count = 5 } } });
		Assert.Equal(0, w.GetItemCount("key"));              // refund clamps items at 0
		w.Gain(coins, "test");
		// 50 coins gained, minus 20, leaves 30; refunding the 50 would go to -20 but stops at 0.
		w.GainGameMoney(-20, "test");
		Assert.Equal(30, w.balance);
		w.Refund(coins);
		Assert.Equal(0, w.balance);                          // and the balance at 0

		PlayerPrefs.SetString("wallet_inventory", "[\"gone\", 4]");
		WalletInstance loaded = new WalletInstance(Context.UncleBill);
		// Load reads the inventory string that was just written to PlayerPrefs.
		loaded.Load();
		Assert.Equal(0, loaded.GetItemCount("gone"));        // unknown saved ids are skipped
	}
}
