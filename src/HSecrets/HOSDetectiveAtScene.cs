/*
 * Shows one friend slot on a results screen. UpdateUI stores the profile, with null meaning empty,
 * and puts the slot into its placeholder state. Reveal switches to the frame and picture only when
 * a profile exists, then loads the picture through SocialManager. When no loaded picture is
 * available, it falls back to the invalid picture. IsEmpty lets the owner skip empty slots, and
 * PlaySlamAnimation plays the slam clip on this object's Animation.
 */
using UnityEngine;
using Belviro.Core;
using Belviro.Social;
using Belviro.Social.Data;

namespace HSecrets
{
    public class HOSDetectiveAtScene : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_detectiveFrame;
        [SerializeField]
        private GameObject m_detectiveSlot;
        [SerializeField]
        private UITexture m_detectivePic;
        [SerializeField]
        private GameObject m_detectiveEmpty;

        private UserProfile m_detectiveProfile;

        public bool IsEmpty
        {
            get
            {
                return m_detectiveProfile == null;
            }
        }

        public void UpdateUI(UserProfile detectiveProfile)
        {
            m_detectiveProfile = detectiveProfile;

            // Filled and empty slots start alike here; only Reveal tells them apart.
            m_detectiveSlot.SetActive(true);
            m_detectiveFrame.SetActive(false);
            m_detectivePic.gameObject.SetActive(false);
            m_detectiveEmpty.gameObject.SetActive(true);
        }

        public bool Reveal()
        {
            if (m_detectiveProfile != null)
            {
                m_detectiveSlot.SetActive(false);
                m_detectiveFrame.SetActive(true);
                m_detectivePic.gameObject.SetActive(true);
                m_detectiveEmpty.gameObject.SetActive(false);
                UpdateProfilePic();
                return true;
            }

            // An empty slot stays in its placeholder state and reports false.
            return false;
        }

        public bool PlaySlamAnimation()
        {
            // Needs an Animation component on this object; the result says whether the clip
            // started, and the collect sequence uses it to decide what to wait for.
            return GetComponent<Animation>().Play("GUI_ResultsFriendSlam");
        }

        public void UpdateProfilePic()
        {
            bool validPicLoadedIn = false;

            if (m_detectivePic != null)
            {
                if (m_detectiveProfile != null)
                {
                    // Get profile pic for the detective's profile
                    UserProfilePic userProfilePic = SingletonManager.Get<SocialManager>().GetProfilePicFor(m_detectiveProfile);

                    if (userProfilePic != null)
                    {
                        if (userProfilePic.ProfilePic != null)
                        {
                            m_detectivePic.mainTexture = userProfilePic.ProfilePic;
                            validPicLoadedIn = true;
                        }
                    }
                }

                // Covers a missing profile, a missing picture entry and an entry whose texture is
                // not yet loaded.
                if (validPicLoadedIn == false)
                {
                    m_detectivePic.mainTexture = SingletonManager.Get<SocialManager>().InvalidProfilePic;
                }
            }
        }

        public void ClearProfilePic()
        {
            if (m_detectivePic != null)
            {
                m_detectivePic.mainTexture = SingletonManager.Get<SocialManager>().InvalidProfilePic;
            }
        }
    }
}
