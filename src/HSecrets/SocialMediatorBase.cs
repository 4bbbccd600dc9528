/*
 * Base component for UI that reacts to social login and request changes. It subscribes to
 * SocialManager and SocialRequestManager events in Awake, retries in Start whichever subscription
 * failed, and removes each one in OnDestroy, tracking them with two flags. Start also hides the
 * button of any platform whose manager is not initialised, and calls the sync handler at once if
 * the first sync already finished. The button helpers log in when the user is logged out, log out
 * or show achievements when logged in, and show a connection error when the network is not ready.
 * Subclasses override the three empty handlers.
 */
using UnityEngine;
using Belviro;
using Belviro.Social;
using Belviro.Core;
using Belviro.Social.Data;
using Belviro.Social.Facebook;
using Belviro.Social.GameCenter;
using Belviro.Social.GooglePlay;
using Belviro.Social.GameCircle;


namespace HSecrets
{
	public class SocialMediatorBase : MonoBehaviour
	{
		/// <summary>
		/// These flags record which subscriptions are live, so a retry never adds a handler twice
		/// and OnDestroy removes only what was added.
		/// </summary>
		private bool m_connectedToSocialManager;
		private bool m_connectedToSocialRequestManager;
		
		[SerializeField]
		protected GameObject m_facebookButton;
		[SerializeField]
		protected GameObject m_gameCenterButton;
		[SerializeField]
		protected GameObject m_googlePlayButton;
		[SerializeField]
		protected GameObject m_gameCircleButton;

		[SerializeField]
		protected GameObject m_profilePicPrefab;
		
		[SerializeField]
		protected int m_NGUIDepthForProfiles = 6;
		
		
		/// <summary>
		/// Subclasses that override this, Start or OnDestroy need to call the base method, or
		/// subscriptions are not made or not removed.
		/// </summary>
		protected virtual void Awake()
		{
			if (!TryConnectToSocialManagers())
			{
				LogWrapper.LogError("SocialMediatorBase: Awake() failed to connect to SocialManager");
			}
		}
		
		protected virtual void Start()
		{
			// Retries only the missing subscription, covering managers that were not yet
			// registered during Awake.
			if (!m_connectedToSocialManager || !m_connectedToSocialRequestManager)
			{
				if (!TryConnectToSocialManagers())
				{
					LogWrapper.LogError("SocialMediatorBase: Start() failed to connect to SocialManager");
				}	
			}
			
			// Each platform manager must be registered whenever its button is assigned, since the
			// result of Get is dereferenced directly.
			if (m_facebookButton != null 
				&& !SingletonManager.Get<FacebookManager>().IsInitialised)
			{
				m_facebookButton.SetActive(false);
			}
			if (m_gameCenterButton != null 
				&& !SingletonManager.Get<GameCenterManager>().IsInitialised)
			{
				m_gameCenterButton.SetActive(false);
			}
			if (m_googlePlayButton != null 
				&& !SingletonManager.Get<GooglePlayManager>().IsInitialised)
			{
				m_googlePlayButton.SetActive(false);
			}
			if (m_gameCircleButton != null 
				&& !SingletonManager.Get<AmazonGameCircleManager>().IsInitialised)
			{
				m_gameCircleButton.SetActive(false);
			}

			// Calls the handler directly when the first sync finished before this component
			// subscribed, so it does not wait for a sync event that may have already fired.
			if (SingletonManager.Get<SocialManager>().FirstSyncComplete)
			{
				SocialManager_OnSocialSynced();
			}
		}
		
		protected virtual void OnDestroy()
		{
			// A flag is cleared only when its manager is still found; if the manager is gone, no
			// unsubscribe is attempted.
			if (m_connectedToSocialManager)
			{
		    	SocialManager socialManager = SingletonManager.Get<SocialManager>();
				if (socialManager != null)
				{
			    	socialManager.OnUserProfileUpdated -= SocialManager_OnUserProfileUpdated;
			    	socialManager.OnSocialSynced -= SocialManager_OnSocialSynced;
					m_connectedToSocialManager = false;
				}
			}
			
			if (m_connectedToSocialRequestManager)
			{
				SocialRequestManager socialRequestManager = SingletonManager.Get<SocialRequestManager>();
				if (socialRequestManager != null)
				{
			    	socialRequestManager.OnSocialRequestsUpdated -= SocialManager_OnSocialRequestsUpdated;
					m_connectedToSocialRequestManager = false;
				}
			}
		}
		
