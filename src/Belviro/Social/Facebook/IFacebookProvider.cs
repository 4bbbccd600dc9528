/*
 * Extends the social provider contract with a single CheckForRequests operation.
 */
using Belviro.Social.Common;

namespace Belviro.Social.Facebook
{
    public interface IFacebookProvider : ISocialProvider
    {
        void CheckForRequests();
    }
}
