using System;
using System.Collections.Generic;

namespace Belviro.InAppPurchasing
{
    /// <summary>
    /// What the store keeps between sessions: the receipts of purchases whose validation is not
    /// settled yet, at most one a product.
    /// </summary>
    [Serializable]
    public class InAppPurchasingData
    {
        public List<InAppPurchaseReceipt> Receipts = new List<InAppPurchaseReceipt>();

        public bool HaveUnresolvedReceipt(string productId)
        {
            return GetUnresolvedReceipt(productId) != null;
        }

        /// <summary>
        /// Null when the product has no unresolved receipt.
        /// </summary>
        public InAppPurchaseReceipt GetUnresolvedReceipt(string productId)
        {
            foreach (InAppPurchaseReceipt receipt in Receipts)
            {
                if (!receipt.IsResolved && receipt.ProductId == productId)
                {
                    return receipt;
                }
            }
            return null;
        }

        public List<InAppPurchaseReceipt> GetAllUnresolvedReceipts()
        {
            List<InAppPurchaseReceipt> unresolvedReceipts = new List<InAppPurchaseReceipt>();
            foreach (InAppPurchaseReceipt receipt in Receipts)
            {
                if (!receipt.IsResolved)
                {
                    unresolvedReceipts.Add(receipt);
                }
            }
            return unresolvedReceipts;
        }

        /// <summary>
        /// Keeps the receipt of a validation that ended without an answer; that counts as its
        /// first attempt. A resolved receipt of the same product is replaced.
        /// </summary>
        public void RememberUnresolvedReceipt(string productId, string receiptBase64)
        {
            Receipts.RemoveAll(receipt => receipt.ProductId == productId);
            Receipts.Add(new InAppPurchaseReceipt
            {
                ProductId = productId,
                ReceiptBase64 = receiptBase64,
                ValidationCount = 1,
                IsResolved = false
            });
        }

        public void SetReceiptAsResolved(string productId)
        {
            InAppPurchaseReceipt receipt = GetUnresolvedReceipt(productId);
            if (receipt != null)
            {
                receipt.IsResolved = true;
            }
        }

        /// <summary>
        /// Counts one more validation of the product's unresolved receipt that ended without an
        /// answer.
        /// </summary>
        public void UpdateResolvedReceipt(string productId)
        {
            InAppPurchaseReceipt receipt = GetUnresolvedReceipt(productId);
            if (receipt != null)
            {
                receipt.ValidationCount++;
            }
        }

        /// <summary>
        /// 0 for a product with no unresolved receipt.
        /// </summary>
        public int GetValidationCountForReceipt(string productId)
        {
            InAppPurchaseReceipt receipt = GetUnresolvedReceipt(productId);
            return receipt != null ? receipt.ValidationCount : 0;
        }
    }
}
