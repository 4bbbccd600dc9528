using System.Collections.Generic;

namespace Belviro.Network.Security
{
    /// <summary>
    /// Available enviroments to server to access
    /// </summary>
    public enum Servers
    {
        /// <summary>
        /// None is explicitly -1, so Impala is 0 and a default-initialised field reads as Impala,
        /// not None. Kepler is 8.
        /// </summary>
        None = -1,
        Impala,                                 // Live Impala
        Scarab,                                 // Staging
        AzureLive,                              // Live version
        AzureStaging,                           // Staging version
        AzureBlob,                              // Blob storage
        AzureTable,                             // Table storage 
        AzureQueue,                             // Queue storage
        DEBUGInvalidServer,                     // Used for debugging to attempt to spot any non-enumerable servers
        Kepler                                  // Staging version
    }
}
