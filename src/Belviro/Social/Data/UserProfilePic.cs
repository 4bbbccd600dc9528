/*
 * Holds one profile picture for each social provider and picks the single picture to show,
 * ordering the providers by the device's store.
 */
using Belviro.Data;
using UnityEngine;

namespace Belviro.Social.Data
{
    public class UserProfilePic
    {
        public Texture2D    GameCenterProfilePic;
        public Texture2D    FacebookProfilePic;
        public Texture2D    GooglePlusProfilePic;
        public Texture2D    GameCircleProfilePic;
        public Texture2D    TwitterProfilePic;

        public Texture2D    ProfilePic
        {
            get
            {
                ProviderDevices device = ProviderDevicesHelper.GetDevice();

                // On Android Play Store devices Google Plus comes before Facebook; on other
                // devices Facebook comes first. For example, with both pictures set, Android
                // returns the Google Plus picture and other devices return the Facebook one.
                if(device == ProviderDevices.AndroidPlayStore)
                {
                    if (GooglePlusProfilePic != null)
                        return GooglePlusProfilePic;
                    
                    if (FacebookProfilePic != null)
                        return FacebookProfilePic;
                }
                else
                {
                    if (FacebookProfilePic != null)
                        return FacebookProfilePic;

                    if (GooglePlusProfilePic != null)
                        return GooglePlusProfilePic;
                }

                // The remaining fallbacks come in fixed order: Game Center, GameCircle, then
                // Twitter. The getter returns null when no picture is set.
                if (GameCenterProfilePic != null)
                    return GameCenterProfilePic;

                if (GameCircleProfilePic != null)
                    return GameCircleProfilePic;

                if (TwitterProfilePic != null)
                    return TwitterProfilePic;

                return null;
            }
        }
    }
}
