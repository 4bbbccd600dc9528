/*
 * Displays one user's profile picture, with optional background and label, inside an NGUI layout.
 * Initialise stores the user, list index, base depth, distance from the player and an optional
 * provider. UpdateProfilePic then works out non-overlapping draw depths and picks the texture
 * SocialManager holds for that user. Missing pictures fall back to SocialManager's
 * InvalidProfilePic.
 */
using Belviro;
using Belviro.Core;
using Belviro.Social;
using Belviro.Social.Common;
using Belviro.Social.Data;
using UnityEngine;

namespace HSecrets
{
    public class ProfileEntry : MonoBehaviour
    {
        [SerializeField] UITexture m_profilePic;
        [SerializeField] UISprite m_profilePicBackground;
        [SerializeField] UILabel m_profilePicLabel;
        int m_nguiDepthForProfiles = 0;
        /// <summary>
        /// Multiplied by 20 in UpdateProfilePic, which shifts a whole band of depths per step of
        /// distance.
        /// </summary>
        int m_distanceFromPlayer = 0; // 0 = player, -3, -2, -1, +1, +2, ... +5

        UserProfile m_userProfile = null;
        /// <summary>
        /// Index 0 gets the highest depth within its band.
        /// </summary>
        int m_indexInList = 0; // 0 to 9
        /// <summary>
        /// When set, the provider-specific picture is used instead of the general one.
        /// </summary>
        SocialProviderType? m_socialProviderType = null;

        protected void Initialise(UserProfile userProfile, int indexInList, int nguiDepthForProfiles, int distanceFromPlayer)
        {
            Initialise(null, userProfile, indexInList, nguiDepthForProfiles, distanceFromPlayer);
        }

        /// <summary>
        /// A negative index or a distance of -1 leaves the previously stored value in place. The
        /// picture is refreshed immediately with the new settings.
        /// </summary>
        protected void Initialise(SocialProviderType? type, UserProfile userProfile, int indexInList, int nguiDepthForProfiles, int distanceFromPlayer)
        {
            m_socialProviderType = type;
            m_userProfile = userProfile;
            if (indexInList >= 0)
            {
                m_indexInList = indexInList;
            }
            m_nguiDepthForProfiles = nguiDepthForProfiles;
            if (distanceFromPlayer != -1)
            {
                m_distanceFromPlayer = distanceFromPlayer;
            }

            UpdateProfilePic();
        }

        public void UpdateProfilePic()
        {
            if (m_profilePic == null)
            {
                return;
            }
            if (m_userProfile == null)
            {
                return;
            }

            // Worked example: index 0 gives (9 - 0) * 2 = 18. Distance +1 adds 20, giving 38. With
            // a base depth of 100, picture, background and label land at 137, 138 and 139.
            int baseNGuiDepth = 9 - m_indexInList; // 9 to 0
            baseNGuiDepth *= 2;                   // 18 to 0

            // Pass distance from player to prevent profile pictures of friends with same rank but different distance from obscuring each other
            baseNGuiDepth += (m_distanceFromPlayer * 20);

            // The picture sits one below the background and the label one above it, so every row
            // uses a block of three consecutive depths.
            int profilePicNGuiDepth = m_nguiDepthForProfiles + (baseNGuiDepth - 1);

            // Depth is written only when it changes.
            if (m_profilePic.depth != profilePicNGuiDepth)
            {
                m_profilePic.depth = profilePicNGuiDepth;
            }

            if (m_profilePicBackground != null)
            {
                int profileBackgroundNGuiDepth = m_nguiDepthForProfiles + baseNGuiDepth;
                if (m_profilePicBackground.depth != profileBackgroundNGuiDepth)
                {
                    m_profilePicBackground.depth = profileBackgroundNGuiDepth;
                }
            }

            if (m_profilePicLabel != null)
            {
                int profileLabelNGuiDepth = m_nguiDepthForProfiles + (baseNGuiDepth + 1);
                if (m_profilePicLabel.depth != profileLabelNGuiDepth)
                {
                    m_profilePicLabel.depth = profileLabelNGuiDepth;
                }
            }


            Texture2D profilePic = null;

            // The general picture is the default and is replaced when a provider was given.
            UserProfilePic data = SingletonManager.Get<SocialManager>().GetProfilePicFor(m_userProfile);
                      
            if (data != null)
            {
                profilePic = data.ProfilePic;

                // If the leaderboard is for a particular social network provider, then show the associated profile pic
                if (m_socialProviderType != null)
                {
                    // A provider not listed keeps the general picture.
                    switch (m_socialProviderType.Value)
                    {
                        case SocialProviderType.Facebook:
                            profilePic = data.FacebookProfilePic;
                            break;
                        case SocialProviderType.GameCenter:
                            profilePic = data.GameCenterProfilePic;
                            break;
                        case SocialProviderType.GooglePlay:
                            profilePic = data.GooglePlusProfilePic;
                            break;
                        case SocialProviderType.GameCircle:
                            profilePic = data.GameCircleProfilePic;
                            break;
                        case SocialProviderType.Twitter:
                            profilePic = data.TwitterProfilePic;
                            break;
                    }
                }
            }
            // Any missing texture, including a missing provider-specific one, shows the invalid
            // placeholder.
            if (profilePic == null)
            {
                m_profilePic.mainTexture = SingletonManager.Get<SocialManager>().InvalidProfilePic;
            }
            else
            {
                m_profilePic.mainTexture = profilePic;
            }

        }
        public void MarkAsChanged()
        {
            if (m_profilePic != null)
            {
                m_profilePic.MarkAsChanged();
            }
        }

        /// <summary>
        /// Shows the placeholder without touching the stored user, so a later UpdateProfilePic
        /// restores the real picture.
        /// </summary>
        public void ClearProfilePic()
        {
            if (m_profilePic != null)
            {
                m_profilePic.mainTexture = SingletonManager.Get<SocialManager>().InvalidProfilePic;
            }
        }

    }
}
