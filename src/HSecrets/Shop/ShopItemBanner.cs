namespace HSecrets.Shop
{
    /// <summary>
    /// Banner to show on a shop item
    /// </summary>
    public enum ShopItemBanner
    {
        /// <summary>
        /// None is 0, so an unset banner field reads as None.
        /// </summary>
        None = 0,
        BestValue = 1,
        MostPopular = 2
    }
}
