using System;

namespace Belviro.InAppPurchasing
{
    /// <summary>
    /// Represents the current state of the product list.
    /// </summary>
    [Serializable]
    public enum ProductListState
    {
        /// <summary>
        /// NotStarted is 0, which is the value of an unset field.
        /// </summary>
        NotStarted,
        Downloading,
        Downloaded,
        Failed
    }
}
