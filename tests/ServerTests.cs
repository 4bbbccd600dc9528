/*
 * Runs the game against a local server process started per test. StudioServerRun binds it to a
 * free loopback port and publishes its address in GAME_SERVER, which the boot reads. Disposing
 * unsets the variable, stops the server and boots a fresh offline world. ServerTests use it for
 * served game data, cloud saves moved between devices with separate data folders, the shop and
 * receipt checks. They count the request lines the server records, with VERSION in a pattern
 * matching any path segment. Waits go through Until, which runs engine frames while real time
 * passes so the server's replies can arrive between them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Belviro;
using Belviro.Core;
using HSecrets;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The studio's server stand-in (stubs/StudioServer) for a test, on a free port of 127.0.0.1. The
// boot scene's networking finds it through GAME_SERVER, as a run from the README would; disposing
// stops it and leaves the game offline again for the tests after.
public sealed class StudioServerRun : IDisposable
{
	/// <summary>
	/// The server's Address goes into GAME_SERVER, and tests read its Requests, which must be
	/// locked while read.
	/// </summary>
	public readonly StudioServer.Server Server;

	/// <summary>Serves the game data file given, else the bundled one.</summary>
	public StudioServerRun(string gameDataFile = null)
	{
		// Port 0 lets the system pick a free port; the probe is stopped at once so the server can
		// bind that port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Server = StudioServer.Server.Start(port, gameDataFile ?? World.RepoFile("src/Resources/GameData.json"));
		// Setting the variable before any boot lets the next Program.Boot find this server.
		Environment.SetEnvironmentVariable("GAME_SERVER", Server.Address);
	}

	/// <summary>
	/// A copy of the bundled game data with the values changed: each change is a row, a column
	/// and the new value.
	/// </summary>
	public static string GameData(params string[][] changes)
	{
		JObject data = JObject.Parse(File.ReadAllText(World.RepoFile("src/Resources/GameData.json")));
		foreach (string[] change in changes)
		{
			// Each change is stored as a JSON string value, for example the row Energy, column
			// EnergyStartAmount, value "130".
			data["Rows"][change[0]][change[1]] = change[2];
		}
		// A GUID in the name gives each call its own temporary file; the path is returned for the
		// constructor.
		string file = Path.Combine(Path.GetTempPath(), "hsecrets-gamedata-" + Guid.NewGuid().ToString("N") + ".json");
		File.WriteAllText(file, data.ToString());
		return file;
	}

	/// <summary>Runs frames until the condition holds, giving the server's answers real time to come.</summary>
	public static bool Until(Func<bool> condition, double seconds = 10)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!condition() && clock.Elapsed.TotalSeconds < seconds)
		{
			Engine.RunFrame();
			// The millisecond sleep lets real time pass between frames, so the server has time to
			// reply.
			Thread.Sleep(1);
		}
		// The condition is checked once more after the loop, so one met on the last frame still
		// counts as true.
		return condition();
	}

	public void Dispose()
	{
		// The variable is cleared before the fresh boot so that boot finds no server.
		Environment.SetEnvironmentVariable("GAME_SERVER", null);
		Server.Dispose();
		World.Fresh();
		Program.Boot();
		// The wait ends only once networking is set up and reports no network, leaving the next
		// test an offline game.
		Assert.True(Engine.RunUntil(() => SingletonManager.IsReady<SetupNetworking>() && !SetupNetworking.IsNetworkReady, 600));
	}
}

/// <summary>
/// Boots the game against a StudioServerRun and checks what the server receives and serves back.
/// </summary>
public class ServerTests
{
	// Game data that turns cloud save on, with a second between uploads.
	private static readonly string[][] CloudSave =
	{
		new[] { "ServerRequestSettings", "CloudSaveEnabled", "true" },
		new[] { "ServerRequestSettings", "SaveWaitIntervalBetweenSyncInSeconds", "1" },
	};

	// Boots the game on a new device (a data folder of its own) and waits for its save game.
	private static SaveGame BootDevice()
	{
		// Each call gets a fresh world and so a new device, with no prefs or save from earlier
		// boots.
		World.Fresh();
		Program.Boot();
		Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<SaveGameBehaviour>()));
		return SingletonManager.Get<SaveGameBehaviour>().Data;
	}

	// The game quits and starts again on the same device.
	private static void Restart()
	{
		PlayerPrefs.Save();
		Engine.Reset();
		SingletonManager.Clear();
		// No wait follows the boot, so callers choose what to wait for.
		Program.Boot();
	}

	// The requests of a service (VERSION for the game's version in the path).
	private static int Count(StudioServerRun run, string request)
	{
		// Regex.Escape leaves the letters of VERSION as they are, so it can be replaced
		// afterwards; the anchors make the pattern match a whole request line only.
		Regex pattern = new Regex("^" + Regex.Escape(request).Replace("VERSION", "[^/]+") + "$");
		lock (run.Server.Requests)
		{
			return run.Server.Requests.Count(pattern.IsMatch);
		}
	}

	private static bool Uploaded(StudioServerRun run, int uploads)
	{
		// Waits until at least that many save uploads have been recorded, using Until's default of
		// 10 seconds.
		return StudioServerRun.Until(() => Count(run, "POST /api/v1/savegame/VERSION/save") >= uploads);
	}

	[Fact]
	public void ServedGameDataReplacesTheBundledAndIsCachedForAnOfflineStart()
	{
		using (new StudioServerRun(StudioServerRun.GameData(new[] { "Energy", "EnergyStartAmount", "130" })))
		{
			World.Fresh();
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<SettingData>()));
			Assert.True(SetupNetworking.IsNetworkReady);
			// The server's time is taken up by the networking and stays within two seconds of the
			// local clock.
			Assert.InRange((SetupNetworking.ServerTimeUtcNow - DateTime.UtcNow).TotalSeconds, -2, 2);
			Assert.Equal(130, SingletonManager.Get<SettingData>().EnergyStartAmount);

			// With the variable cleared the restart is offline, yet the energy start of 130 comes
			// from the cache of the served data.
			Environment.SetEnvironmentVariable("GAME_SERVER", null);
			Restart();
			Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<SettingData>()));
			Assert.False(SetupNetworking.IsNetworkReady);
			Assert.Equal(130, SingletonManager.Get<SettingData>().EnergyStartAmount);
		}
	}

	[Fact]
	public void ASaveReachesTheServerAndComesBackOnAnotherDevice()
	{
		using (StudioServerRun run = new StudioServerRun(StudioServerRun.GameData(CloudSave)))
		{
			SaveGame save = BootDevice();
			Assert.True(SingletonManager.Get<SettingData>().IsCloudSaveEnabled);
			// One upload follows the boot, and the energy change causes a second.
			Assert.True(Uploaded(run, 1));
			save.DecreaseEnergy(10);
			Assert.True(Uploaded(run, 2));

			// A fresh device has no local save, so its 100 comes from the server: the start of 110
			// less the 10 spent.
			Assert.Equal(100, BootDevice().Energy);
		}
	}

	// A game past the tutorial (whose welcome back popup has been seen) on the map; the shop is
	// then a click away.
	private static SaveGame OnTheMap(int premiumCurrency)
	{
		SaveGame save = BootDevice();
		save.SetTutorialState(SaveGame.TutorialState.Finished);
		save.PremiumCurrency = premiumCurrency;
		// Marks the map's welcome screen as seen for version 1.0.0.
		PlayerPrefs.SetString("MapWelcomeScreenDisplayedForVersion", "1.0.0");
		// The store must be available before the shop is used, and the map must be in navigation
		// with the scene switch over before clicks reach it.
		Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "TitleScreenHD" && SingletonManager.Get<StoreManager>().IsAvailable));
		Program.Input("click OnPlayClicked");
		Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "Map" && UnityEngine.Object.FindObjectOfType<MapMediator>().IsInNavigationState() && !SingletonManager.Get<SceneManager>().IsSwitching()));
		return save;
	}

	private static string Label(string name)
	{
		// Unlike the label lookup in MenuTests, this one does not check whether the label is
		// enabled, and it returns the text or null.
		UILabel label = UnityEngine.Object.FindObjectsOfType<UILabel>().LastOrDefault(candidate => candidate.name == name && candidate.gameObject.activeInHierarchy);
		return label != null ? label.text : null;
	}

	private static string[] ShopItems()
	{
		// The names are sorted ordinally so the assertions do not depend on the order objects are
		// found in.
		return UnityEngine.Object.FindObjectsOfType<HSecrets.Shop.ShopItems.ShopItem>().Where(item => item.gameObject.activeInHierarchy).Select(item => item.name).OrderBy(name => name, StringComparer.Ordinal).ToArray();
	}

	private static string Text(string key)
	{
		return SingletonManager.Get<Belviro.Localisation.LocalisationBehaviour>().GetText(key);
	}

	[Fact]
	public void TheEnergyDisplaysShopSellsEnergyForPremiumCurrencyFromTheSave()
	{
		using (new StudioServerRun())
		{
			SaveGame save = OnTheMap(100);
			Program.Input("click MapEnergyDisplay");
			Program.Input("frames 2");
			Assert.Equal(new[] { "01_icon_energy", "02_icon_energy" }, ShopItems());

			Program.Input("click OnBuyItem 01_icon_energy");
			Program.Input("click OnOkButtonClicked");
			// The item costs 10 premium currency and adds 50 energy: 100 becomes 90 and 110
			// becomes 160.
			Assert.Equal(90, save.PremiumCurrency);
			Assert.Equal(160, save.Energy);
			Program.Input("click OnOkButtonClicked");
			// The second OK closes the confirmation popup, and the HUD label then shows the new
			// balance.
			Assert.Equal("90", Label("m_hudPremiumCurrencyLabel"));
			Assert.Null(UnityEngine.Object.FindObjectOfType<HSecrets.Shop.ShopPurchaseConfirmationPopup>());
		}
	}

	[Fact]
	public void APurchaseShortOfPremiumCurrencyIsRefusedAndLeadsToTheCurrencySection()
	{
		using (new StudioServerRun())
		{
			SaveGame save = OnTheMap(5);
			Program.Input("click MapEnergyDisplay");
			Program.Input("frames 2");
			Program.Input("click OnBuyItem 01_icon_energy");
			Program.Input("click OnOkButtonClicked");
			// With 5 currency the 10-currency item is refused: currency and energy stay at 5 and
			// 110.
			Assert.Equal(5, save.PremiumCurrency);
			Assert.Equal(110, save.Energy);

			// Confirming the refusal opens the shop's premium currency section, which shows one
			// item.
			Program.Input("click OnOkButtonClicked");
			Program.Input("frames 2");
			Assert.Equal(new[] { "05_icon_premiumCurrency" }, ShopItems());
		}
	}

	[Fact]
	public void TheCurrencyDisplaysShopSellsTheCataloguesItemButBillingFailsIt()
	{
		using (new StudioServerRun())
		{
			SaveGame save = OnTheMap(100);
			Program.Input("click MapPremiumCurrencyDisplay");
			Program.Input("frames 2");
			Assert.Equal(new[] { "05_icon_premiumCurrency" }, ShopItems());
			Assert.Equal("0.99", Label("m_realMoneyLabel"));

			Program.Input("click OnBuyItem");
			Program.Input("click OnOkButtonClicked");
			Program.Input("frames 2");
			// The failure message is the localised body with its placeholder filled or absent, and
			// the currency stays at 100.
			Assert.Equal(Text("IAP_PurchaseFailed_Body"), Label("m_messageLabel"));
			Assert.DoesNotContain("{0}", Label("m_messageLabel"));
			Assert.Equal(100, save.PremiumCurrency);
		}
	}

	[Fact]
	public void TheMenuTabsShopRestoresNothing()
	{
		using (new StudioServerRun())
		{
			SaveGame save = OnTheMap(100);
			Program.Input("click OnShopButtonClicked");
			Program.Input("click OnSectionButtonClicked Special");
			Program.Input("frames 2");
			Assert.Equal(new[] { "06_icon_removeAds", "0_GUI_restorePurchase" }, ShopItems());

			Program.Input("click OnBuyItem 0_GUI_restorePurchase");
			Program.Input("click OnYesButtonClicked");
			Program.Input("frames 3");
			Assert.Null(UnityEngine.Object.FindObjectOfType<HSecrets.Shop.ShopRestorePurchasesPopup>());
			// Restoring finds no purchase: the remove-ads count stays 0 and the save's flag stays
			// false.
			Assert.Equal(0, SingletonManager.Get<StoreManager>().GetPurchaseCountForItem("remove_ads"));
			Assert.False(save.AdvertDisableIAP);
			Assert.True(GameObject.Find("m_closeButton") != null);
		}
	}

	[Fact]
	public void AnOlderServedTableKeepsTheBundledOneAndCachesNothing()
	{
		// A served Version of "0" is older than the bundled table, so its 130 is ignored and
		// nothing is cached.
		using (new StudioServerRun(StudioServerRun.GameData(new[] { "Version", "Version", "0" }, new[] { "Energy", "EnergyStartAmount", "130" })))
		{
			World.Fresh();
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<SettingData>()));
			Assert.True(SetupNetworking.IsNetworkReady);
			Assert.Equal(110, SingletonManager.Get<SettingData>().EnergyStartAmount);
			Assert.False(PlayerPrefs.HasKey("CloudProvider_Data"));
		}
	}

	// The other device played offline and spent energy; its save was last changed the minutes
	// given before the cloud's.
	[Theory]
	[InlineData(10, 100)]   // the cloud's is newer: it replaces the local one
	[InlineData(0, 80)]     // the cloud's is older: the local one stays
	public void ACloudSaveReplacesTheLocalOneOnlyWhenNewer(int localMinutesOlder, int energy)
	{
		using (StudioServerRun run = new StudioServerRun(StudioServerRun.GameData(CloudSave)))
		{
			string server = run.Server.Address;
			Environment.SetEnvironmentVariable("GAME_SERVER", null);
			// Device A plays offline: energy goes from 110 to 80 in its own prefs only.
			BootDevice().DecreaseEnergy(30);

			Environment.SetEnvironmentVariable("GAME_SERVER", server);
			// The data path of device A is kept so the test can boot on it again later.
			string otherDevice = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
			SaveGame save = BootDevice();
			Assert.True(Uploaded(run, 1));
			save.DecreaseEnergy(10);
			// Device B's save reaches the server with energy 100, since it started at 110 and
			// spent 10.
			Assert.True(Uploaded(run, 2));

			PlayerPrefs.Save();
			Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", otherDevice);
			Engine.Reset();
			SingletonManager.Clear();
			// Device A's last change is set to that many minutes before now. At 10 minutes the
			// cloud's save from device B is newer and gives 100. At 0 device A's local save is
			// newer and its 80 stays.
			PlayerPrefs.SetString("PlayerPrefsProvider_LastModified", DateTime.UtcNow.AddMinutes(-localMinutesOlder).ToString("o"));
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<SaveGameBehaviour>()));
			Assert.Equal(energy, SingletonManager.Get<SaveGameBehaviour>().Data.Energy);
		}
	}

	[Fact]
	public void AReceiptTheServerJudgesInvalidGivesNoCurrency()
	{
		using (new StudioServerRun())
		{
			SaveGame save = BootDevice();
			StoreManager store = SingletonManager.Get<StoreManager>();
			Assert.True(StudioServerRun.Until(() => store.IsAvailable));
			string invalid = null;
			store.OnPurchaseCompleteWithReceiptValidationFailed += id => invalid = id;

			// The item is marked purchased with a receipt, and the server judges that receipt
			// invalid.
			Assert.True(Unibiller.TestOnlyMarkPurchased("premium_currency_100", "receipt"));
			Assert.True(StudioServerRun.Until(() => invalid != null));
			Assert.Equal("premium_currency_100", invalid);
			// The failure event reports the item's id and no currency is added, so the new game's
			// 100 stays.
			Assert.Equal(100, save.PremiumCurrency);
		}
	}
}
