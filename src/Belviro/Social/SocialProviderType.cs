/*
 * Identifies which of four social platforms a provider serves; Facebook is 0.
 */
namespace Belviro.Social
{
    public enum SocialProviderType
    {
        Facebook = 0,
        GameCenter,
        GooglePlay,
        GameCircle
    }
}
