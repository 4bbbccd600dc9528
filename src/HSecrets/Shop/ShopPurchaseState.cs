using Belviro.Localisation;

namespace HSecrets.Shop
{
    /// <summary>
    /// Shop purchase state: confirmation to buy item, purchase in progress, purchase complete
    /// </summary>
    public enum ShopPurchaseState
    {
        /// <summary>
        /// Confirmation for purchase item
        /// </summary>
        Confirmation = 0,
        /// <summary>
        /// Purchase in progress
        /// </summary>
        InProgress = 1,
        /// <summary>
        /// Purchase complete
        /// </summary>
        Complete = 2,
        /// <summary>
        /// Play go to section... typically if no premium currency
        /// </summary>
        GoToSection = 3,
        /// <summary>
        /// Purchase error
        /// </summary>
        Error = 4
    }
}
