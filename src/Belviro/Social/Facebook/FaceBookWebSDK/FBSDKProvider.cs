/*
 * Adds nothing to the Facebook SDK provider it derives from.
 */
namespace Belviro.Social.Facebook.FaceBookWebSDK
{
    public class FBSDKProvider : FacebookUnitySDK.FacebookSDKProvider
    {
        public FBSDKProvider() {}
    }
}
