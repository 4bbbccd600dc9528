using System;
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
// missing. Online, a small purchase server on 127.0.0.1 hands over a catalogue and answers nothing
// else (404), so the game counts as online but a receipt's validation gets no verdict. Billing
// answers unpaid; only Unibiller.TestOnlyMarkPurchased marks an item bought.
public class StoreTests
{
	private const string Catalogue = "{\"Products\":[" +
		"{\"Name\":\"energy_50\",\"PurchaseType\":1,\"NamedText_Title\":\"STORE_Item_Energy50_Title\",\"NamedText_Description\":\"STORE_Item_Energy_Description\",\"StoreSpecificProductId\":\"com.test.energy_50\",\"PriceDetails\":{\"AppleAppStorePriceTier\":1,\"Prices\":{\"USD\":0.99}}}," +
		"{\"Name\":\"energy_200\",\"PurchaseType\":1,\"NamedText_Title\":\"STORE_Item_Energy200_Title\",\"NamedText_Description\":\"STORE_Item_Energy_Description\",\"StoreSpecificProductId\":\"\",\"PriceDetails\":{\"AppleAppStorePriceTier\":2,\"Prices\":{\"USD\":2.99}}}]}";

	// The purchase server: it hands over the catalogue and answers nothing else.
	private static TestServer PurchaseServer()
	{
		return new TestServer(request => request.Url.AbsolutePath.EndsWith("/products") ? Catalogue : null);
	}

	// Boots the program; with a server, the boot scene's networking gets its address first.
	private static StoreManager Boot(TestServer server, bool advertsEnabled = false)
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
		if (server != null)
		{
			server.PointNetworkingHere();
		}
		Assert.True(Until(() => SingletonManager.IsReady<StoreManager>() && SingletonManager.IsReady<SaveGameBehaviour>() && SingletonManager.IsReady<AdvertProviderManager>()));
		return SingletonManager.Get<StoreManager>();
	}

	// Runs frames until the condition holds, letting the HTTP answers (real time) arrive meanwhile.
	private static bool Until(Func<bool> condition)
	{
		for (int frame = 0; frame < 2000; ++frame)
		{
			if (condition())
			{
				return true;
			}
			Engine.RunFrame();
			System.Threading.Thread.Sleep(1);
		}
		return condition();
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
		StoreManager store = Boot(null);
		List<string> events = Record(store);

		Assert.False(store.IsAvailable);
		Assert.False(store.HasProductList);
		Assert.False(store.IsItemAvailable("energy_50"));
		Assert.Equal(string.Empty, store.GetItemPriceAsString("energy_50"));
		Assert.Equal(Belviro.InAppPurchasing.PurchaseType.Invalid, store.GetPurchaseTypeForItem("energy_50"));
		Assert.False(store.AttemptToPurchaseItem("energy_50"));
		Assert.False(store.RestorePurchasedItems());
		Assert.False(store.RevalidateAllUnresolvedReceipts());
		Engine.RunFrames(5);
		Assert.Empty(events);
	}

	[Fact]
	public void WithTheCatalogueOnlyItsStoreItemsSellAndBillingFailsThePurchase()
	{
		using (TestServer server = PurchaseServer())
		{
			StoreManager store = Boot(server);
			List<string> events = Record(store);
			Assert.True(store.IsAvailable);
			Assert.True(store.HasProductList);

			// The price is the store's string; a product with no store id, or none in the list, is not sold.
			Assert.Equal("0.99", store.GetItemPriceAsString("energy_50"));
			Assert.Equal(Belviro.InAppPurchasing.PurchaseType.Consumable, store.GetPurchaseTypeForItem("energy_50"));
			Assert.False(store.IsItemAvailable("energy_200"));
			Assert.False(store.AttemptToPurchaseItem("energy_200"));
			Assert.False(store.AttemptToPurchaseItem("gold_1"));

			int bought = store.GetPurchaseCountForItem("energy_50");
			Assert.True(store.AttemptToPurchaseItem("energy_50"));
			Assert.Empty(events);
			Engine.RunFrames(2);
			Assert.Equal(new[] { "failed energy_50" }, events);
			Assert.Equal(bought, store.GetPurchaseCountForItem("energy_50"));
			Assert.False(store.HasUnvalidatedReceiptFor("energy_50"));
		}
	}

	[Fact]
	public void AReceiptWithoutVerdictStaysUnresolvedUntilTheRetryLimitFailsIt()
	{
		using (TestServer server = PurchaseServer())
		{
			StoreManager store = Boot(server);
			List<string> events = Record(store);
			int bought = store.GetPurchaseCountForItem("energy_50");

			Assert.True(Unibiller.TestOnlyMarkPurchased("energy_50", "receipt"));
			Assert.Equal(bought + 1, store.GetPurchaseCountForItem("energy_50"));
			Assert.True(Until(() => events.Count == 1));
			Assert.Equal("unresolved energy_50", events[0]);
			Assert.True(store.HasUnvalidatedReceiptFor("energy_50"));

			// The first try counts 1; each retry up to a count of the limit is still sent (and
			// again unresolved); the one after gives up at once as a failure.
			int limit = SingletonManager.Get<SettingData>().ReceiptValidationRetryLimit;
			for (int retry = 1; retry <= limit; ++retry)
			{
				Assert.True(store.AttemptToReValidatePurchase("energy_50"));
				Assert.True(Until(() => events.Count == retry + 1));
				Assert.Equal("unresolved energy_50", events[retry]);
			}
			Assert.True(store.AttemptToReValidatePurchase("energy_50"));
			Assert.Equal("invalid energy_50", events[limit + 1]);
			Assert.False(store.HasUnvalidatedReceiptFor("energy_50"));

			// With no receipt left there is nothing to send: a failure again, and false.
			Assert.False(store.AttemptToReValidatePurchase("energy_50"));
			Assert.Equal("invalid energy_50", events[limit + 2]);
		}
	}

	[Fact]
	public void APurchaseWithNoReceiptFailsValidationAndARestoreFindsNothing()
	{
		using (TestServer server = PurchaseServer())
		{
			StoreManager store = Boot(server);
			List<string> events = Record(store);

			Assert.True(Unibiller.TestOnlyMarkPurchased("energy_50"));
			Assert.Equal(new[] { "invalid energy_50" }, events);

			Assert.True(store.RestorePurchasedItems());
			Engine.RunFrames(2);
			Assert.Equal(new[] { "invalid energy_50", "restored False" }, events);
			Assert.False(store.HasUnvalidatedReceiptFor("energy_50"));
		}
	}

	// After a round the advert check counts the round but no advert is watched, for the reason
	// the advert manager gives.
	[Theory]
	[InlineData(false, false, AdvertsAvailableEnum.ManagerDisabled)]
	[InlineData(true, false, AdvertsAvailableEnum.NoNetwork)]
	[InlineData(true, true, AdvertsAvailableEnum.Unavailable)]
	public void AfterARoundNoAdvertIsShown(bool enabled, bool online, AdvertsAvailableEnum reason)
	{
		using (TestServer server = PurchaseServer())
		{
			Boot(online ? server : null, enabled);
			Assert.True(Until(() => !SingletonManager.Get<SceneManager>().IsSwitching()));
			SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
			int rounds = saveGame.RoundsPlayedForAdverts;

			AdvertHelper.ShowAdvertIfEligible();

			Assert.Equal(rounds + 1, saveGame.RoundsPlayedForAdverts);
			Assert.Equal(0, saveGame.AdvertWatches);
			Assert.Equal(reason, SingletonManager.Get<AdvertProviderManager>().AreAdvertsAvailable(true));
		}
	}
}
