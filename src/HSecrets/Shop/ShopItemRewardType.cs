using Belviro.Localisation;

namespace HSecrets.Shop
{
    /// <summary>
    /// Reward type that purchasing an item will generate
    /// </summary>
    public enum ShopItemRewardType
    {
        /// <summary>
        /// None is 0, which is the value of any reward field left unset.
        /// </summary>
        None = 0,
        Energy = 1,
        PremiumCurrency = 2,
        Powerup = 3,
        RemoveAds = 4
    }
}
