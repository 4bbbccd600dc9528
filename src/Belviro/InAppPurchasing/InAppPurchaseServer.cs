/*
 * Initialisation waits for the application settings, which decide the sandbox flag and store name,
 * and then for networking, whose connection events it subscribes to before starting the catalogue
 * download. Both the catalogue download and receipt validation run the blocking REST call in a
 * thread-pool task, while a coroutine polls it once per frame, so the results are handled on the
 * main thread. A successful download replaces m_products as a whole. The lookups, currency
 * selection and iteration all read m_products. The price strings live in a separate dictionary
 * that only callers fill. A validation's verdict is accepted only when the server's answer echoes
 * the request's id and product id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Belviro.Core;
using Belviro.Network;
using Belviro.Network.Analytics;
using Belviro.Network.Security;
using UnityEngine;

namespace Belviro.InAppPurchasing
{
    /// <summary>
    /// The service that knows the products on sale: it downloads the store's product catalogue
    /// from the purchase server (again when the connection returns, until it has one), keeps the
    /// price strings the store reports, and asks the server whether a purchase's receipt is valid.
    /// Without an answer from the server the catalogue stays missing (Failed) and a validation
    /// ends unresolved.
    /// </summary>
    public class InAppPurchaseServer : SingletonBehaviour
    {
        public delegate void ProcessProductHandler(ProductDetails product);

        /// <summary>
        /// Result true or false is the server's verdict on the receipt; null means no verdict.
        /// </summary>
        public delegate void ValidateProductHandler(string productId, bool? result);

        /// <summary>
        /// Returned by SelectCurrencyCode when the region's currency is unknown, the catalogue is
        /// empty, or any product lacks a price in the region's currency.
        /// </summary>
        private const string DefaultCurrencyCode = "USD";

        /// <summary>
        /// The entry that SetupNetworking.GetServerDetails resolves for both the catalogue download
        /// and receipt validation.
        /// </summary>
        [SerializeField]
        private Servers m_server = Servers.Impala;

        /// <summary>
        /// Moves from NotStarted to Downloading when a download begins, then to Downloaded or
        /// Failed. Only NotStarted and Failed let a returning connection start another download.
        /// </summary>
        private ProductListState m_productListState = ProductListState.NotStarted;
        /// <summary>
        /// DummyStore until CoroutineInitialise sets it from GetStoreName. It is sent to the
        /// request builder for every URL.
        /// </summary>
        private StoreNames m_storeName = StoreNames.DummyStore;
        /// <summary>
        /// Stays true until initialisation has read the profile.
        /// </summary>
        private bool m_useSandbox = true;

        /// <summary>
        /// Empty until a download succeeds, so GetProduct returns null and SelectCurrencyCode
        /// returns the default until then.
        /// </summary>
        private List<ProductDetails> m_products = new List<ProductDetails>();
        /// <summary>
        /// Keyed by product id and filled only through UpdateProductPriceString, independently of
        /// the catalogue.
        /// </summary>
        private readonly Dictionary<string, string> m_productPriceStrings = new Dictionary<string, string>();

        /// <summary>
        /// Held so that OnDestroy can unsubscribe. It stays null if the object is destroyed before
        /// initialisation reaches the subscription.
        /// </summary>
        private SetupNetworking m_setupNetworking;

        public ProductListState ProductListState
        {
            get { return m_productListState; }
        }

        public StoreNames StoreName
        {
            get { return m_storeName; }
        }

        /// <summary>
        /// True for every build but the store releases, which buy for real.
        /// </summary>
        public bool UseSandbox
        {
            get { return m_useSandbox; }
        }

        protected override void OnDestroy()
        {
            if (m_setupNetworking != null)
            {
                m_setupNetworking.OnConnectionStateChanged -= OnConnectionStateChanged;
                m_setupNetworking = null;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Ready as soon as the download of the catalogue has started (ProductListState
        /// Downloading) or, offline, without it.
        /// </summary>
        public override IEnumerator CoroutineInitialise()
        {
            // The settings are needed first because the profile decides the sandbox flag.
            WaitingFor.SetIsWaitingFor<ApplicationSettingsBehaviour>();
            while (!SingletonManager.IsReady<ApplicationSettingsBehaviour>())
            {
                yield return null;
            }

            ProfileFriendlyName profile = SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings.friendlyProfileName;
            // For example, a Distribution or RELEASE_PRODUCTION profile gives false, and any other
            // profile gives true.
            m_useSandbox = profile != ProfileFriendlyName.Distribution && profile != ProfileFriendlyName.RELEASE_PRODUCTION;
            m_storeName = GetStoreName();

            WaitingFor.SetIsWaitingFor<SetupNetworking>();
            while (!SingletonManager.IsReady<SetupNetworking>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<InAppPurchaseServer>();
            m_setupNetworking = SingletonManager.Get<SetupNetworking>();
            // Subscribing before the readiness check means that an offline start still downloads
            // once a connection arrives.
            m_setupNetworking.OnConnectionStateChanged += OnConnectionStateChanged;

            if (SetupNetworking.IsNetworkReady)
            {
                StartCoroutine(DownloadProductListCoroutine());
            }
            else
            {
                // The state stays NotStarted, which OnConnectionStateChanged treats as a catalogue
                // still to fetch.
                Logging.LogWarning("InAppPurchaseServer: Offline, no product list");
            }

            // Set without waiting for the download to finish, so callers may find an empty
            // catalogue and should check ProductListState.
            IsReady = true;
        }

        /// <summary>
        /// Null when the product is unknown (or there is no product list); otherwise whether the
        /// store sells it.
        /// </summary>
        public bool? IsProductAvailable(string productId)
        {
            ProductDetails product = GetProduct(productId);
            if (product == null)
            {
                return null;
            }
            // A product in the catalogue with an empty store-specific id gives false.
            return !string.IsNullOrEmpty(product.StoreSpecificProductId);
        }

        /// <summary>
        /// Null for an unknown product.
        /// </summary>
        public ProductDetails GetProduct(string productId)
        {
            // Linear search by Name; with duplicate names the first one in the list is returned.
            foreach (ProductDetails product in m_products)
            {
                if (product.Name == productId)
                {
                    return product;
                }
            }
            return null;
        }

        /// <summary>
        /// The product's catalogue price in the currency; 0 when the catalogue has none in it.
        /// </summary>
        public decimal GetPrice(ProductDetails product, string currencyCode)
        {
            decimal price;
            // Each level is checked for null, so missing price details log a warning and give 0
            // rather than throwing.
            if (product.PriceDetails != null && product.PriceDetails.Prices != null && product.PriceDetails.Prices.TryGetValue(currencyCode, out price))
            {
                return price;
            }

            Logging.LogWarning("InAppPurchaseServer: No price in " + currencyCode + " for " + product.Name);
            return 0m;
        }

        /// <summary>
        /// The price as the store shows it to the player (UpdateProductPriceString); empty until
        /// the store has reported it.
        /// </summary>
        public string GetProductPriceString(string productId)
        {
            string priceString;
            if (m_productPriceStrings.TryGetValue(productId, out priceString))
            {
                return priceString;
            }
            return string.Empty;
        }

        public void UpdateProductPriceString(string productId, string priceString)
        {
            // Overwrites any earlier string for the same id.
            m_productPriceStrings[productId] = priceString;
        }

        /// <summary>
        /// The currency of the device's region when every product has a price in it, else US
        /// dollars.
        /// </summary>
        public string SelectCurrencyCode()
        {
            // Example: with a region currency of EUR, three products priced in EUR give EUR, but
            // one product without an EUR price gives USD.
            string regionCurrencyCode = GetRegionCurrencyCode();
            if (string.IsNullOrEmpty(regionCurrencyCode) || m_products.Count == 0)
            {
                return DefaultCurrencyCode;
            }

            foreach (ProductDetails product in m_products)
            {
                if (product.PriceDetails == null || product.PriceDetails.Prices == null || !product.PriceDetails.Prices.ContainsKey(regionCurrencyCode))
                {
                    return DefaultCurrencyCode;
                }
            }
            return regionCurrencyCode;
        }

        /// <summary>
        /// Calls the handler for each product of the list, in catalogue order.
        /// </summary>
        public void IterateProducts(ProcessProductHandler productHandler)
        {
            // Iterates over a copy, so the set of products handled is fixed when the call is made.
            foreach (ProductDetails product in new List<ProductDetails>(m_products))
            {
                productHandler(product);
            }
        }

        /// <summary>
        /// Sends the receipt to the server; the callback comes later, on the main thread.
        /// </summary>
        public void StartValidatingProduct(string providerUserId, string productId, string receiptBase64, int validationCount, string encodedHashedReceipt, ValidateProductHandler callback)
        {
            // A fresh GUID for each call, which the answer must echo back before its verdict is
            // used.
            ReceiptValidationServerRequestContent requestContent = new ReceiptValidationServerRequestContent
            {
                RequestId = Guid.NewGuid().ToString(),
                DeviceId = TelemetryManager.DeviceId,
                SessionId = TelemetryManager.SessionId,
                ProviderUserId = providerUserId,
                ProductId = productId,
                ReceiptBase64 = receiptBase64,
                UseSandbox = m_useSandbox,
                ValidationCount = validationCount,
                EncodedHashedReceipt = encodedHashedReceipt
            };

            // Returns without waiting; the coroutine calls the callback once it has a result or
            // knows it has none.
            StartCoroutine(ValidateProductCoroutine(requestContent, callback));
        }

        private IEnumerator ValidateProductCoroutine(ReceiptValidationServerRequestContent requestContent, ValidateProductHandler callback)
        {
            // Stays null on every path except a matching answer from the server.
            bool? result = null;

            StaticRequestDetails serverDetails = SetupNetworking.GetServerDetails(m_server);
            if (!SetupNetworking.IsNetworkReady || serverDetails == null)
            {
                Logging.LogWarning("InAppPurchaseServer: Can't reach the purchase server to validate " + requestContent.ProductId);
            }
            else
            {
                InAppPurchaseServerRequestBuilder requestBuilder = new InAppPurchaseServerRequestBuilder
                {
                    StaticRequestDetails = serverDetails,
                    StoreName = m_storeName
                };
                string url = requestBuilder.UrlForValidation();
                RequestDetails requestDetails = CreateRequestDetails(serverDetails);

                // The blocking REST call runs on the thread pool, and the loop yields one frame at
                // a time until the task ends, so the code after it runs on the main thread.
                Task<ReceiptValidationServerResponse> request = Task.Run(() =>
                    RESTfulApi.GetItem<ReceiptValidationServerResponse, ReceiptValidationServerRequestContent>(HttpVerb.POST, url, requestContent, requestDetails));
                while (!request.IsCompleted)
                {
                    yield return null;
                }

                // The status is checked first because reading Result on a faulted or cancelled
                // task would throw; such a task counts as no answer.
                ReceiptValidationServerResponse response = request.Status == TaskStatus.RanToCompletion ? request.Result : null;
                if (response == null)
                {
                    Logging.LogError("InAppPurchaseServer: No answer from the purchase server for " + requestContent.ProductId);
                }
                else if (response.RequestId != requestContent.RequestId || response.ProductId != requestContent.ProductId)
                {
                    Logging.LogError("InAppPurchaseServer: The purchase server's answer is not for this request. Not trusting this response.");
                }
                else
                {
                    result = response.IsValid;
                }
            }

            // Reached on every path, so the callback is made exactly once for each validation
            // started.
            callback(requestContent.ProductId, result);
        }

        private IEnumerator DownloadProductListCoroutine()
        {
            // Set before anything else, so a connection event during the download does not start a
            // second one.
            m_productListState = ProductListState.Downloading;

            StaticRequestDetails serverDetails = SetupNetworking.GetServerDetails(m_server);
            if (serverDetails == null)
            {
                Logging.LogError("InAppPurchaseServer: No address for the purchase server " + m_server);
                // Failed lets the next returning connection try the download again.
                m_productListState = ProductListState.Failed;
                yield break;
            }

            InAppPurchaseServerRequestBuilder requestBuilder = new InAppPurchaseServerRequestBuilder
            {
                StaticRequestDetails = serverDetails,
                StoreName = m_storeName
            };
            string url = requestBuilder.UrlForProductList();
            RequestDetails requestDetails = CreateRequestDetails(serverDetails);

            Task<ProductListServerResponse> request = Task.Run(() => RESTfulApi.GetItem<ProductListServerResponse>(url, requestDetails));
            while (!request.IsCompleted)
            {
                yield return null;
            }

            ProductListServerResponse response = request.Status == TaskStatus.RanToCompletion ? request.Result : null;
            // A response without a product list also counts as a failure and leaves the previous
            // m_products unchanged.
            if (response == null || response.Products == null)
            {
                Logging.LogError("InAppPurchaseServer: Failed to download the product list");
                m_productListState = ProductListState.Failed;
                yield break;
            }

            // Lookups, prices and iteration see the new list from now on.
            m_products = response.Products;
            m_productListState = ProductListState.Downloaded;
            Logging.Log("InAppPurchaseServer: Downloaded " + m_products.Count + " products for " + m_storeName);
        }

        /// <summary>
        /// A catalogue that is missing is asked for again when the connection returns.
        /// </summary>
        private void OnConnectionStateChanged(bool hasConnection)
        {
            // A catalogue that is Downloading or Downloaded is never fetched again, and losing the
            // connection does nothing.
            if (hasConnection && (m_productListState == ProductListState.NotStarted || m_productListState == ProductListState.Failed))
            {
                StartCoroutine(DownloadProductListCoroutine());
            }
        }

        private static RequestDetails CreateRequestDetails(StaticRequestDetails serverDetails)
        {
            // The body is encrypted only when the server is reached over https.
            RequestDetails requestDetails = new RequestDetails
            {
                ContentType = ContentType.JSON,
                SendClientCertificate = false,
                Compress = false,
                Encrypt = serverDetails.Protocol == Protocol.https
            };

            // Over https the server's certificate is checked and the server's own SSL protocol is
            // used; over plain http nothing is validated.
            if (serverDetails.Protocol == Protocol.https)
            {
                requestDetails.ValidateServerCertificate = ValidateServerCertificate.Check;
                requestDetails.SslProtocol = serverDetails.ServerProtocol;
            }
            else
            {
                requestDetails.ValidateServerCertificate = ValidateServerCertificate.None;
            }

            return requestDetails;
        }

        private static StoreNames GetStoreName()
        {
            // iOS is identified by platform; other builds go by provider device, and an
            // unrecognised device gets DummyStore.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return StoreNames.AppStore;
            }

            switch (ProviderDevicesHelper.GetDevice())
            {
                case ProviderDevices.AndroidPlayStore:
                    return StoreNames.GooglePlay;
                case ProviderDevices.Kindle:
                    return StoreNames.AmazonStore;
                default:
                    return StoreNames.DummyStore;
            }
        }

        private static string GetRegionCurrencyCode()
        {
            try
            {
                // RegionInfo.CurrentRegion can throw where no region data is available; the empty
                // string then makes SelectCurrencyCode fall back to US dollars.
                return RegionInfo.CurrentRegion.ISOCurrencySymbol;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
