using System.Collections.Generic;
using System.Security.Authentication;

namespace Belviro.Network
{
    /// <summary>
    /// How a request to one of the studio's services is to be sent (see RESTfulApi and
    /// HTTP.RsHttpRequest).
    /// </summary>
    public class RequestDetails
    {
        /// <summary>
        /// The type of the request's content, sent as its Content-Type.
        /// </summary>
        public ContentType ContentType;

        /// <summary>
        /// Whether the device's client certificate is offered to the server.
        /// </summary>
        public bool SendClientCertificate;

        /// <summary>
        /// Whether the content is sent gzip-compressed; a gzip-compressed answer is then also
        /// taken, whether or not the answer says it is compressed.
        /// </summary>
        public bool Compress;

        /// <summary>
        /// Whether the exchange is encrypted with SslProtocol (for an https address).
        /// </summary>
        public bool Encrypt;

        /// <summary>
        /// Extra request headers by name; null for none.
        /// </summary>
        public Dictionary<string, string> Headers;

        public ValidateServerCertificate ValidateServerCertificate;

        /// <summary>
        /// The SSL/TLS protocol used when Encrypt is set; None leaves the choice to the system.
        /// </summary>
        public SslProtocols SslProtocol;
    }
}
