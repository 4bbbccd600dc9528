/*
 * Adds nothing to the editor Facebook SDK provider it derives from.
 */
namespace Belviro.Social.Facebook.FaceBookWebSDK
{
    public class EditorFBSDKProvider : FacebookUnitySDK.EditorFacebookSDKProvider
    {
        public EditorFBSDKProvider() {}
    }
}
