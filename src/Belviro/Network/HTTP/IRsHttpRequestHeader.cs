/*
 * Exposes a request's verb and Uri, adds or removes its headers by name, and reads request or
 * response header values.
 */
using System;

namespace Belviro.Network.HTTP
{
    public interface IRsHttpRequestHeader
    {
        string Verb { get; }

        Uri Uri { get; }
        
        void AddHeader(string name, string value);
        void RemoveHeader(string name);

        String GetHeader(string name);
        String GetResponseHeader(string name);
    }
}
