/*
 * Three certificate-check modes numbered 0 to 2; None, being 0, is the default value.
 */
namespace Belviro.Network
{
    public enum ValidateServerCertificate
    {
        None,
        Check,
        Ignore
    }
}
