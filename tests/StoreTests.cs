using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Belviro;
using Belviro.Core;
using Belviro.Network.Advertising.AdvertProvider;
using HSecrets;
using UnityEngine;
using Xunit;

// The store as the program joins it (Program.Boot). Offline the purchase server's catalogue is
// missing; online the studio's server stand-in hands it over and judges receipts. Billing answers
// unpaid; only Unibiller.TestOnlyMarkPurchased marks an item bought.
public class StoreTests
{
	// Boots the program (online when a server stand-in runs) and waits for the store.
	private static StoreManager Boot(bool advertsEnabled = false)
	{
		World.Fresh();
		if (advertsEnabled)
		{
			string data = File.ReadAllText(World.RepoFile("src/Resources/GameData.json"));
			data = Regex.Replace(data, "(\"Advertising\": \\{\\s*\"Enabled\": )\"false\"", "$1\"true\"");
			Resources.Register("GameData", new TextAsset(data));
			// Advert providers are set up only on Android and iOS.
			Application.platform = RuntimePlatform.Android;
		}
		Program.Boot();
		Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<StoreManager>() && SingletonManager.IsReady<SaveGameBehaviour>() && SingletonManager.IsReady<AdvertProviderManager>()));
		return SingletonManager.Get<StoreManager>();
	}

	private static List<string> Record(StoreManager store)
	{
		List<string> events = new List<string>();
		store.OnPurchaseFailed += id => events.Add("failed " + id);
		store.OnPurchaseCancelled += id => events.Add("cancelled " + id);
		store.OnPurchaseCompleteWithReceiptValidationSucceeded += id => events.Add("valid " + id);
		store.OnPurchaseCompleteWithReceiptValidationFailed += id => events.Add("invalid " + id);
		store.OnPurchaseCompleteWithReceiptValidationUnresolved += id => events.Add("unresolved " + id);
		store.OnPurchasesRestored += ok => events.Add("restored " + ok);
		return events;
	}

	[Fact]
	public void OfflineTheStoreIsReadyButRefusesEveryCall()
	{
		StoreManager store = Boot();
		List<string> events = Record(store);

		Assert.False(store.IsAvailable);
		Assert.False(store.IsItemAvailable("premium_currency_100"));
		Assert.Equal(string.Empty, store.GetItemPriceAsString("premium_currency_100"));
		Assert.False(store.AttemptToPurchaseItem("premium_currency_100"));
		Assert.False(store.RestorePurchasedItems());
		Assert.False(store.RevalidateAllUnresolvedReceipts());
		Engine.RunFrames(5);
		Assert.Empty(events);
	}

	[Fact]
	public void AReceiptWithoutVerdictStaysUnresolvedUntilTheRetryLimitFailsIt()
	{
		using (StudioServerRun run = new StudioServerRun())
		{
			StoreManager store = Boot();
			Assert.True(StudioServerRun.Until(() => store.IsAvailable));
			List<string> events = Record(store);
			// The server goes away after handing over the catalogue: no validation gets a verdict.
			run.Server.Dispose();

			Assert.True(Unibiller.TestOnlyMarkPurchased("premium_currency_100", "receipt"));
			Assert.True(StudioServerRun.Until(() => events.Count == 1));
			Assert.Equal("unresolved premium_currency_100", events[0]);
			Assert.True(store.HasUnvalidatedReceiptFor("premium_currency_100"));

			// The first try counts 1; each retry up to a count of the limit is still sent (and
			// again unresolved); the one after gives up at once as a failure.
			int limit = SingletonManager.Get<SettingData>().ReceiptValidationRetryLimit;
			for (int retry = 1; retry <= limit; ++retry)
			{
				Assert.True(store.AttemptToReValidatePurchase("premium_currency_100"));
				Assert.True(StudioServerRun.Until(() => events.Count == retry + 1));
				Assert.Equal("unresolved premium_currency_100", events[retry]);
			}
			Assert.True(store.AttemptToReValidatePurchase("premium_currency_100"));
			Assert.Equal("invalid premium_currency_100", events[limit + 1]);
			Assert.False(store.HasUnvalidatedReceiptFor("premium_currency_100"));

			// With no receipt left there is nothing to send: a failure again, and false.
			Assert.False(store.AttemptToReValidatePurchase("premium_currency_100"));
			Assert.Equal("invalid premium_currency_100", events[limit + 2]);
		}
	}

	[Fact]
	public void APurchaseWithNoReceiptFailsValidationAndAnItemOutsideTheCatalogueIsNotSold()
	{
		using (new StudioServerRun())
		{
			StoreManager store = Boot();
			Assert.True(StudioServerRun.Until(() => store.IsAvailable));
			List<string> events = Record(store);

			Assert.True(Unibiller.TestOnlyMarkPurchased("premium_currency_100"));
			Assert.Equal(new[] { "invalid premium_currency_100" }, events);
			Assert.False(store.AttemptToPurchaseItem("gold_1"));
		}
	}

	// After a round the advert check counts the round but no advert is watched, for the reason
	// the advert manager gives.
	[Theory]
	[InlineData(false, AdvertsAvailableEnum.ManagerDisabled)]
	[InlineData(true, AdvertsAvailableEnum.NoNetwork)]
	public void AfterAnOfflineRoundNoAdvertIsShown(bool enabled, AdvertsAvailableEnum reason)
	{
		Boot(enabled);
		Assert.True(StudioServerRun.Until(() => !SingletonManager.Get<SceneManager>().IsSwitching()));
		SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
		int rounds = saveGame.RoundsPlayedForAdverts;

		AdvertHelper.ShowAdvertIfEligible();

		Assert.Equal(rounds + 1, saveGame.RoundsPlayedForAdverts);
		Assert.Equal(0, saveGame.AdvertWatches);
		Assert.Equal(reason, SingletonManager.Get<AdvertProviderManager>().AreAdvertsAvailable(true));
	}
}
