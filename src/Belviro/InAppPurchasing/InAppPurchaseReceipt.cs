using System;

namespace Belviro.InAppPurchasing
{
    /// <summary>
    /// A purchase's receipt kept because the server could not yet say whether it is valid, so a
    /// later session can send it again.
    /// </summary>
    [Serializable]
    public class InAppPurchaseReceipt
    {
        public string ProductId;

        /// <summary>
        /// The receipt as it is sent to the server.
        /// </summary>
        public string ReceiptBase64;

        /// <summary>
        /// How many validations of this receipt have ended without an answer.
        /// </summary>
        public int ValidationCount;

        /// <summary>
        /// Set once the server has answered, or once the retries ran out.
        /// </summary>
        public bool IsResolved;
    }
}
