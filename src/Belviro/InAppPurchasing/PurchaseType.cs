namespace Belviro.InAppPurchasing
{
    /// <summary>
    /// Valid values for the PurchaseType enum, to be populated by the data element of the product catalog.
    /// </summary>
    public enum PurchaseType
    {
        /// <summary>
        /// Invalid is 0, so a type never populated from the catalog reads as Invalid.
        /// </summary>
        Invalid = 0,
        Consumable = 1,
        NonConsumable = 2,
        Subscription = 3
    }
}
