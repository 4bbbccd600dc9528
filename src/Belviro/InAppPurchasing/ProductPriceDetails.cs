using System;
using System.Collections.Generic;

namespace Belviro.InAppPurchasing
{
    /// <summary>
    /// A product's price: Apple's price tier, and the price in each currency the catalogue lists
    /// (by ISO 4217 code, e.g. "USD").
    /// </summary>
    [Serializable]
    public class ProductPriceDetails
    {
        public int AppleAppStorePriceTier;

        public Dictionary<string, decimal> Prices = new Dictionary<string, decimal>();
    }
}
