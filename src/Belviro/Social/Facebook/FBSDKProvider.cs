/*
 * Exposes FacebookSDKProvider under a shorter class name and adds no behaviour.
 */
namespace Belviro.Social.Facebook
{
    public class FBSDKProvider : FacebookSDKProvider
    {
    }
}
