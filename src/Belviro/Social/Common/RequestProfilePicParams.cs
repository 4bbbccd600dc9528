namespace Belviro.Social.Common
{
    /// <summary>
    /// Parameters of a provider's profile picture coroutine, packed into one object because a
    /// coroutine started by name takes a single argument.
    /// </summary>
    public class RequestProfilePicParams
    {
        public string UserId;
        public PictureDownloadedDelegate Callback;
    }
}
