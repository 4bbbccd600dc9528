namespace HSecrets.Shop
{
    /// <summary>
    /// Shop section to show
    /// </summary>
    public enum ShopSection
    {
        /// <summary>
        /// Show front end
        /// </summary>
        FrontEnd = 0,
        /// <summary>
        /// Show energy
        /// </summary>
        Energy = 1,
        /// <summary>
        /// Show game currency
        /// </summary>
        PremiumGameCurrency = 2,
        /// <summary>
        /// Show power ups
        /// </summary>
        PowerUps = 3,
        /// <summary>
        /// Special deals and offers etc
        /// </summary>
        Special = 4
    }
}
