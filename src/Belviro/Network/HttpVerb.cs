/*
 * Three HTTP methods numbered 0 to 2; GET, being 0, is the default value.
 */
namespace Belviro.Network
{
    public enum HttpVerb
    {
        GET,
        PUT,
        POST
    }
}
