/*
 * Subclass of FacebookSDKProvider that adds no members, so it behaves exactly like its base.
 */
namespace Belviro.Social.Facebook.FacebookUnitySDK
{
    public class SafeFacebookSDKProvider : FacebookSDKProvider
    {
    }
}
