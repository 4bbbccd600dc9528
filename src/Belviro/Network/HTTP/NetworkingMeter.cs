using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Belviro.Network.HTTP
{
    /// <summary>
    /// Used to keep track of the amount of data consumed over the network.
    /// </summary>
    public class NetworkingMeter
    {
        /// <summary>
        /// Represents a single transaction over the network
        /// </summary>
        class Transaction
        {
            /// <summary>
            /// The timestamp for this transaction
            /// </summary>
            public DateTime UtcTimestamp { get; set; }
            /// <summary>
            /// Then number of bytes.  Either sent or received.  Includes and estimated HTTP header overhead of 50 bytes
            /// </summary>
            public int NumberOfBytes { get; set; }
            /// <summary>
            /// The URL of the request.
            /// </summary>
            public string Url { get; set; }
            /// <summary>
            /// The verb 
            /// </summary>
            public string Verb { get; set; }
            /// <summary>
            /// The direction of the traffic
            /// </summary>
            public TrafficDirection TrafficDirection { get; set; }
        }

        /// <summary>
        /// The estimated header size in bytes. Used in the calculation of the bytes.
        /// </summary>
        private static int HeaderSizeInBytes = 50;

        /// <summary>
        /// The total number of transactions
        /// </summary>
        public int TotalNumberOfTransactions
        {
            get
            {
                // The lock matches the writer's, so a read never sees a list being changed.
                lock (m_lock)
                {
                    return m_transactions.Count;
                }
            }
        }

        /// <summary>
        /// The total number of bytes consumed.  This is the number of bytes sent and received.  Includes and 
        /// estimated HTTP header overhead of 50 bytes
        /// </summary>
        public int TotalNumberOfBytes
        {
            get
            {
                lock (m_lock)
                {
                    return m_totalNumberOfBytes;
                }
            }
        }

        private int m_totalNumberOfBytes = 0;

        /// <summary>
        /// One lock guards both the list and the running total, so they always change together.
        /// </summary>
        private object m_lock = new object();
        /// <summary>
        /// The byte counts are UTF-8 encoded lengths, not character counts. For example, "é" counts
        /// as 2 bytes.
        /// </summary>
        private System.Text.UTF8Encoding m_encoding = new System.Text.UTF8Encoding();
        /// <summary>
        /// Every transaction is kept for the meter's lifetime, since nothing is ever removed.
        /// </summary>
        private List<Transaction> m_transactions = new List<Transaction>();

        /// <summary>
        /// Records a transaction from <c>RsHttpRequest</c>
        /// </summary>
        /// <param name="request"></param>
        /// <param name="trafficDirection"></param>
        public void RecordTransaction(RsHttpRequest request, TrafficDirection trafficDirection)
        {
            // A null request is ignored and nothing is recorded.
            if (request == null)
            {
                return;
            }
            string url = request.Uri.ToString();
            string verb = request.Verb;
            // Every transaction starts at the 50-byte header estimate, even with an empty body.
            int numBytes = HeaderSizeInBytes;
            if (trafficDirection == TrafficDirection.Send)
            {
                if (!string.IsNullOrEmpty(request.RequestText))
                {
                    numBytes += m_encoding.GetBytes(request.RequestText).Length;
                }
            }
            else
            {
                // An error reply counts the description bytes plus a fixed 20. For example, a
                // 10-byte description gives 50 + 10 + 20 = 80.
                if (request.HasErrorOccured)
                {
                    if (!string.IsNullOrEmpty(request.ErrorDescription))
                    {
                        numBytes += m_encoding.GetBytes(request.ErrorDescription).Length;
                    }
                    numBytes += 20;
                }
                else
                {
                    // A successful reply with no response text is recorded at the header estimate
                    // alone.
                    if (!string.IsNullOrEmpty(request.ResponseText))
                    {
                        numBytes += m_encoding.GetBytes(request.ResponseText).Length;
                    }
                }
            }
            // Recording goes through the locked overload, so the total stays consistent.
            RecordTransaction(url, verb, numBytes, trafficDirection);
        }

        /// <summary>
        /// Records a transaction.
        /// </summary>
        /// <param name="url">The URL of the resource.</param>
        /// <param name="verb">The HTTP verb.</param>
        /// <param name="numberOfBytes">The number of bytes.  or included header is 50 bytes.</param>
        /// <param name="trafficDirection">The direction of the traffic.</param>
        public void RecordTransaction(string url, string verb, int numberOfBytes, TrafficDirection trafficDirection)
        {
            lock (m_lock)
            {
                // Timestamps use server time, not the device clock.
                Transaction t = new Transaction()
                {
                    UtcTimestamp = SetupNetworking.ServerTimeUtcNow,
                    Url = url,
                    Verb = verb,
                    NumberOfBytes = numberOfBytes,
                    TrafficDirection = trafficDirection
                };
                m_transactions.Add(t);
                m_totalNumberOfBytes += numberOfBytes;
            }
        }

        /// <summary>
        /// Get a string representing all the transactions that have occured. Can be filtered by the urlFilters
        /// </summary>
        /// <param name="urlFilters"></param>
        /// <returns></returns>
        public string ReportTransactions(string[] urlFilters)
        {
            StringBuilder builder = new StringBuilder();

            // Filters are lowercased once, so each URL test below is a case-insensitive substring
            // match. An empty array disables filtering.
            List<string> lowerFilters = new List<string>();
            foreach (string filter in urlFilters)
            {
                lowerFilters.Add(filter.ToLower());
            }
            // The lock is held for the whole report, so the list and the sums stay consistent with
            // each other.
            lock (m_lock)
            {
                builder.AppendFormat("Network Meter Report:\n");
                if (lowerFilters.Count > 0)
                {
                    // The header shows the filters as passed in, before lowercasing.
                    builder.AppendFormat("\t(Using url filter '{0}')\n", string.Join(",", urlFilters));
                }
                int count = 0;
                int sendSize = 0;
                int receiveSize = 0;
                foreach (Transaction t in m_transactions)
                {
                    if (lowerFilters.Count > 0)
                    {
                        string lowerTransactionUrl = t.Url.ToLower();
                        // A transaction is kept if its URL contains any one of the filters.
                        var containsFilter = lowerFilters.Any((lowerFiler) =>
                        {
                            return lowerTransactionUrl.Contains(lowerFiler);
                        });
                        if (!containsFilter)
                        {
                            continue;
                        }
                    }
                    count++;
                    builder.AppendFormat("{0} \n", count);
                    builder.AppendFormat("\t{0} {1}\n", t.TrafficDirection, t.Verb);
                    builder.AppendFormat("\t\t{0}\n", t.UtcTimestamp);
                    builder.AppendFormat("\t\t{0}\n", t.Url);
                    builder.AppendFormat("\t\t{0}\n", ProfileFormatHelper.Format("Size", t.NumberOfBytes));
                    // Any direction other than Send is counted as received.
                    if (t.TrafficDirection == TrafficDirection.Send)
                    {
                        sendSize += t.NumberOfBytes;
                    }
                    else
                    {
                        receiveSize += t.NumberOfBytes;
                    }
                }
                // The totals cover only the transactions that passed the filter, not
                // TotalNumberOfBytes.
                builder.AppendFormat(
                    "Total:\n\tTransactions: {0}\n\t{1}\n\t{2}\n\t{3}\n",
                    count,
                    ProfileFormatHelper.Format("Send Size", sendSize),
                    ProfileFormatHelper.Format("Receive Size", receiveSize),
                    ProfileFormatHelper.Format("Total Size", sendSize + receiveSize));
            }

            return builder.ToString();
        }
    }
}
