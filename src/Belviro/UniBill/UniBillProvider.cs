/*
 * Connects the static Unibiller billing API to the app's StoreProviderBase interface. Initialise
 * attaches handlers to Unibiller's static events and starts CoroutineInitialise. That coroutine
 * waits for the networking, purchase server, localisation and settings singletons and reads a
 * timeout from settings. It then builds a JSON inventory from the server product list and stores
 * it in UnityResourceLoader.HackJsonBucket before calling Unibiller.Initialise, and waits up to
 * the timeout for OnBillerReady. OnBillerReady copies localised prices back to InAppPurchaseServer
 * and sets the two fields that gate purchases, restores and queries. Unibiller's purchase
 * callbacks are turned into the base class's Fire events, and each regained connection runs
 * initialisation again.
 */
using CoreBehaviour.SharedDllSourceCode.CoreBehaviour;
using HSecrets;
using HSecrets.Shop.ShopItems;
using Belviro.Core;
using Belviro.InAppPurchasing;
using Belviro.Localisation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Belviro.UniBill
{
	public class UniBillProvider : StoreProviderBase
	{
		private enum PurchaseState
		{
			PurchaseInactive = 0,
			PurchaseInProgress,
			PurchaseCompleted,
			PurchaseCancelled,
			PurchaseFailed
		}

		/// <summary>
		/// Set false at the start of every CoroutineInitialise run and true at the end of every
		/// OnBillerReady call, whether it succeeded or not. Together with m_unibillState it decides
		/// CanPurchaseProducts, and the timeout loop polls it.
		/// </summary>
		private bool m_initializationComplete;
		/// <summary>
		/// Last inventory JSON built by LoadProductList; it is an empty string when GetUniBillJson
		/// caught an exception.
		/// </summary>
		private string m_uniBillJson;
		
		/// <summary>
		/// How long CoroutineInitialise waits for OnBillerReady after starting Unibiller. It is
		/// replaced by the SettingData value only when that value is positive, so a setting of 0
		/// keeps the current value.
		/// </summary>
		private float m_waitTimeInSeconds = 10f;

		/// <summary>
		/// Kept so the connection handler is attached only once across reruns and can be detached
		/// in OnDestroy.
		/// </summary>
		private SetupNetworking m_setupNetworking;

		/// <summary>
		/// Set in the Unity inspector; when a key is left empty, GetUniBillJson leaves it out of
		/// the inventory.
		/// </summary>
		[SerializeField]
		private string m_googlePlayPublicKey;
		[SerializeField]
		private string m_iOsSKU;

		/// <summary>
		/// Starts as INITIALISE_ERROR so purchases are refused until OnBillerReady records a real
		/// state.
		/// </summary>
		private UnibillState m_unibillState = UnibillState.INITIALISE_ERROR;

		/// <summary>
		/// True only after OnBillerReady has run and stored SUCCESS; a timeout or an exception
		/// leaves it false.
		/// </summary>
		public override bool CanPurchaseProducts
		{
			get
			{
				return m_initializationComplete &&
					   m_unibillState == UnibillState.SUCCESS;
			}
		}

		protected override string ProviderName
		{
			get { return "UniBillProvider"; }
		}

		public override string ProviderUserId
		{
			get { return Unibiller.UserId; }
		}

		/// <summary>
		/// Unibiller's events are static and hold references to this component, so every handler
		/// attached in Initialise and CoroutineInitialise is removed here.
		/// </summary>
		private void OnDestroy()
		{
			if (m_setupNetworking != null)
			{
				m_setupNetworking.OnConnectionStateChanged -= SetupNetworkingOnOnConnectionStateChanged;
				m_setupNetworking = null;
			}

			Unibiller.onBillerReady -= OnBillerReady;
			Unibiller.onPurchaseCancelled -= OnPurchaseCancelledHandler;
			Unibiller.onPurchaseFailed -= OnPurchaseFailedHandler;
			Unibiller.onPurchaseCompleteEvent -= OnPurchaseCompleteHandler;
			Unibiller.onPurchaseRefunded -= OnPurchaseRefundedHandler;
			Unibiller.onTransactionsRestored -= OnTransactionsRestored;
		}

		/// <summary>
		/// The handlers are attached before the coroutine starts, so an onBillerReady raised during
		/// Unibiller.Initialise inside the coroutine is received.
		/// </summary>
		public override void Initialise(SingletonBehaviour.WaitingFor waitingFor)
		{
			base.Initialise(waitingFor);

			Unibiller.onBillerReady += OnBillerReady;
			Unibiller.onPurchaseCancelled += OnPurchaseCancelledHandler;
			Unibiller.onPurchaseFailed += OnPurchaseFailedHandler;
			Unibiller.onPurchaseCompleteEvent += OnPurchaseCompleteHandler;
			Unibiller.onPurchaseRefunded += OnPurchaseRefundedHandler;
			Unibiller.onTransactionsRestored += OnTransactionsRestored;

			StartCoroutine(CoroutineInitialise());
		}

		/// <summary>
		/// The return value says whether the request was issued, not whether it worked; the outcome
		/// arrives later through OnTransactionsRestored.
		/// </summary>
		public override bool RestorePurchasedItems()
		{
			if (!AbleToProcessPurchases())
			{
				Logging.LogError("UniBillProvider: Not able to process purchases");
				return false;
			}

			Unibiller.restoreTransactions();
			return true;
		}

		/// <summary>
		/// True means only that the purchase was started; the result comes back later through the
		/// complete, cancelled or failed handler. False when initialisation has not succeeded or
		/// the id is not in Unibiller's inventory.
		/// </summary>
		public override bool ConductPurchase(string purchaseId)
		{
			if (!AbleToProcessPurchases())
			{
				Logging.LogError("UniBillProvider: Not able to process purchases");
				return false;
			}

			var pi = Unibiller.GetPurchasableItemById(purchaseId);
			if (pi == null)
			{
				Logging.LogError("UniBillProvider: Failed to find item " + purchaseId);
				return false;
			}

			Unibiller.initiatePurchase(pi, string.Empty);
			return true;
		}

		/// <summary>
		/// Returns 0 for an item never bought, for an unknown id and while not ready alike.
		/// </summary>
		public override int GetPurchaseCount(string purchaseId)
		{
			if (AbleToProcessPurchases())
			{
				var pi = Unibiller.GetPurchasableItemById(purchaseId);
				if (pi != null)
				{
					return Unibiller.GetPurchaseCount(pi);
				}
			}

			return 0;
		}

		/// <summary>
		/// Maps Unibiller's global PurchaseType onto the app's enum of the same name, case by case;
		/// an unknown id, an unready provider or an unmapped value gives Invalid.
		/// </summary>
		public override Belviro.InAppPurchasing.PurchaseType GetPurchaseTypeForItem(string productId)
		{
			if (AbleToProcessPurchases())
			{
				var pi = Unibiller.GetPurchasableItemById(productId);
				if (pi != null)
				{
					switch (pi.PurchaseType)
					{
						case global::PurchaseType.Consumable:
							return Belviro.InAppPurchasing.PurchaseType.Consumable;
						case global::PurchaseType.NonConsumable:
							return Belviro.InAppPurchasing.PurchaseType.NonConsumable;
						case global::PurchaseType.Subscription:
							return Belviro.InAppPurchasing.PurchaseType.Subscription;
						default:
							return Belviro.InAppPurchasing.PurchaseType.Invalid;
					}
				}
			}

			return Belviro.InAppPurchasing.PurchaseType.Invalid;
		}

		/// <summary>
		/// Runs from Unibiller's onBillerReady event and is also called directly by
		/// CoroutineInitialise: when the biller was already initialised, when Initialise throws,
		/// and on timeout. Any state other than INITIALISE_ERROR pushes each item's localised price
		/// into InAppPurchaseServer. m_initializationComplete is set after the try block on every
		/// path, and this ends CoroutineInitialise's wait loop.
		/// </summary>
		private void OnBillerReady(UnibillState state)
		{
			try
			{
				Logging.Log("UniBillProvider:onBillerReady:" + state);

				if (state != UnibillState.INITIALISE_ERROR)
				{
					var iap = SingletonManager.Get<InAppPurchaseServer>();

					foreach (PurchasableItem item in Unibiller.AllPurchasableItems)
					{
						Logging.Log("UniBillProvider: onBillerReady: updating price for " + item.Id + " with " +
									item.localizedPriceString);
						iap.UpdateProductPriceString(item.Id, item.localizedPriceString);
					}
				}

				// Stored after the price loop, so a throw partway through leaves the catch's error
				// state instead of the reported state.
				m_unibillState = state;
			}
			catch (Exception ex)
			{
				Logging.LogError("RsUniBillInterface : OnBillerReady Exception: " + ex);
				m_unibillState = UnibillState.INITIALISE_ERROR;
			}

			m_initializationComplete = true;
		}

		private void OnTransactionsRestored(bool success)
		{
			Logging.Log("UniBillProvider:Transactions restored.");
			FireOnPurchasesRestored(success);
		}

		/// <summary>
		/// The inner try reports FireOnPurchaseFailed for the item when logging, reading the
		/// receipt or a Fire call throws. The outer try only logs failures that come before the
		/// item is known or that happen inside the inner catch.
		/// </summary>
		private void OnPurchaseCompleteHandler(PurchaseEvent purchaseEvent)
		{
			try
			{
				var item = purchaseEvent.PurchasedItem;

				try
				{
					Logging.Log(string.Format("UniBillProvider: Purchase OK: {0} ({1}) has now been purchased {2} times.",
						item.name,
						item.Id,
						Unibiller.GetPurchaseCount(item)));
						
					string receipt = purchaseEvent.Receipt;

					// A null or empty receipt goes to its own event, which carries only the item
					// id and no user id.
					if (string.IsNullOrEmpty(receipt))
					{
						Logging.LogWarning("UniBillProvider:Purchase complete: " + item.Id + " BUT NO RECEIPT");
						FireOnPurchaseCompleteWithNoReceipt(item.Id);
					}
					else
					{
						// Falls back to an empty string rather than null when Unibiller has no
						// user id.
						string userId = string.Empty;

						if (!string.IsNullOrEmpty(Unibiller.UserId))
						{
							userId = Unibiller.UserId;
						}

						FireOnPurchaseCompleteWithReceipt(userId, item.Id, receipt);
					}
				}
				catch (Exception ex)
				{
					Logging.LogError("RsUniBillInterface : OnPurchaseCompleteHandler Error: " + ex);
					FireOnPurchaseFailed(item.Id);
				}
			}
			catch (Exception ex)
			{
				Logging.LogError("RsUniBillInterface : OnPurchaseCompleteHandler Exception: " + ex);
			}
		}

		private void OnPurchaseCancelledHandler(PurchasableItem item)
		{
			try
			{
				Logging.LogWarning("UniBillProvider:Purchase cancelled: " + item.Id);
				// Exceptions are logged here and not rethrown, so they do not escape into
				// Unibiller's event invocation.
				FireOnPurchaseCancelled(item.Id);
			}
			catch (Exception ex)
			{
				Logging.LogError("UniBillProvider:OnPurchaseCancelledHandler: exception: " + ex);
			}
		}

		private void OnPurchaseFailedHandler(PurchasableItem item)
		{
			try
			{
				Logging.LogWarning("UniBillProvider:Purchase failed: " + item.Id);
				FireOnPurchaseFailed(item.Id);
			}
			catch (Exception ex)
			{
				Logging.LogError("RsUniBillInterface : OnPurchaseFailedHandler Exception: " + ex);
			}
		}

		/// <summary>
		/// A refund is only logged; no base-class event is raised for it.
		/// </summary>
		private void OnPurchaseRefundedHandler(PurchasableItem item)
		{
			try
			{
				Logging.Log("UniBillProvider:Purchase Refunded: " + item.Id);
			}
			catch (Exception ex)
			{
				Logging.LogError("RsUniBillInterface : OnPurchaseFailedHandler Exception: " + ex);
			}
		}

		private IEnumerator WaitForGameDataAndGetTimeoutSettings()
		{
			//This hack is here to ensure the SettingData Awake function
			//does not get called before the Game Data has been loaded 
			//with the filename - SettingData
			yield return new WaitForSeconds(1);

			while (!SingletonManager.IsReady<SettingData>())
			{
				yield return null;
			}

			var settings = SingletonManager.Get<SettingData>();

			// A value of zero or below keeps the current value, which on the first run is the
			// 10-second default.
			if (settings.UniBillInitialiseWaitTimeInSeconds > 0f)
			{
				m_waitTimeInSeconds = settings.UniBillInitialiseWaitTimeInSeconds;
			}

			Logging.Log("UniBillProvider: m_waitTimeInSeconds = " + m_waitTimeInSeconds);
		}

		/// <summary>
		/// Runs from Initialise and again on each reconnection. Each dependency is recorded in
		/// WaitingFor and then polled once per frame, in a fixed order. IsReady is set at the end
		/// on every path, including offline, a failed product list or a timeout, so this singleton
		/// being ready means only that the attempt finished; CanPurchaseProducts tells whether
		/// purchases work.
		/// </summary>
		private IEnumerator CoroutineInitialise()
		{
			// Reset so that a rerun after reconnection makes CanPurchaseProducts false until a new
			// OnBillerReady arrives.
			m_initializationComplete = false;
			Logging.Log("UniBillProvider: Initialization started");

			WaitingFor.SetIsWaitingFor<SetupNetworking>();

			// Wait for the networking to be ready.
			while (!SingletonManager.IsReady<SetupNetworking>())
			{
				yield return null;
			}

			WaitingFor.SetIsWaitingFor<InAppPurchaseServer>();

			// Wait for the In App Purchasing Server
			while (!SingletonManager.IsReady<InAppPurchaseServer>())
			{
				yield return null;
			}

			WaitingFor.SetIsWaitingFor<LocalisationBehaviour>();

			// Wait for the Localisation
			while (!SingletonManager.IsReady<LocalisationBehaviour>())
			{
				yield return null;
			}

			WaitingFor.SetIsWaitingFor<SettingData>();

			// Wait for Game Settings to be ready
			while (!SingletonManager.IsReady<SettingData>())
			{
				yield return null;
			}

			// The nested coroutine waits at least one more second and may replace
			// m_waitTimeInSeconds before the timeout loop below reads it.
			yield return StartCoroutine(WaitForGameDataAndGetTimeoutSettings());

			// The check keeps reruns from attaching the connection handler a second time.
			if (m_setupNetworking == null)
			{
				m_setupNetworking = SingletonManager.Get<SetupNetworking>();
				m_setupNetworking.OnConnectionStateChanged += SetupNetworkingOnOnConnectionStateChanged;
			}

			// When offline, the coroutine goes straight to IsReady with m_initializationComplete
			// still false, and a later connection event runs it again.
			if (SetupNetworking.IsNetworkReady)
			{
				var iapServer = SingletonManager.Get<InAppPurchaseServer>();

				if (iapServer != null)
				{
					// Wait for list to be downloaded
					while (iapServer.ProductListState == ProductListState.Downloading)
					{
						yield return null;
					}

					// False when the server list is not in the Downloaded state, for example after
					// a failed download, or when the JSON came out empty.
					var loaded = LoadProductList();

					if (loaded)
					{
						try
						{
							// A biller that was initialised on an earlier run is not started
							// again; calling OnBillerReady with SUCCESS refreshes the prices and
							// the flags instead.
							if (!Unibiller.Initialised)
							{
								// The result arrives through the onBillerReady event, possibly on
								// a later frame, and the loop below waits for it.
								Unibiller.Initialise(null);
							}
							else
							{
								OnBillerReady(UnibillState.SUCCESS);
							}

						}
						catch (Exception ex)
						{
							Logging.LogError("UniBillProvider: Initialise failed: " + ex);
							// An exception is recorded as an error at once; this also marks
							// initialisation complete, so the wait loop exits on its first check.
							OnBillerReady(UnibillState.INITIALISE_ERROR);
						}

						// With the default of 10, a biller that has not reported once more than 10
						// seconds of Time.time have passed is recorded as INITIALISE_ERROR.
						float startedToWait = Time.time;

						while (!m_initializationComplete)
						{
							var waitedForSeconds = Time.time - startedToWait;

							if (waitedForSeconds > m_waitTimeInSeconds)
							{
								Logging.LogError("UniBillProvider: Initialise timed out");
								// The event handler stays attached, so if Unibiller reports later,
								// OnBillerReady runs again and overwrites this error state.
								OnBillerReady(UnibillState.INITIALISE_ERROR);
								break;
							}

							yield return null;
						}
					}
					else
					{
						Logging.LogError("UniBillProvider: LoadProductList failed");
					}
				}
			}

#pragma warning disable 162

			IsReady = true;
			Logging.Log("UniBillProvider: Initialization complete");

#pragma warning restore 162
		}

		/// <summary>
		/// Only a change to connected acts; each true value starts another CoroutineInitialise, and
		/// losing the connection changes nothing.
		/// </summary>
		private void SetupNetworkingOnOnConnectionStateChanged(bool hasConnection)
		{
			if (hasConnection)
			{
				StartCoroutine(CoroutineInitialise());
			}
		}

		/// <summary>
		/// Each condition is asserted on its own so the message names it, and then the same
		/// combined test as CanPurchaseProducts is returned.
		/// </summary>
		private bool AbleToProcessPurchases()
		{
			string msg = "UniBillProvider: UniBill hasn't completed initialisation!";
			DebugUtils.Assert(m_initializationComplete, msg);

			string msg2 = "UniBillProvider: UniBill didn't Initialise!";
			DebugUtils.Assert(m_unibillState == UnibillState.SUCCESS, msg2);

			return CanPurchaseProducts;
		}

		private bool LoadProductList()
		{
			try
			{
				Logging.Log("UniBillProvider: LoadProductList");

				var iapServer = SingletonManager.Get<InAppPurchaseServer>();

				if (iapServer == null)
				{
					Logging.LogError("UniBillProvider: LoadProductList: Product list not downloaded from server");
					return false;
				}

				if (iapServer.ProductListState != ProductListState.Downloaded)
				{
					Logging.LogError("UniBillProvider: LoadProductList: Product list not downloaded from server");
					return false;
				}
				
				bool useSandbox = iapServer.UseSandbox;

				// The result is also kept in m_uniBillJson; the sandbox flag comes from the
				// purchase server and is passed on as the Amazon sandbox setting.
				m_uniBillJson = GetUniBillJson(m_iOsSKU, m_googlePlayPublicKey, useSandbox);

				// Stored in the static field before CoroutineInitialise calls
				// Unibiller.Initialise, which relies on this order.
				Uniject.Impl.UnityResourceLoader.HackJsonBucket = m_uniBillJson;

				// An empty string means GetUniBillJson caught an exception and logged it.
				return !string.IsNullOrEmpty(m_uniBillJson);
			}
			catch (Exception ex)
			{
				Logging.LogError("UniBillProvider: LoadProductList: Exception " + ex);
			}

			return false;
		}

		/// <summary>
		/// Builds the same kind of inventory as XML, with a fixed en-US locale, Apple price tier 1
		/// and the sandbox flag written as True or False. Any exception is logged and gives an
		/// empty string.
		/// </summary>
		private string GetUniBillXml(string iOSSKU, string googlePlayPublicKey, bool useAmazonSandbox)
		{
			try
			{
				var iapServer = SingletonManager.Get<InAppPurchaseServer>();
				string currencyCode = iapServer.SelectCurrencyCode();

				var xml = new StringBuilder();

				// Kindle devices switch Android billing to Amazon; every other device uses Google
				// Play.
				string androidBillingPlatform = "GooglePlay";
				ProviderDevices device = ProviderDevicesHelper.GetDevice();
				if (device == ProviderDevices.Android_Kindle)
				{
					androidBillingPlatform = "AmazonAppstore";
				}

				xml.Append("<?xml version=\"1.0\"?><inventory>");

				if (!String.IsNullOrEmpty(iOSSKU))
				{
					xml.AppendFormat("<iOSSKU>{0}</iOSSKU>", iOSSKU);
				}

				if (!String.IsNullOrEmpty(androidBillingPlatform))
				{
					xml.AppendFormat("<androidBillingPlatform>{0}</androidBillingPlatform>", androidBillingPlatform);
				}

				if (!String.IsNullOrEmpty(googlePlayPublicKey))
				{
					xml.AppendFormat("<GooglePlayPublicKey>{0}</GooglePlayPublicKey>", googlePlayPublicKey);
				}

				xml.AppendFormat("<useAmazonSandbox>{0}</useAmazonSandbox>", useAmazonSandbox);
				xml.Append("<UseWP8MockingFramework>false</UseWP8MockingFramework>");

				// Writes one item element per product, using the same store-specific id for Google
				// Play, Apple and Amazon and the price in the selected currency code.
				iapServer.IterateProducts(product =>
				{
					var price = iapServer.GetPrice(product, currencyCode);
					string defaultLocale = "en-US";

					xml.AppendFormat("<item id=\"{0}\" purchaseType=\"{1}\">",
						product.Name,
						product.PurchaseType);
					xml.AppendFormat("<name>{0}</name>",
						product.NamedText_Title);
					xml.AppendFormat("<description>{0}</description>",
						product.NamedText_Description);
					xml.Append("<platforms>");
					xml.Append("<GooglePlay>");
					xml.AppendFormat("<GooglePlay.Id>{0}</GooglePlay.Id>",
						product.StoreSpecificProductId);
					xml.AppendFormat("<priceInLocalCurrency>{0}</priceInLocalCurrency><defaultLocale>{1}</defaultLocale>",
						price,
						defaultLocale);
					xml.Append("</GooglePlay>");
					xml.Append("<AppleAppStore>");
					xml.Append("<appleAppStorePriceTier>1</appleAppStorePriceTier>");
					xml.AppendFormat("<AppleAppStore.Id>{0}</AppleAppStore.Id>",
						product.StoreSpecificProductId);
					xml.AppendFormat("<defaultLocale>{0}</defaultLocale>",
						defaultLocale);
					xml.Append("</AppleAppStore>");
					xml.Append("<AmazonAppstore>");
					xml.AppendFormat("<AmazonAppstore.Id>{0}</AmazonAppstore.Id>",
						product.StoreSpecificProductId);
					xml.Append("</AmazonAppstore>");
					xml.Append("<MacAppStore />");
					xml.Append("<WindowsPhone8 />");
					xml.Append("</platforms>");
					xml.Append("</item>");
				});

				xml.Append("<currencies />");
				xml.Append("</inventory>");
				
				return xml.ToString();
			}
			catch (Exception e)
			{
				Logging.LogError("GetUniBillXml error: " + e, this);
			}

			return string.Empty;
		}

		/// <summary>
		/// Builds the inventory as nested string-keyed dictionaries and serialises them with
		/// JSONSerialiserAlternative. Flags are stored as strings, not booleans. Names and
		/// descriptions are localised and the locale is the current one. Any exception is logged
		/// and returns an empty string, which LoadProductList treats as a failure.
		/// </summary>
		private string GetUniBillJson(string iOSSKU, string googlePlayPublicKey, bool useAmazonSandbox)
		{
			try
			{
				var iapServer = SingletonManager.Get<InAppPurchaseServer>();
				string currencyCode = iapServer.SelectCurrencyCode();
				var localisation = SingletonManager.Get<LocalisationBehaviour>();
				var settingData = SingletonManager.Get<SettingData>();

				var result = new Dictionary<string, object>();

				string androidBillingPlatform = "GooglePlay";
				ProviderDevices device = ProviderDevicesHelper.GetDevice();
				if (device == ProviderDevices.Android_Kindle)
				{
					androidBillingPlatform = "AmazonAppstore";
				}

				// Always present, with an empty value.
				result.Add("macAppStoreSKU", string.Empty);

				if (!String.IsNullOrEmpty(iOSSKU))
				{
					result.Add("iOSSKU", iOSSKU);
				}

				if (!String.IsNullOrEmpty(androidBillingPlatform))
				{
					result.Add("androidBillingPlatform", androidBillingPlatform);
				}

				if (!String.IsNullOrEmpty(googlePlayPublicKey))
				{
					result.Add("GooglePlayPublicKey", googlePlayPublicKey);
				}

				// bool.ToString gives the capitalised text True or False.
				result.Add("useAmazonSandbox", useAmazonSandbox.ToString());
				
				result.Add("UseWP8MockingFramework", "false");
				result.Add("useHostedConfig", "false");
				result.Add("hostedConfigUrl", "false");
				result.Add("UseWin8_1Sandbox", "false");

				result.Add("unibillAnalyticsAppId", string.Empty);
				result.Add("unibillAnalyticsAppSecret", string.Empty);

				var productsRoot = new Dictionary<string, object>();
				// The root is added while still empty; the products added inside the loop go into
				// this same dictionary instance.
				result.Add("purchasableItems", productsRoot);

				iapServer.IterateProducts(product =>
				{
					var price = iapServer.GetPrice(product, currencyCode);
					string defaultLocale = localisation.CurrentLocaleString;

					var purchaseItemRoot = new Dictionary<string, object>();
					// Keyed by product.Name. If two products share a Name, Dictionary.Add throws,
					// and the whole method then returns an empty string.
					productsRoot.Add(product.Name, purchaseItemRoot);

					purchaseItemRoot.Add("@id", product.Name);
					// By name: Unibill's own PurchaseType numbers differ from the framework's.
					purchaseItemRoot.Add("@purchaseType", product.PurchaseType.ToString());
					purchaseItemRoot.Add("name", localisation.GetText(product.NamedText_Title));

					// Taken from the matching SettingData shop item, or 0 when there is none, and
					// passed as the format argument for the localised description.
					int numberOfItems = 0;

					ShopItemData shopItemData = settingData.FindShopItem(product.Name);
					if (shopItemData != null)
					{
						numberOfItems = shopItemData.NumberOfItems;
					}
					
					purchaseItemRoot.Add("description", 
						localisation.GetFormattedText(product.NamedText_Description, numberOfItems));

					var platforms = new Dictionary<string, object>();
					purchaseItemRoot.Add("platforms", platforms);

					var googlePlay = new Dictionary<string, object>();
					platforms.Add("GooglePlay", googlePlay);
					googlePlay.Add("GooglePlay.Id", product.StoreSpecificProductId);
					googlePlay.Add("priceInLocalCurrency", price);
					googlePlay.Add("defaultLocale", defaultLocale);

					var appleAppStore = new Dictionary<string, object>();
					platforms.Add("AppleAppStore", appleAppStore);
					// The tier comes from the product's price details, unlike the XML version,
					// which always writes tier 1.
					appleAppStore.Add("appleAppStorePriceTier", product.PriceDetails.AppleAppStorePriceTier);
					appleAppStore.Add("AppleAppStore.Id", product.StoreSpecificProductId);
					appleAppStore.Add("defaultLocale", defaultLocale);
					appleAppStore.Add("screenshotPath", string.Empty);

					var amazonAppStore = new Dictionary<string, object>();
					platforms.Add("AmazonAppstore", amazonAppStore);
					amazonAppStore.Add("AmazonAppstore.Id", product.StoreSpecificProductId);

					// One empty dictionary instance is shared under four platform keys, so each is
					// serialised as an empty object, and any entry added to it would appear under
					// all four.
					var tmpPlatform = new Dictionary<string, object>();
					platforms.Add("MacAppStore", tmpPlatform);
					platforms.Add("WindowsPhone8", tmpPlatform);
					platforms.Add("Windows8_1", tmpPlatform);
					platforms.Add("UnityEditor", tmpPlatform);
				});
				
				// Written as an empty object.
				var currenciesRoot = new Dictionary<string, object>();
				result.Add("currencies", currenciesRoot);

				string json = JSONSerialiserAlternative.AsString(result);
				return json;
			}
			catch (Exception e)
			{
				Logging.LogError("GetUniBillJson error: " + e);
			}

			return string.Empty;
		}
	}
}
