using System;
using System.Security.Authentication;

namespace Belviro
{
    /// <summary>
    /// Where one of the studio's servers is and how to talk to it, as SetupNetworking.GetServerDetails
    /// hands it out for building request URLs
    /// ({Protocol}://{ServerName}/api/{ApiVersion}/...{GameVersion}...).
    /// </summary>
    [Serializable]
    public class StaticRequestDetails
    {
        public Protocol Protocol;

        /// <summary>
        /// The SSL/TLS protocol to use when Protocol is https.
        /// </summary>
        public SslProtocols ServerProtocol;

        /// <summary>
        /// Host name, with a port if it needs one.
        /// </summary>
        public string ServerName;

        public ApiVersion ApiVersion;

        /// <summary>
        /// The game's bundle version, which the server uses to pick the data for this build.
        /// </summary>
        public string GameVersion;
    }
}
