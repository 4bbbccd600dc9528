using System.Collections.Generic;

namespace Belviro.Social.Common
{
    /// <summary>
    /// Social provider offering shares
    /// </summary>
    public interface ISocialShareProvider : ISocialProvider
    {
        /// <summary>
        /// Posts a share
        /// </summary>
        bool PostShare(string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback);

        /// <summary>
        /// Posts a share to the given users
        /// </summary>
        bool PostShare(string[] userIds, string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback);
    }
}
