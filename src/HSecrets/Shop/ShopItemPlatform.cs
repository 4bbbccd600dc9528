using Belviro.Localisation;

namespace HSecrets.Shop
{
    /// <summary>
    /// Platform to show this purchase option on
    /// </summary>
    public enum ShopItemPlatform
    {
        /// <summary>
        /// All is 0, so an unset platform field reads as All. AndroidOnly covers both
        /// Android stores.
        /// </summary>
        All = 0,
        /// <summary>
        /// iOS
        /// </summary>
        iOsOnly = 1,
        /// <summary>
        /// Android Google Play & Amazon Kindle
        /// </summary>
        AndroidOnly = 2,
        /// <summary>
        /// Android Google Play
        /// </summary>
        AndroidGooglePlayOnly = 3,
        /// <summary>
        /// Android Amazon
        /// </summary>
        AndroidKindlePlayOnly = 4
    }
}
