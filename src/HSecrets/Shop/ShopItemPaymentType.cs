using Belviro.Localisation;

namespace HSecrets.Shop
{
    /// <summary>
    /// Payment type
    /// </summary>
    public enum ShopItemPaymentType
    {
        /// <summary>
        /// Real currency
        /// </summary>
        RealCurrency = 0,
        /// <summary>
        /// Premium currency
        /// </summary>
        PremiumCurrency = 1,
        /// <summary>
        /// Watching advertising
        /// </summary>
        Advertising = 2,
        /// <summary>
        /// Social share
        /// </summary>
        Social = 3,
        /// <summary>
        /// Restore purchases
        /// </summary>
        RestorePurchases = 4
    }
}
