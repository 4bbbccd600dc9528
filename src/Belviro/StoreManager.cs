/*
 * Wraps one in-app purchasing store provider and gives the rest of the game a single place to
 * check availability, read product details, buy, restore, and validate receipts, re-raising
 * provider outcomes as its own events. CoroutineInitialise must finish first: it waits for
 * networking, player prefs and setting data, loads a persisted store of unresolved receipts, takes
 * the first registered provider and subscribes to its events. A purchase reported with a receipt
 * goes to AttemptValidation, which hashes the receipt, enforces a retry limit and asks the
 * purchase server for a verdict. The server callback then resolves or remembers the receipt, logs
 * telemetry, saves the store and raises a succeeded, failed or unresolved event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

using Core = Belviro.Core;
using Analytics = Belviro.Network.Analytics;
using InAppPurchasing = Belviro.InAppPurchasing;
using PlayerPrefs = Belviro.PlayerPrefs;

using Belviro;

namespace Belviro {

    /// <summary>
    /// After Initialise, the class reads the inherited m_providers list and uses only its first
    /// entry as the store provider.
    /// </summary>
    public class StoreManager : ProviderManager {
        /// <summary>
        /// Set in the inspector and passed to the data store constructor in CoroutineInitialise.
        /// </summary>
        [SerializeField]
        string m_dataStoreKey;

        /// <summary>
        /// Null until CoroutineInitialise finds a provider. The public methods that use it check
        /// IsAvailable, which includes this null test, before touching it.
        /// </summary>
        InAppPurchasing.StoreProviderBase m_provider;
        /// <summary>
        /// Holds receipts whose validation did not finish, looked up by product id, along with a
        /// per-product validation count used against the retry limit.
        /// </summary>
        InAppPurchasing.InAppPurchasingDataStore m_dataStore;

        /// <summary>
        /// False before initialisation has assigned a provider, while the provider is still
        /// starting up, or whenever it reports it cannot purchase.
        /// </summary>
        public bool IsAvailable {
            get { return m_provider != null && m_provider.IsReady && m_provider.CanPurchaseProducts; }
        }

        /// <summary>
        /// Requires a provider, but the download state itself comes from the InAppPurchaseServer
        /// singleton, not from the provider.
        /// </summary>
        public bool HasProductList {
            get { return (m_provider != null) && (Core.SingletonManager.Get<InAppPurchasing.InAppPurchaseServer>().ProductListState == InAppPurchasing.ProductListState.Downloaded); }
        }
        public delegate void StoreManagerValidationDelegate(string productId);
        public delegate void StoreManagerPurchasesRestoredDelegate(bool succeeded);
        public delegate void IterateProductsHandler(InAppPurchasing.InAppPurchaseServer.ProcessProductHandler productHandler);

        /// <summary>
        /// Raised from the validation callback on a positive verdict.
        /// </summary>
        public event StoreManagerValidationDelegate OnPurchaseCompleteWithReceiptValidationSucceeded;
        /// <summary>
        /// Also raised directly, without contacting the server, when no receipt exists, when the
        /// retry limit is exceeded, or when the provider completes a purchase with no receipt.
        /// </summary>
        public event StoreManagerValidationDelegate OnPurchaseCompleteWithReceiptValidationFailed;
        /// <summary>
        /// Raised when the server returned no verdict; the receipt is kept in the data store so it
        /// can be validated again later.
        /// </summary>
        public event StoreManagerValidationDelegate OnPurchaseCompleteWithReceiptValidationUnresolved;

        public event StoreManagerValidationDelegate OnPurchaseCancelled;
        public event StoreManagerValidationDelegate OnPurchaseFailed;

        public event StoreManagerPurchasesRestoredDelegate OnPurchasesRestored;

        /// <summary>
        /// Detaches the handlers added in CoroutineInitialise, so a destroyed manager is no longer
        /// called by the provider.
        /// </summary>
        protected override void OnDestroy() {
            if (m_provider != null) {
                m_provider.OnPurchaseCompleteWithNoReceipt -= OnProviderPurchaseCompleteWithNoReceipt;
                m_provider.OnPurchaseCompleteWithReceipt -= OnProviderPurchaseCompleteWithReceipt;
                m_provider.OnPurchaseCancelled -= OnProviderPurchaseCancelled;
                m_provider.OnPurchaseFailed -= OnProviderPurchaseFailed;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Each wait loop yields one frame at a time, so initialisation spreads across frames until
        /// the dependency reports ready. IsReady is set at the end even when no data or no provider
        /// was found, so callers still need IsAvailable.
        /// </summary>
        public override IEnumerator CoroutineInitialise() {
            Logging.Log("StoreManager: Initialization started");

            // WaitingFor records the dependency currently blocking this manager. It is updated
            // before each loop so the current blocker can be read at any time.
            WaitingFor.SetIsWaitingFor<SetupNetworking>();
            while (!Core.SingletonManager.IsReady<SetupNetworking>() ) {
                yield return null;
            }
            WaitingFor.SetIsWaitingFor<PlayerPrefs.PlayerPrefsManager>();
            while (!Core.SingletonManager.IsReady<PlayerPrefs.PlayerPrefsManager>() ) {
                yield return null;
            }
            WaitingFor.SetIsWaitingFor<HSecrets.SettingData>();
            while (!Core.SingletonManager.IsReady<HSecrets.SettingData>() ) {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<StoreManager>();
            // Load our datastore (to track unvalidated transactions between app sessions
            m_dataStore = new InAppPurchasing.InAppPurchasingDataStore(m_dataStoreKey);
            // A load failure is logged and not rethrown. Whether Data ended up non-null decides
            // which branch runs next.
            try {
                m_dataStore.Load();
            } catch (Exception ex) {
                Logging.LogError("StoreManager: Exception while loading: " + ex.ToString());
            }
            // Without Data, providers are never initialised and m_provider stays null, which
            // leaves IsAvailable false for the whole session.
            if (m_dataStore.Data != null) {
                Logging.Log("StoreManager: Initialising providers");

                Initialise();
                if (m_providers.Count == 0) {
                    Logging.LogError("StoreManager: Did not find any providers for this platform.");
                } else {
                    // Use the first added provider
                    m_provider = m_providers[0] as InAppPurchasing.StoreProviderBase;

                    WaitingFor.SetIsWaitingFor<InAppPurchasing.StoreProviderBase>();
                    Logging.Log("StoreManager: Waiting for Provider " + m_provider.name + " to initialise");

                    // Handlers are attached before waiting for readiness, so events the provider
                    // raises while it is still starting up are already handled.
                    m_provider.OnPurchaseCompleteWithNoReceipt += OnProviderPurchaseCompleteWithNoReceipt;
                    m_provider.OnPurchaseCompleteWithReceipt += OnProviderPurchaseCompleteWithReceipt;
                    m_provider.OnPurchaseCancelled += OnProviderPurchaseCancelled;
                    m_provider.OnPurchaseFailed += OnProviderPurchaseFailed;
                    m_provider.OnPurchasesRestored += OnProviderPurchasesRestored;

                    // There is no timeout: the coroutine waits for as long as the provider takes
                    // to become ready.
                    while (!m_provider.IsReady) {
                        yield return null;
                    }
                    WaitingFor.SetIsWaitingFor<StoreManager>();

                    Logging.Log("StoreManager: Provider " + m_provider.name + " initialised");
                }
            } else {
                Logging.LogError("StoreManager: No Data");
            }

            Logging.Log("StoreManager: Initialization complete.");
            // Set on every path through this coroutine.
            IsReady = true;
        }

        public bool IsItemAvailable(string productId) {
            if (!IsAvailable) {
                Logging.LogWarning("StoreManager: IsAvailable == false");
                return false;
            }
            // The server answers with a nullable bool. Null, meaning no answer for this id, is
            // treated the same as unavailable.
            bool? available = Core.SingletonManager.Get<InAppPurchasing.InAppPurchaseServer>().IsProductAvailable(productId);
            if (available.HasValue) {
                return available.Value;
            }
            return false;
        }

        /// <summary>
        /// Returns an empty string while the store is unavailable; otherwise it returns whatever
        /// the purchase server reports for the id.
        /// </summary>
        public string GetItemPriceAsString(string productId) {
            if (!IsAvailable) {
                Logging.LogWarning("StoreManager: IsAvailable == false");
                return string.Empty;
            }
            return Core.SingletonManager.Get<InAppPurchasing.InAppPurchaseServer>().GetProductPriceString(productId);
        }

        public string GetItemTitle(string productId) {
            if (!IsAvailable) {
                Logging.LogWarning("StoreManager: IsAvailable == false");
                return string.Empty;
            }
            // The product details carry a text key, and LocalisationBehaviour.GetText turns it
            // into the displayed title.
            InAppPurchasing.ProductDetails details = Core.SingletonManager.Get<InAppPurchasing.InAppPurchaseServer>().GetProduct(productId);
            return Core.SingletonManager.Get<Localisation.LocalisationBehaviour>().GetText(details.NamedText_Title);
		}

        public bool AttemptToPurchaseItem(string productId) {
			// Telemetry is logged before the availability check, so every attempt is recorded,
			// including ones that return false.
			Analytics.TelemetryParams param = new Analytics.TelemetryParams( "productId", productId );
			Core.SingletonManager.Get<Analytics.TelemetryManager>().LogEvent("AttemptToPurchaseItem", param);

            if (!IsAvailable) {
                Logging.LogWarning("StoreManager: IsAvailable == false");
                return false;
            }
            // Short-circuit order means ConductPurchase runs only for an available product. Its
            // outcome arrives later through the provider events subscribed in CoroutineInitialise.
            return IsItemAvailable(productId) &&
                                   m_provider.CanPurchaseProducts &&
                                   m_provider.ConductPurchase(productId);
        }

        /// <summary>
        /// Returns 0 both when the store is unavailable and when the product is unknown or cannot
        /// be bought, so zero does not distinguish these cases.
        /// </summary>
        public int GetPurchaseCountForItem(string productId) {
            if (!IsAvailable) {
                Logging.LogWarning("StoreManager: GetPurchaseCountForItem:  IsAvailable == false");
                return 0;
            }
            if (IsItemAvailable(productId) && m_provider.CanPurchaseProducts) {
                return m_provider.GetPurchaseCount(productId);
            }
            return 0;
        }

        /// <summary>
        /// Invalid plays the same role here that 0 plays in GetPurchaseCountForItem.
        /// </summary>
        public InAppPurchasing.PurchaseType GetPurchaseTypeForItem(string productId) {
            if (!IsAvailable) {
                Logging.LogWarning("StoreManager: GetPurchaseTypeForItem:  IsAvailable == false");
                return InAppPurchasing.PurchaseType.Invalid;
            }
            if (IsItemAvailable(productId) && m_provider.CanPurchaseProducts) {
                return m_provider.GetPurchaseTypeForItem(productId);
            }
            return InAppPurchasing.PurchaseType.Invalid;
        }

        /// <summary>
        /// Returns false, after raising the failed event synchronously, when no stored receipt
        /// exists. True only means AttemptValidation ran; the verdict, or the retry-limit failure,
        /// is reported through events.
        /// </summary>
        public bool AttemptToReValidatePurchase(string productId) {
            if (!IsAvailable) {
                Logging.LogWarning("StoreManager: IsAvailable == false");
                return false;
            }
            // Check to see if we have a local receipt
            InAppPurchasing.InAppPurchaseReceipt receipt = m_dataStore.Data.GetUnresolvedReceipt(productId);
            if (receipt == null) {
                Logging.Log("AttemptToReValidatePurchase:: No receipt, can't validate. [productId = " + productId + "]");
                FireOnPurchaseCompleteWithReceiptValidationFailed(productId);
                return false;
            }
            AttemptValidation(m_provider.ProviderUserId, productId, receipt.ReceiptBase64);
            return true;
        }

        /// <summary>
        /// Reflects only the local data store; no server is contacted.
        /// </summary>
        public bool HasUnvalidatedReceiptFor(string productId) {
            if (!IsAvailable) {
                Logging.LogWarning("StoreManager: IsAvailable == false");
                return false;
            }
            return m_dataStore.Data.HaveUnresolvedReceipt( productId );
        }

        /// <summary>
        /// The network check comes before the availability check. Stored unresolved receipts are
        /// re-sent before the provider restore, so they are retried even if the restore call
        /// returns false.
        /// </summary>
        public bool RestorePurchasedItems() {
            Analytics.TelemetryManager telemetryManager = Core.SingletonManager.Get<Analytics.TelemetryManager>();
            telemetryManager.LogEvent( "RestorePurchasedItems");
			if (!SetupNetworking.IsNetworkReady) {
				Logging.LogWarning("StoreManager: IsNetworkReady == false");
				return false;
			}
            if (!IsAvailable) {
                Logging.LogWarning("StoreManager: IsAvailable == false");
                return false;
            }
            RevalidateAllUnresolvedReceipts();
            return m_provider.CanPurchaseProducts &&
                   m_provider.RestorePurchasedItems();
        }

        public bool RevalidateAllUnresolvedReceipts() {
            if (!IsAvailable) {
                Logging.LogWarning("StoreManager: IsAvailable == false");
                return false;
            }
            // The receipts are copied into a new list first. Receipts marked resolved during the
            // loop, which the retry-limit path does synchronously, therefore do not change the
            // sequence being iterated.
            List<InAppPurchasing.InAppPurchaseReceipt> receipts = new List<InAppPurchasing.InAppPurchaseReceipt>(m_dataStore.Data.GetAllUnresolvedReceipts());

            foreach (InAppPurchasing.InAppPurchaseReceipt receipt in receipts) {
                AttemptValidation(m_provider.ProviderUserId, receipt.ProductId, receipt.ReceiptBase64);
            }
            return true;
        }

        /// <summary>
        /// Shared by new purchases and retries. The retry limit is checked before any server call,
        /// and every server verdict is handled in the callback passed to StartValidatingProduct.
        /// </summary>
        void AttemptValidation(string providerUserId, string productId, string receiptBase64) {
            // This is the count read before this attempt. It is both sent to the server and
            // compared with the retry limit.
            int validationCount = m_dataStore.Data.GetValidationCountForReceipt(productId);
            
            string encodedHashedReceipt = string.Empty;
            
            // The SHA-256 of the decoded receipt, re-encoded as base64, is used only as an
            // identifier in telemetry and in the request. If the input is not valid base64, it
            // stays an empty string and validation still proceeds.
            try {
						SHA256Managed Sha256Check = new SHA256Managed();
						byte[] receiptHash = Sha256Check.ComputeHash(Convert.FromBase64String(receiptBase64));
						encodedHashedReceipt = Convert.ToBase64String(receiptHash);
            } catch (Exception) {
                // Exception thrown if receipt is corrupt
            }
            

            HSecrets.SettingData settingData = Core.SingletonManager.Get<HSecrets.SettingData>();
            // The comparison is strict. With a limit of 3, a stored count of 3 is still sent to
            // the server, while a count of 4 marks the receipt resolved and raises the failed
            // event without contacting the server.
            if (validationCount > settingData.ReceiptValidationRetryLimit) {
                Logging.LogWarning("StoreManager: AttemptValidation: validationCount > settingsData.ReceiptValidationRetryLimit");
                Analytics.TelemetryParams param = new Analytics.TelemetryParams( "ReceiptValidationRetryLimit", settingData.ReceiptValidationRetryLimit.ToString(CultureInfo.InvariantCulture));
                param.Add("ValidationCount", validationCount.ToString(CultureInfo.InvariantCulture));
                param.Add("EncodedHashedReceipt", encodedHashedReceipt);
                Core.SingletonManager.Get<Analytics.TelemetryManager>().LogEvent( "ReceiptValidationRetryLimitExceeded", param);
                m_dataStore.Data.SetReceiptAsResolved(productId);
                FireOnPurchaseCompleteWithReceiptValidationFailed(productId);
                return;
            }

            Belviro.InAppPurchasing.InAppPurchaseServer purchaseServer = Core.SingletonManager.Get<InAppPurchasing.InAppPurchaseServer>();
            // The lambda receives the server's verdict as a nullable bool: true, false, or no
            // value when validation could not complete.
            purchaseServer.StartValidatingProduct(providerUserId, productId,
                                                  receiptBase64,
                                                  validationCount, encodedHashedReceipt,
                (id, result) => {
                    // This is the 'ValidateProductHandler' callback function
                    InAppPurchasing.InAppPurchaseServer localServer = Core.SingletonManager.Get<InAppPurchasing.InAppPurchaseServer>();

                    Analytics.TelemetryParams param = new Analytics.TelemetryParams("providerUserId", providerUserId);
								param.Add("productId", productId);
								param.Add( "priceString", localServer.GetProductPriceString( productId ) );
                    string storeName = localServer.StoreName.ToString();
                    string useSandbox = localServer.UseSandbox.ToString();
                    // The increment only changes the captured local reported in telemetry below.
                    // The stored count is not written here.
                    validationCount = validationCount +1;
                    param.Add( "storeName", storeName );
                    param.Add( "useSandbox", useSandbox );
                    param.Add( "EncodedHashedReceipt", encodedHashedReceipt);
                    param.Add( "ValidationCount", validationCount.ToString(CultureInfo.InvariantCulture));
                    // Any definite verdict clears the stored unresolved receipt, whether it was
                    // valid or invalid, so it will not be retried.
                    if (result.HasValue) {
                        if (m_dataStore.Data.HaveUnresolvedReceipt( productId )) {
                            m_dataStore.Data.SetReceiptAsResolved( productId );
                        }
                        if (result.Value) {
                            param.Add( "result", "true" );
                            Logging.Log("StoreManager: AttemptValidation: Validation SUCCEEDED. [productId = " + productId + "]");
                            FireOnPurchaseCompleteWithReceiptValidationSucceeded(productId);
                        } else {
                            param.Add( "result", "false");
                            Logging.Log("StoreManager: AttemptValidation: Validation FAILED. [productId = " + productId + "]");
                            FireOnPurchaseCompleteWithReceiptValidationFailed(productId);
                        }
                    } else {
                        // With no verdict, an existing record is updated; otherwise the base64
                        // receipt is remembered, so AttemptToReValidatePurchase or
                        // RevalidateAllUnresolvedReceipts can send it again later.
                        param.Add( "result", "unresolved");
                        Logging.Log("StoreManager: AttemptValidation: Validation couldn't complete. [productId = " + productId + "]");
                        if (m_dataStore.Data.HaveUnresolvedReceipt(productId)) {
                            m_dataStore.Data.UpdateResolvedReceipt(productId);
                        } else {
                            m_dataStore.Data.RememberUnresolvedReceipt(productId, receiptBase64);
                        }
                        FireOnPurchaseCompleteWithReceiptValidationUnresolved(productId);
                    }
						Core.SingletonManager.Get<Analytics.TelemetryManager>().LogEvent( "ReceiptValidation", param);
                    // The store is saved after every outcome, so the unresolved set and its counts
                    // survive into the next session.
                    m_dataStore.Save();
						return;
					} );
		}

		/// <summary>
		/// On iPhone the receipt is passed through unchanged. Elsewhere its text is UTF-8 encoded
		/// and then base64 encoded, so the two characters "ab" become "YWI=". Either way
		/// AttemptValidation receives a base64 string.
		/// </summary>
		void OnProviderPurchaseCompleteWithReceipt(string providerUserId, string productId, string receipt) {
			UTF8Encoding encoding = new UTF8Encoding();
			string receiptBase64;
			if( Application.platform == RuntimePlatform.IPhonePlayer ){
				receiptBase64 = receipt;
			} else {
				receiptBase64 =  Convert.ToBase64String(encoding.GetBytes(receipt));
			}
			Logging.Log( string.Format("OnPurchaseCompleteWithReceipt: providerUserId={0}, productId = {1}, receipt={2}, receiptBase64={3}", providerUserId, productId, receipt, receiptBase64));
			AttemptValidation( providerUserId, productId, receiptBase64);
		}

        /// <summary>
        /// A completed purchase without a receipt cannot be validated, so it is reported as a
        /// failed validation.
        /// </summary>
        void OnProviderPurchaseCompleteWithNoReceipt(string productId) {
            Logging.Log("OnPurchaseCompleteWithNoReceipt: productId=" + productId);
            FireOnPurchaseCompleteWithReceiptValidationFailed(productId);
        }

        /// <summary>
        /// Logs telemetry, then forwards the cancellation to this manager's own subscribers.
        /// </summary>
        void OnProviderPurchaseCancelled(string productId) {
			Analytics.TelemetryParams param = new Analytics.TelemetryParams( "productId", productId );
			Core.SingletonManager.Get<Analytics.TelemetryManager>().LogEvent("PurchaseCancelled", param);
            Logging.Log("OnProviderPurchaseCancelled: productId=" + productId);
            FireOnPurchaseCancelled(productId);
        }

        /// <summary>
        /// Same pattern as cancellation: telemetry first, then the matching StoreManager event.
        /// </summary>
        void OnProviderPurchaseFailed(string productId) {
			Analytics.TelemetryParams param = new Analytics.TelemetryParams( "productId", productId );
			Core.SingletonManager.Get<Analytics.TelemetryManager>().LogEvent("PurchaseFailed", param);
            Logging.Log("OnProviderPurchaseFailed: productId=" + productId);
            FireOnPurchaseFailed(productId);
        }

        /// <summary>
        /// The success flag from the provider is passed through unchanged, both to telemetry and to
        /// subscribers.
        /// </summary>
        void OnProviderPurchasesRestored(bool succeeded) {
			Analytics.TelemetryParams param = new Analytics.TelemetryParams("succeeded", succeeded.ToString());
			Core.SingletonManager.Get<Analytics.TelemetryManager>().LogEvent("PurchasesRestored", param);
            FireOnPurchasesRestored(succeeded);
        }

        /// <summary>
        /// The delegate is copied into a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null to invoke. The other Fire methods follow the same
        /// pattern.
        /// </summary>
        void FireOnPurchaseCompleteWithReceiptValidationSucceeded(string productId) {
            StoreManagerValidationDelegate handler = OnPurchaseCompleteWithReceiptValidationSucceeded;
            if (handler != null) {
                handler(productId);
            }
        }

        void FireOnPurchaseCompleteWithReceiptValidationFailed(string productId) {
            StoreManagerValidationDelegate handler = OnPurchaseCompleteWithReceiptValidationFailed;
            if (handler != null) {
                handler(productId);
            }
        }

        void FireOnPurchaseCompleteWithReceiptValidationUnresolved(string productId) {
            StoreManagerValidationDelegate handler = OnPurchaseCompleteWithReceiptValidationUnresolved;
            if (handler != null) {
                handler(productId);
            }
        }

        void FireOnPurchaseCancelled(string productId) {
            StoreManagerValidationDelegate handler = OnPurchaseCancelled;
            if (handler != null) {
                handler(productId);
            }
        }

        void FireOnPurchaseFailed(string productId) {
            StoreManagerValidationDelegate handler = OnPurchaseFailed;
            if (handler != null) {
                handler(productId);
            }
        }

        void FireOnPurchasesRestored(bool succeeded) {
            StoreManagerPurchasesRestoredDelegate handler = OnPurchasesRestored;
            if (handler != null) {
                handler(succeeded);
            }
        }
    }
}
