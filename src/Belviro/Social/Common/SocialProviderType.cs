namespace Belviro.Social.Common
{
    /// <summary>
    /// Social provider types
    /// </summary>
    public enum SocialProviderType
    {
        /// <summary>
        /// Facebook is 0, so an unset field reads as Facebook, not None. None is 5.
        /// </summary>
        Facebook,
        GameCenter,
        GooglePlay,
        GameCircle,
        Twitter,
        None
    }
}
