using Belviro.Social.Common;
using Belviro.Social.Data;

namespace HSecrets
{
    /// <summary>
    /// Profile picture on the map and on the social settings: a player or friend, optionally for
    /// one social provider.
    /// </summary>
    public class MapProfileEntry : ProfileEntry
    {
        public void UpdateProfilePic(SocialProviderType? socialProviderType, UserProfile userProfile, int indexInList, int nguiDepthForProfiles, int distanceFromPlayer)
        {
            Initialise(socialProviderType, userProfile, indexInList, nguiDepthForProfiles, distanceFromPlayer);
        }
    }
}
