/*
 * Keeps a Facebook display and a Google Play display in step with whether each service is logged
 * in. Start waits until the Facebook manager is ready and then until the Google Play manager is
 * ready. After that it polls their login state every half second, and each poll shows either the
 * logged-in object or the connect object for each platform.
 */
using System.Collections;
using UnityEngine;
using Belviro;
using Belviro.Core;
using Belviro.Social.Facebook;
using Belviro.Social.GooglePlay;

namespace HSecrets
{
    /// <summary>
    /// Holds two optional scene objects for one platform; the Show methods set them to opposite
    /// active states and skip whichever is unassigned.
    /// </summary>
    [System.Serializable]
    public class SocialMediaPlatformStatus
    {
        [SerializeField]
        public GameObject m_LoggedInReflect = null;
        [SerializeField]
        public GameObject m_ConnectReflect = null;

        public void ShowAsLoggedIn()
        {
            if (m_LoggedInReflect != null)
            {
                m_LoggedInReflect.gameObject.SetActive(true);
            }

            if (m_ConnectReflect != null)
            {
                m_ConnectReflect.gameObject.SetActive(false);
            }
        }

        public void ShowAsNotLoggedIn()
        {
            if (m_LoggedInReflect != null)
            {
                m_LoggedInReflect.gameObject.SetActive(false);
            }

            if (m_ConnectReflect != null)
            {
                m_ConnectReflect.gameObject.SetActive(true);
            }
        }
    }

    public class SocialConnectPopulator : MonoBehaviour
    {
        [SerializeField]
        public SocialMediaPlatformStatus m_FacebookStatus = new SocialMediaPlatformStatus();
        [SerializeField]
        public SocialMediaPlatformStatus m_GooglePlusStatus = new SocialMediaPlatformStatus();

        public IEnumerator Start()
        {
            // Facebook - wait for singleton
            yield return StartCoroutine(WaitForFacebook());
            // GooglePlay - wait for singleton
            yield return StartCoroutine(WaitForGooglePlay());
 
            // Populate Loop
            yield return StartCoroutine(RefreshCoroutine());
        }

        /// <summary>
        /// Never exits on its own; it ends only when Unity stops this component's coroutines, such
        /// as when its object is destroyed or deactivated.
        /// </summary>
        private IEnumerator RefreshCoroutine()
        {
            while(true)
            {
                this.RefreshStatus();
 
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Updates at once instead of waiting up to 0.5 seconds for the next poll; unlike Start, it
        /// does not first wait for the managers to report ready.
        /// </summary>
        public void ManualRefresh()
        {
            this.RefreshStatus();
        }

        private void RefreshStatus()
        {
            if (SingletonManager.Get<FacebookManager>().IsLoggedIn)
            {
                m_FacebookStatus.ShowAsLoggedIn();
            }
            else
            {
                m_FacebookStatus.ShowAsNotLoggedIn();
            }

            if (SingletonManager.Get<GooglePlayManager>().IsLoggedIn)
            {
                m_GooglePlusStatus.ShowAsLoggedIn();
            }
            else
            {
                m_GooglePlusStatus.ShowAsNotLoggedIn();
            }
        }

        private IEnumerator WaitForGooglePlay()
        {
            while (!SingletonManager.IsReady<GooglePlayManager>())
            {
                yield return null;
            }
        }

        private IEnumerator WaitForFacebook()
        {
            while (!SingletonManager.IsReady<FacebookManager>())
            {
                yield return null;
            }
        }
    }
}
