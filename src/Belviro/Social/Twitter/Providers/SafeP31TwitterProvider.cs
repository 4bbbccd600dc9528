/*
 * Derives from P31TwitterProvider without adding or changing any member.
 */
namespace Belviro.Social.Twitter.Providers
{
    public class SafeP31TwitterProvider : P31TwitterProvider
    {
    }
}
