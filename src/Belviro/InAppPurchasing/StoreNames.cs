using System;

namespace Belviro.InAppPurchasing
{
    /// <summary>
    /// Enumeration of stores that the product catalog holds data for
    /// </summary>
    [Serializable]
    public enum StoreNames
    {
        /// <summary>
        /// Values are implicit: AppStore is 0 and the default, and AmazonStore is 5.
        /// </summary>
        AppStore,
        MacStore,
        GooglePlay,
        GoogleChrome,
        DummyStore,
        AmazonStore
    }
}
