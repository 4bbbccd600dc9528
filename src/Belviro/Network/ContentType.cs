/*
 * Body formats numbered 0 to 2 in order; RAW, being 0, is the default value.
 */
namespace Belviro.Network
{
    public enum ContentType
    {
        RAW,
        JSON,
        XML
    }
}
