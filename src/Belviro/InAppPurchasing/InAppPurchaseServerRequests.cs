/*
 * Data exchanged with the purchase server. A builder forms the product-list and validation URLs
 * from shared request details and the store name. The content class is the body sent to validate a
 * receipt, and two classes hold the responses read back.
 */
using System;
using System.Collections.Generic;

namespace Belviro.InAppPurchasing
{
    #region Input

    [Serializable]
    public class InAppPurchaseServerRequestBuilder
    {
        /// <summary>
        /// Supplies the protocol, server, API version and game version for both URLs, so it must be
        /// set before either one is built.
        /// </summary>
        public StaticRequestDetails StaticRequestDetails;
        public StoreNames StoreName;

        /// <summary>
        /// Pattern {Protocol}://{ServerName}/api/{ApiVersion}/iap/{GameVersion}/{StoreName}/products.
        /// </summary>
        public string UrlForProductList()
        {
            // StoreName is an enum, so string.Format writes its member name into the path, not its
            // number.
            return string.Format("{0}://{1}/api/{2}/iap/{3}/{4}/products", StaticRequestDetails.Protocol, StaticRequestDetails.ServerName, StaticRequestDetails.ApiVersion, StaticRequestDetails.GameVersion, StoreName);
        }

        /// <summary>
        /// Pattern {Protocol}://{ServerName}/api/{ApiVersion}/iap/{GameVersion}/{StoreName}/validate.
        /// </summary>
        public string UrlForValidation()
        {
            return string.Format("{0}://{1}/api/{2}/iap/{3}/{4}/validate", StaticRequestDetails.Protocol, StaticRequestDetails.ServerName, StaticRequestDetails.ApiVersion, StaticRequestDetails.GameVersion, StoreName);
        }
    }

    [Serializable]
    public class ReceiptValidationServerRequestContent
    {
        public string RequestId;
        public string DeviceId;
        public string SessionId;

        public string ProviderUserId;
        public string ProductId;
        public string ReceiptBase64;
        public bool UseSandbox;

        /// <summary>
        /// How many validations of this receipt ended without an answer before.
        /// </summary>
        public int ValidationCount;

        public string EncodedHashedReceipt;
    }

    #endregion

    #region Output

    [Serializable]
    public class ProductListServerResponse
    {
        public List<ProductDetails> Products;
    }

    [Serializable]
    public class ReceiptValidationServerResponse
    {
        /// <summary>
        /// Empty rather than null unless the response sets it.
        /// </summary>
        public string RequestId = string.Empty;
        public string ProductId = string.Empty;
        public bool IsValid;
    }

    #endregion
}
