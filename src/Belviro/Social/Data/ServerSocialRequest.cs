using System;

namespace Belviro.Social.Data
{
    /// <summary>
    /// One request as it goes to one recipient: the server-side counterpart of SocialRequest,
    /// with the sender and recipient by their server user ids.
    /// </summary>
    [Serializable]
    public class ServerSocialRequest
    {
        public Guid Id = Guid.Empty;
        public Guid From = Guid.Empty;
        public Guid To = Guid.Empty;
        public SocialRequestType SocialRequestType;
        public string Context;
    }
}
