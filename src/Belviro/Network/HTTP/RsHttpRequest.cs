/*
 * Sends one HTTP request per call and records its outcome. Send builds a new handler and client
 * from the RequestDetails, turns RequestText and the stored headers into a message, and blocks
 * until the answer arrives. It then copies the answer's headers into a case-insensitive map,
 * gunzips the body when compression was asked for and the bytes are still gzip, and decodes the
 * body as UTF-8. A status outside the success range, or any exception, sets HasErrorOccured and
 * ErrorDescription instead of ResponseText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;

namespace Belviro.Network.HTTP
{
    /// <summary>
    /// One HTTP request with text content and a text answer. Send blocks until the answer has
    /// arrived (or the request failed), so it is called from a worker thread; afterwards
    /// ResponseText, the response headers, or HasErrorOccured and ErrorDescription tell the
    /// outcome.
    /// </summary>
    public class RsHttpRequest : IRsHttpRequestHeader
    {
        /// <summary>
        /// Set as the client's timeout for each send. A request still running after 30 seconds
        /// throws, and the catch in Send records it as an error.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly HttpVerb m_verb;
        private readonly Uri m_uri;
        /// <summary>
        /// Names compare without case, so "content-type" and "Content-Type" are one entry, and a
        /// later AddHeader of either replaces the value.
        /// </summary>
        private readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Filled by Send from both the response headers and the content headers, and cleared at
        /// the start of each send.
        /// </summary>
        private readonly Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public RsHttpRequest(HttpVerb verb, Uri uri)
        {
            m_verb = verb;
            m_uri = uri;
        }

        public string Verb
        {
            get { return m_verb.ToString(); }
        }

        public Uri Uri
        {
            get { return m_uri; }
        }

        /// <summary>
        /// The content to send; null or empty sends none.
        /// </summary>
        public string RequestText { get; set; }

        /// <summary>
        /// The answer's content; null until an answer has arrived.
        /// </summary>
        public string ResponseText { get; private set; }

        public bool HasErrorOccured { get; private set; }

        public string ErrorDescription { get; private set; }

        public void AddHeader(string name, string value)
        {
            m_headers[name] = value;
        }

        public void RemoveHeader(string name)
        {
            m_headers.Remove(name);
        }

        /// <summary>
        /// Null for a header that is not set.
        /// </summary>
        public string GetHeader(string name)
        {
            string value;
            return m_headers.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Null for a header the answer did not have (or before it arrived).
        /// </summary>
        public string GetResponseHeader(string name)
        {
            string value;
            return m_responseHeaders.TryGetValue(name, out value) ? value : null;
        }

        public void Send(RequestDetails requestDetails)
        {
            // Resets the previous call's outcome, so a reused request reports only this send.
            ResponseText = null;
            HasErrorOccured = false;
            ErrorDescription = string.Empty;
            m_responseHeaders.Clear();

            // Headers from requestDetails are merged into m_headers, overwriting same-named ones,
            // and they stay set for any later send of this request.
            if (requestDetails.Headers != null)
            {
                foreach (KeyValuePair<string, string> header in requestDetails.Headers)
                {
                    AddHeader(header.Key, header.Value);
                }
            }

            try
            {
                using (HttpClientHandler handler = CreateHandler(requestDetails))
                using (HttpClient client = new HttpClient(handler))
                using (HttpRequestMessage message = CreateMessage(requestDetails))
                {
                    client.Timeout = Timeout;
                    // Blocks the calling thread until the answer arrives. GetResult rethrows a
                    // failure, such as a timeout or a refused connection, as an exception that the
                    // catch below handles.
                    using (HttpResponseMessage response = client.SendAsync(message).GetAwaiter().GetResult())
                    {
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                        {
                            // Several values of one header are joined with commas. A name present
                            // in both collections keeps the content header's value, because that
                            // one is written second.
                            m_responseHeaders[header.Key] = string.Join(",", header.Value);
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                        {
                            m_responseHeaders[header.Key] = string.Join(",", header.Value);
                        }

                        byte[] responseBytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        // With AutomaticDecompression on, the body usually arrives already
                        // unpacked. The gzip check only unpacks bytes that are still compressed,
                        // so a plain answer passes through unchanged.
                        if (requestDetails.Compress && IsGZip(responseBytes))
                        {
                            responseBytes = Decompress(responseBytes);
                        }
                        string responseText = Encoding.UTF8.GetString(responseBytes);

                        // The body text is still read on an error status and goes into
                        // ErrorDescription, for example "404 Not Found: <body>", while
                        // ResponseText stays null.
                        if (!response.IsSuccessStatusCode)
                        {
                            HasErrorOccured = true;
                            ErrorDescription = (int)response.StatusCode + " " + response.ReasonPhrase + ": " + responseText;
                            return;
                        }

                        ResponseText = responseText;
                    }
                }
            }
            catch (Exception ex)
            {
                HasErrorOccured = true;
                // GetBaseException gives the innermost exception, so the message names the
                // underlying failure rather than a wrapper.
                ErrorDescription = ex.GetBaseException().Message;
            }
        }

        private HttpClientHandler CreateHandler(RequestDetails requestDetails)
        {
            HttpClientHandler handler = new HttpClientHandler();

            if (requestDetails.Compress)
            {
                // Lets the handler unpack gzip or deflate answers that declare their encoding.
                handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }

            if (requestDetails.SendClientCertificate)
            {
                handler.ClientCertificateOptions = ClientCertificateOption.Automatic;
            }

            // The protocol is set only when Encrypt is on and a protocol is named; otherwise the
            // system's default protocols apply.
            if (requestDetails.Encrypt && requestDetails.SslProtocol != SslProtocols.None)
            {
                handler.SslProtocols = requestDetails.SslProtocol;
            }

            if (requestDetails.ValidateServerCertificate == ValidateServerCertificate.Ignore)
            {
                // With Ignore, every server certificate is accepted, whatever errors its
                // validation reports.
                handler.ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => true;
            }

            return handler;
        }

        private HttpRequestMessage CreateMessage(RequestDetails requestDetails)
        {
            // Any verb other than POST or PUT is sent as GET.
            HttpMethod method = m_verb == HttpVerb.POST ? HttpMethod.Post : (m_verb == HttpVerb.PUT ? HttpMethod.Put : HttpMethod.Get);
            HttpRequestMessage message = new HttpRequestMessage(method, m_uri);

            // Null or empty text sends no body, so no Content-Type header or content headers go
            // out either.
            if (!string.IsNullOrEmpty(RequestText))
            {
                byte[] contentBytes = Encoding.UTF8.GetBytes(RequestText);
                if (requestDetails.Compress)
                {
                    contentBytes = Compress(contentBytes);
                }

                ByteArrayContent content = new ByteArrayContent(contentBytes);
                // The charset matches the UTF-8 encoding used to make contentBytes, before any
                // compression.
                content.Headers.ContentType = new MediaTypeHeaderValue(GetMediaType(requestDetails.ContentType)) { CharSet = "utf-8" };
                if (requestDetails.Compress)
                {
                    // Marks the body as gzip so that the server unpacks it.
                    content.Headers.ContentEncoding.Add("gzip");
                }
                message.Content = content;
            }

            // TryAddWithoutValidation returns false for names that belong on the content, such as
            // Content-Encoding. Only those names fall through to the content's headers, and they
            // are dropped when there is no content.
            foreach (KeyValuePair<string, string> header in m_headers)
            {
                // Content headers only go with content, and its type is set above already.
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null
                    && !string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            return message;
        }

        private static string GetMediaType(ContentType contentType)
        {
            switch (contentType)
            {
                case ContentType.JSON:
                    return "application/json";
                case ContentType.XML:
                    return "application/xml";
                default:
                    return "text/plain";
            }
        }

        private static bool IsGZip(byte[] bytes)
        {
            // A gzip stream begins with the bytes 0x1f 0x8b. Fewer than two bytes, including an
            // empty body, count as not gzip.
            return bytes.Length >= 2 && bytes[0] == 0x1f && bytes[1] == 0x8b;
        }

        private static byte[] Compress(byte[] bytes)
        {
            using (MemoryStream output = new MemoryStream())
            {
                // The GZipStream is disposed before ToArray so that its final block and trailer
                // are written into output. Reading output earlier would give incomplete data.
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        private static byte[] Decompress(byte[] bytes)
        {
            using (MemoryStream input = new MemoryStream(bytes))
            using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                // Reads the whole unpacked stream into memory; a body that is not valid gzip
                // throws here and is caught by Send.
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
