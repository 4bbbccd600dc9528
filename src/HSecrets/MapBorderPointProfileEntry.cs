using Belviro.Social.Data;

namespace HSecrets
{
    /// <summary>
    /// Profile picture of a friend helping at a border point. A null profile empties the slot.
    /// </summary>
    public class MapBorderPointProfileEntry : ProfileEntry
    {
        public void UpdateProfilePic(UserProfile userProfile, int indexInList, int nguiDepthForProfiles)
        {
            Initialise(userProfile, indexInList, nguiDepthForProfiles, 0);

            if (userProfile == null)
            {
                ClearProfilePic();
            }
        }
    }
}
