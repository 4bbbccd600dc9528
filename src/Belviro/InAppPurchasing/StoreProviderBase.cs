namespace Belviro.InAppPurchasing
{
    /// <summary>
    /// Base of the components that talk to one platform's billing service (a store). The
    /// StoreManager uses the first one it finds. A purchase or a restore is only started by the
    /// calls here; its outcome arrives later through the events, which the provider raises with
    /// the FireOn... methods.
    /// </summary>
    public abstract class StoreProviderBase : ProviderBase
    {
        public delegate void PurchaseHandler(string productId);
        public delegate void PurchaseWithReceiptHandler(string providerUserId, string productId, string receipt);
        public delegate void PurchasesRestoredHandler(bool succeeded);

        /// <summary>
        /// A purchase went through and the store gave a receipt, to be validated.
        /// </summary>
        public event PurchaseWithReceiptHandler OnPurchaseCompleteWithReceipt;

        /// <summary>
        /// A purchase went through but the store gave no receipt.
        /// </summary>
        public event PurchaseHandler OnPurchaseCompleteWithNoReceipt;

        public event PurchaseHandler OnPurchaseCancelled;
        public event PurchaseHandler OnPurchaseFailed;
        public event PurchasesRestoredHandler OnPurchasesRestored;

        /// <summary>
        /// True once the billing service has started and can take purchases.
        /// </summary>
        public abstract bool CanPurchaseProducts { get; }

        /// <summary>
        /// The player's id with the billing service; sent with receipts for validation.
        /// </summary>
        public abstract string ProviderUserId { get; }

        /// <summary>
        /// Starts buying the product; true if the purchase was started.
        /// </summary>
        public abstract bool ConductPurchase(string purchaseId);

        /// <summary>
        /// How many times the billing service says the product was bought.
        /// </summary>
        public abstract int GetPurchaseCount(string purchaseId);

        public abstract PurchaseType GetPurchaseTypeForItem(string productId);

        /// <summary>
        /// Asks the billing service for the purchases made before; true if the request was sent.
        /// </summary>
        public abstract bool RestorePurchasedItems();

        protected void FireOnPurchaseCompleteWithReceipt(string providerUserId, string productId, string receipt)
        {
            PurchaseWithReceiptHandler handler = OnPurchaseCompleteWithReceipt;
            if (handler != null)
            {
                handler(providerUserId, productId, receipt);
            }
        }

        protected void FireOnPurchaseCompleteWithNoReceipt(string productId)
        {
            PurchaseHandler handler = OnPurchaseCompleteWithNoReceipt;
            if (handler != null)
            {
                handler(productId);
            }
        }

        protected void FireOnPurchaseCancelled(string productId)
        {
            PurchaseHandler handler = OnPurchaseCancelled;
            if (handler != null)
            {
                handler(productId);
            }
        }

        protected void FireOnPurchaseFailed(string productId)
        {
            PurchaseHandler handler = OnPurchaseFailed;
            if (handler != null)
            {
                handler(productId);
            }
        }

        protected void FireOnPurchasesRestored(bool succeeded)
        {
            PurchasesRestoredHandler handler = OnPurchasesRestored;
            if (handler != null)
            {
                handler(succeeded);
            }
        }
    }
}