		#region Social Login
		/// <summary>
		/// Facebook is the only platform where pressing while logged in logs out; the callback is
		/// then invoked with true straight away. A null callback is allowed.
		/// </summary>
		protected void FacebookButtonPressed(string context, string trackerId, OnSocialLoginHandler callback)
		{
			bool isNetworkReady = SetupNetworking.IsNetworkReady;
			if (isNetworkReady)
			{
				if (SingletonManager.Get<FacebookManager>().IsLoggedIn)
				{
					SingletonManager.Get<SocialManager>().LogoutWithFacebook(context);
					if (callback != null)
						callback(true);
				}
				else
				{
					SingletonManager.Get<SocialManager>().LoginWithFacebook(context, trackerId, callback);
				}
			}
			else
			{
				SingletonManager.Get<SetupNetworking>().ShowConnectionErrorDialog();
			}
		}
		
		/// <summary>
		/// When logged in, pressing shows the achievements screen and reports true at once;
		/// otherwise the login result arrives through the callback from SocialManager.
		/// </summary>
		protected void GameCenterButtonPressed(string context, OnSocialLoginHandler callback)
		{
			bool isNetworkReady = SetupNetworking.IsNetworkReady;
			if (isNetworkReady)
			{
				if (SingletonManager.Get<GameCenterManager>().IsLoggedIn)
				{
					SingletonManager.Get<GameCenterManager>().ShowAchievementsUI();
					if (callback != null)
						callback(true);
				}
				else
				{
					SingletonManager.Get<SocialManager>().LoginWithGameCenter(context, callback);
				}
			}
			else
			{
				SingletonManager.Get<SetupNetworking>().ShowConnectionErrorDialog();
			}									
		}	
		
		protected void GooglePlayButtonPressed(string context, OnSocialLoginHandler callback)
		{
			bool isNetworkReady = SetupNetworking.IsNetworkReady;
			if (isNetworkReady)
			{
				if (SingletonManager.Get<GooglePlayManager>().IsLoggedIn)
				{
					SingletonManager.Get<GooglePlayManager>().ShowAchievementsUI();
					if (callback != null)
						callback(true);
				}
				else
				{
					SingletonManager.Get<SocialManager>().LoginWithGooglePlay(context, callback);
				}
			}
			else 
			{
				SingletonManager.Get<SetupNetworking>().ShowConnectionErrorDialog();
			}									
		}

		protected void GameCircleButtonPressed(string context, OnSocialLoginHandler callback)
		{
			bool isNetworkReady = SetupNetworking.IsNetworkReady;
			if (isNetworkReady)
			{
				if (SingletonManager.Get<AmazonGameCircleManager>().IsLoggedIn)
				{
					SingletonManager.Get<AmazonGameCircleManager>().ShowAchievementsUI();
					if (callback != null)
						callback(true);
				}
				else
				{
					SingletonManager.Get<SocialManager>().LoginWithGameCircle(context, callback);
				}
			}
			else 
			{
				SingletonManager.Get<SetupNetworking>().ShowConnectionErrorDialog();
			}									
		}
		#endregion
		
		#region SocialManager Event Handlers
		protected virtual void SocialManager_OnUserProfileUpdated (UserProfile userProfile)
		{
		}

		protected virtual void SocialManager_OnSocialSynced ()
		{
		}
		
		protected virtual void SocialManager_OnSocialRequestsUpdated ()
		{
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Each subscription is attempted on its own, so one that succeeds is kept even if the
		/// other fails. It returns true only when both are live.
		/// </summary>
		private bool TryConnectToSocialManagers()
		{
			if (!m_connectedToSocialManager)
			{
		    	SocialManager socialManager = SingletonManager.Get<SocialManager>();
				if (socialManager != null)
				{
			    	socialManager.OnUserProfileUpdated += SocialManager_OnUserProfileUpdated;
			    	socialManager.OnSocialSynced += SocialManager_OnSocialSynced;
					m_connectedToSocialManager = true;
				}
			}
		    
			if (!m_connectedToSocialRequestManager)
			{
				SocialRequestManager socialRequestManager = SingletonManager.Get<SocialRequestManager>();
				if (socialRequestManager != null)
				{
			    	socialRequestManager.OnSocialRequestsUpdated += SocialManager_OnSocialRequestsUpdated;
					m_connectedToSocialRequestManager = true;
				}
			}
		    
			return (m_connectedToSocialRequestManager && m_connectedToSocialManager);
		}
		#endregion
	}
}
