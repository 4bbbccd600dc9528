using System;
using Belviro.Network.HTTP;

namespace Belviro.Network
{
    /// <summary>
    /// Calls to the studio's REST services: the request content is sent as JSON and the answer is
    /// read back from JSON. The calls block until the answer has arrived, so they are made from a
    /// worker thread. Null is returned when no usable answer came (no connection, an error status,
    /// an empty answer); the reason is logged.
    /// </summary>
    public static class RESTfulApi
    {
        public static TResponse GetItem<TResponse, TRequest>(HttpVerb verb, string url, TRequest content, RequestDetails requestDetails)
            where TResponse : class
        {
            RsHttpRequest request = new RsHttpRequest(verb, new Uri(url));
            request.RequestText = JSONSerialiserAlternative.AsString(content);
            return Send<TResponse>(request, requestDetails);
        }

        public static T GetItem<T>(string url, RequestDetails requestDetails)
            where T : class
        {
            RsHttpRequest request = new RsHttpRequest(HttpVerb.GET, new Uri(url));
            return Send<T>(request, requestDetails);
        }

        private static T Send<T>(RsHttpRequest request, RequestDetails requestDetails)
            where T : class
        {
            request.Send(requestDetails);

            if (request.HasErrorOccured)
            {
                Logging.LogError("RESTfulApi: " + request.Verb + " " + request.Uri + " failed: " + request.ErrorDescription);
                return null;
            }

            if (string.IsNullOrEmpty(request.ResponseText))
            {
                Logging.LogWarning("RESTfulApi: " + request.Verb + " " + request.Uri + " answered with no content");
                return null;
            }

            return JSONSerialiserAlternative.Parse<T>(request.ResponseText);
        }
    }
}
