using System;

namespace Belviro.InAppPurchasing
{
    /// <summary>
    /// One product of the catalogue that the purchase server sends for a store.
    /// </summary>
    [Serializable]
    public class ProductDetails
    {
        /// <summary>
        /// The game's id of the product (the product id used everywhere else).
        /// </summary>
        public string Name;

        public PurchaseType PurchaseType;

        /// <summary>
        /// Localisation keys of the product's title and description.
        /// </summary>
        public string NamedText_Title;
        public string NamedText_Description;

        /// <summary>
        /// The product's id in the store; empty when the store does not sell it.
        /// </summary>
        public string StoreSpecificProductId;

        public ProductPriceDetails PriceDetails = new ProductPriceDetails();
    }
}
