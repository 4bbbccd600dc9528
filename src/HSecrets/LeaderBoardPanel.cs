/*
 * Fills one leaderboard panel's position, name, score and profile picture from a LeaderboardData
 * row. The picture comes from the SocialManager singleton. When no picture is ready, the panel
 * shows its unassigned placeholder and the manager's invalid texture, and a later UpdateProfilePic
 * call can swap the real picture in. It can also play its reveal animation.
 */
using Belviro.Core;
using Belviro.Social;
using Belviro.Social.Data;
using UnityEngine;

namespace HSecrets
{
    public class LeaderBoardPanel : MonoBehaviour
    {
        [SerializeField] private UITexture m_userProfilePic;
        [SerializeField] private GameObject m_unassignedProfilePic;
        [SerializeField] private UILabel m_positionLabel;
        [SerializeField] private UILabel m_nameLabel;
        [SerializeField] private UILabel m_scoreLabel;
        [SerializeField] private Animation m_animation_ROOT;

        private LeaderboardData m_leaderboardData;

        private void Awake()
        {
        }

        public void Initialise(LeaderboardData data)
        {
            // Stored before the null check so that later UpdateProfilePic and ClearProfilePic
            // calls see null data too.
            m_leaderboardData = data;
            if (data == null)
            {
                return;
            }

            UpdateProfilePic();

            // Position
            if (m_positionLabel != null)
            {
                // A negative position is shown as "?", for example -1 gives "?".
                if (data.Position < 0)
                {
                    m_positionLabel.text = "?";
                }
                else
                {
                    m_positionLabel.text = data.Position.ToString();
                }
            }

            // Name
            if (m_nameLabel != null && data.UserProfile != null && data.UserProfile.Name != null)
            {
                // The name is upper-cased with the current culture's rules.
                m_nameLabel.text = data.UserProfile.Name.ToUpper();
            }

            // Score
            if (m_scoreLabel != null)
            {
                // Zero or negative scores read "0". Positive ones get group separators, so 1234567
                // reads "1,234,567" under a culture that uses commas.
                if (data.HighScore <= 0)
                {
                    m_scoreLabel.text = "0";
                }
                else
                {
                    m_scoreLabel.text = data.HighScore.ToString("#,0");
                }
            }
        }

        public bool PlayReveal()
        {
            // Returns false when no Animation is assigned or the clip cannot be played.
            return (m_animation_ROOT != null && m_animation_ROOT.Play("GUI_LeaderboardAppear"));
        }

        public void UpdateProfilePic()
        {
            bool success = false;
            if (m_leaderboardData != null && m_leaderboardData.UserProfile != null)
            {
                // Needs the SocialManager singleton. A null result or a null texture means the
                // picture is not available yet, and the placeholder branch below is used.
                UserProfilePic profilePic = SingletonManager.Get<SocialManager>().GetProfilePicFor(m_leaderboardData.UserProfile);
                if (profilePic != null && profilePic.ProfilePic != null)
                {
                    // m_userProfilePic and m_unassignedProfilePic are used without null checks, so
                    // both must be assigned in the prefab.
                    m_userProfilePic.mainTexture = profilePic.ProfilePic;
                    success = true;

                    m_unassignedProfilePic.SetActive(false);
                    m_userProfilePic.gameObject.SetActive(true);
                }
            }

            if (!success)
            {
                // If there's a problem, use the invalid texture and show the unassigned pic instead
                m_userProfilePic.mainTexture = SingletonManager.Get<SocialManager>().InvalidProfilePic;

                m_unassignedProfilePic.SetActive(true);
                m_userProfilePic.gameObject.SetActive(false);
            }
        }

        public void ClearProfilePic()
        {
            // With null data the visibility of the two picture objects is left as it was, but the
            // texture is still reset.
            if (m_leaderboardData != null)
            {
                m_unassignedProfilePic.SetActive(true);
                m_userProfilePic.gameObject.SetActive(false);
            }

            m_userProfilePic.mainTexture = SingletonManager.Get<SocialManager>().InvalidProfilePic;
        }
    }
}
