/*
 * Connects the game to Amazon GameCircle through the AGS client and Unity's social API, and keeps
 * the local player's id and alias plus a cache of UserInfo entries in m_profileInfo. Initialise
 * hooks the AGS static events and makes GameCircle Unity's active social platform. Login then
 * authenticates, requests the local player from AGSPlayerClient, and finishes inside a coroutine
 * that stores the player, sends telemetry and fires the saved login callback once. After that,
 * RefreshInfo loads friends into the same cache. Initialise must run before Login, because the
 * handler that carries the player response is only subscribed there.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System.Collections.Generic;
using Belviro;
using Belviro.Network.Analytics;

namespace Belviro.Social.GameCircle
{
	public class AmazonGameCircleProvider : Belviro.Social.Common.SocialScoreProviderBase
	{
		
		#region fields
		
		// private

		private bool m_connectedToAGSClient;
		/// <summary>
		/// Set only from the player response during login and emptied by Logout. IsLoggedIn and
		/// RefreshInfo treat an empty value as logged out.
		/// </summary>
		private string m_userId;
		private string m_userAlias;
		/// <summary>
		/// Kept from Login until OnFinishedLogin invokes it and clears it, so a later completion
		/// path does nothing. A second Login before the first finishes replaces it, so only the
		/// latest caller is answered.
		/// </summary>
		private Belviro.Social.Common.SocialProviderDelegate m_loginCallback;
        
		#endregion
		
		#region constructor
		
		public AmazonGameCircleProvider()
		{
		}
		
		#endregion
		
		#region properties
		
		protected override string ProviderName {
			get {
				return "AmazonGameCircleProvider";
			}
		}
		
		/// <summary>
		/// Logged in here means the GameCircle local user object exists and a player id has been
		/// stored; the user's authenticated flag is not checked. Each false result also writes an
		/// error log.
		/// </summary>
		public override bool IsLoggedIn
		{
			get
			{
				if (GameCircleSocial.Instance.localUser == null)
				{
					Logging.LogError("AmazonGameCircleProvider: IsLoggedIn: User not authenticated");
					return false;
				}
				
				if (string.IsNullOrEmpty(m_userId))
				{
					Logging.LogError("AmazonGameCircleProvider: IsLoggedIn: m_userId is empty");
					return false;
				}
				
				return true;
			}
		}
		
		public override string UserId {
			get {
				return m_userId;
			}
		}

		public override string Username {
			get {
				return m_userAlias;
			}
		}
		
		#endregion
		
		#region methods
		
		/// <summary>
		/// Safe to call again: the event hookup is guarded by m_connectedToAGSClient, while the
		/// active platform and log level are simply set again.
		/// </summary>
		public override void Initialise(global::CoreBehaviour.SharedDllSourceCode.CoreBehaviour.SingletonBehaviour.WaitingFor waitingFor)
		{
			Logging.Log("AmazonGameCircleProvider: Initialise");
			
			base.Initialise (waitingFor);

			ApplicationSettingsBehaviour applicationSettingsBehaviour = Belviro.Core.SingletonManager.Get<ApplicationSettingsBehaviour>();

			// hook up events so we can wait for login to complete
			if (!m_connectedToAGSClient)
			{
				// These are static events, so each instance adds its own handlers.
				// RequestLocalPlayerCompleted is the handler that carries Login forward.
				AGSClient.ServiceReadyEvent += AGSClient_ServiceReadyEvent;
				AGSClient.ServiceNotReadyEvent += AGSClient_ServiceNotReadyEvent;
				AGSPlayerClient.OnSignedInStateChangedEvent += AGSPlayerClient_OnSignedInStateChangedEvent;
				AGSPlayerClient.RequestLocalPlayerCompleted += AGSPlayerClient_RequestLocalPlayerCompleted;
				AGSPlayerClient.RequestFriendIdsCompleted += AGSPlayerClient_RequestFriendIdsCompleted;
				AGSPlayerClient.RequestBatchFriendsCompleted += AGSPlayerClient_RequestBatchFriendsCompleted;			
				m_connectedToAGSClient = true;
			}
			
			// set unity active platform to GameCircle
			UnityEngine.Social.Active = GameCircleSocial.Instance;
			
			// set log level
			if (applicationSettingsBehaviour.ApplicationSettings.friendlyProfileName == ProfileFriendlyName.QABelviroInternetMicrosoft)
			{
				// Verbose AGS logging is used for one specific settings profile only; every other
				// profile gets Silent.
				AGSClient.errorLevel = AmazonLogging.AmazonLoggingLevel.Verbose;
			}
			else
			{
				AGSClient.errorLevel = AmazonLogging.AmazonLoggingLevel.Silent;
			}
			
			// Set last, once the events and the active platform are in place.
			IsInitialised = true;
		}

		/// <summary>
		/// Unity calls this when the component is destroyed. Removing the handlers from the static
		/// events stops the AGS client from calling into a destroyed instance and from keeping it
		/// referenced.
		/// </summary>
		void OnDestroy()
		{
			// remove events
			if (m_connectedToAGSClient)
			{
				AGSClient.ServiceReadyEvent -= AGSClient_ServiceReadyEvent;
				AGSClient.ServiceNotReadyEvent -= AGSClient_ServiceNotReadyEvent;
				AGSPlayerClient.OnSignedInStateChangedEvent -= AGSPlayerClient_OnSignedInStateChangedEvent;
				AGSPlayerClient.RequestLocalPlayerCompleted -= AGSPlayerClient_RequestLocalPlayerCompleted;
				AGSPlayerClient.RequestFriendIdsCompleted -= AGSPlayerClient_RequestFriendIdsCompleted;
				AGSPlayerClient.RequestBatchFriendsCompleted -= AGSPlayerClient_RequestBatchFriendsCompleted;			
				m_connectedToAGSClient = false;
			}
		}
		
		private void AGSClient_ServiceNotReadyEvent(string error) 
		{
			// raised if AGS is not supported (for example, when using GC on a non-Amazon device)
			Logging.LogError("AmazonGameCircleProvider: Failed to initialise AGSClient: " + (!string.IsNullOrEmpty(error) ? error : "(null)"));
		}

		/// <summary>
		/// Pop-ups are only configured once the service reports ready, and they are shown at the
		/// top centre.
		/// </summary>
		private void AGSClient_ServiceReadyEvent() 
		{
			// raised if AGS is supported and has initialised correctly (HIGHLY recommended you check this before making AGS calls)
			Logging.Log("AmazonGameCircleProvider: AGSClient initalisation ok");

			// enable pop-ups
			AGSClient.SetPopUpEnabled(true);
			
			// set the pop-up location
			AGSClient.SetPopUpLocation(GameCirclePopupLocation.TOP_CENTER);
		}
		
		/// <summary>
		/// Friend-id, sign-in state and batch-friend responses are only logged. Friend data reaches
		/// the cache through RefreshInfo instead.
		/// </summary>
		private void AGSPlayerClient_RequestFriendIdsCompleted(AGSRequestFriendIdsResponse obj)
		{
			Logging.Log("AmazonGameCircleProvider: AGSPlayerClient_RequestFriendIdsCompleted");
		}
		
		/// <summary>
		/// Second half of Login: the response to RequestLocalPlayer(0), issued in OnLoggedIn,
		/// arrives here and is handed to a coroutine.
		/// </summary>
		private void AGSPlayerClient_RequestLocalPlayerCompleted(AGSRequestPlayerResponse obj) 
		{
			Logging.Log("AmazonGameCircleProvider: AGSPlayerClient_RequestLocalPlayerCompleted");
			OnLocalPlayerReceived (obj);
		}

		private void AGSPlayerClient_OnSignedInStateChangedEvent(bool obj) 
		{
			Logging.Log("AmazonGameCircleProvider: AGSPlayerClient_OnSignedInStateChangedEvent");
		}
		
		private void AGSPlayerClient_RequestBatchFriendsCompleted(AGSRequestBatchFriendsResponse obj) 
		{
			Logging.Log("AmazonGameCircleProvider: AGSPlayerClient_RequestBatchFriendsCompleted");
		}
		
		/// <summary>
		/// The callback is stored instead of being called from Authenticate, because login is only
		/// complete once the player id has been fetched. OnFinishedLogin invokes it on either
		/// outcome.
		/// </summary>
		public override void Login(Belviro.Social.Common.SocialProviderDelegate callback)
		{
			Logging.Log("AmazonGameCircleProvider: Login");

			m_loginCallback = callback;
			
			GameCircleSocial.Instance.localUser.Authenticate((bool result) => 
			                                                 {
				// bespoke handling
				OnLoggedIn(result);
				
				return;
			});	
		}

		public override void ShowAchievementsUI()
		{
			Logging.Log("AmazonGameCircleProvider: ShowAchievementsUI");
			
			if (!IsLoggedIn)
			{
				Logging.LogError("AmazonGameCircleProvider: ShowAchievementsUI: User needs to be authenticated first");
				return;
			}
			
			GameCircleSocial.Instance.ShowAchievementsUI();
		}
		
		public override void ShowLeaderboardUI()
		{
			Logging.Log("AmazonGameCircleProvider: ShowLeaderboardUI");
			
			if (!IsLoggedIn)
			{
				Logging.LogError("AmazonGameCircleProvider: ShowLeaderboardUI: User needs to be authenticated first");
				return;
			}
			
			GameCircleSocial.Instance.ShowLeaderboardUI();
		}

		/// <summary>
		/// Clears only local state and requests no GameCircle sign-out. Entries in m_profileInfo
		/// stay. After this, IsLoggedIn returns false because m_userId is empty.
		/// </summary>
		public override void Logout()
		{
			Logging.Log("AmazonGameCircleProvider: Logout");
			
			m_userId = string.Empty;
			m_userAlias = string.Empty;
			m_loginCallback = null;
		}
		
		/// <summary>
		/// Returning true means the friend request was started, not that it succeeded; the outcome
		/// arrives through callback later. FireOnProfilesUpdated is raised even when loading fails,
		/// and it runs before callback.
		/// </summary>
		public override bool RefreshInfo (Belviro.Social.Common.SocialProviderDelegate callback)
		{
			Logging.Log("AmazonGameCircleProvider: RefreshInfo");

			// ensure logged in
			if (GameCircleSocial.Instance.localUser == null)
			{
				Logging.LogError("AmazonGameCircleProvider: RefreshInfo: User not authenticated");
				return false;
			}
			
			if (string.IsNullOrEmpty(m_userId))
			{
				Logging.LogError("AmazonGameCircleProvider: RefreshInfo: User not authenticated");
				return false;
			}
			
			GameCircleSocial.Instance.localUser.LoadFriends((bool result) => 
			{
				Logging.Log("AmazonGameCircleProvider: RefreshInfo: LoadFriends result=" + result);
				
				// update internal info
				if (result)
				{
					UpdateUserInfo(GameCircleSocial.Instance.localUser.friends);
				}
				
				// callback
				FireOnProfilesUpdated();
				if (callback != null)
				{
					callback.Invoke(result);
				}
				
				return;
			});
			
			return true;
		}

		/// <summary>
		/// Downloads nothing: it answers synchronously from the cache and passes true even when
		/// ProfilePic is still null. An empty or unknown id returns false without calling back.
		/// </summary>
		public override bool GetProfilePicFor(string userId, Belviro.Social.Common.PictureDownloadedDelegate callback)
		{
			if (string.IsNullOrEmpty(userId))
			{
				Logging.LogError("AmazonGameCircleProvider: GetProfilePicFor: (null) id");
				return false;
			}
			
			if (!m_profileInfo.ContainsKey(userId))
			{
				Logging.LogError("AmazonGameCircleProvider: GetProfilePicFor: unknown id");
				return false;
			}
			
			Belviro.Social.Common.UserInfo userInfo = m_profileInfo[userId];

			if (callback != null)
			{
				callback.Invoke(userInfo, true);
			}
			
			return true;
		}

		/// <summary>
		/// Friends without an id are skipped. Existing entries keep their original Name and only
		/// have their picture replaced. The image is instantiated so that the cache holds its own
		/// Texture2D object rather than the friend's.
		/// </summary>
		private void UpdateUserInfo(IEnumerable<IUserProfile> profiles)
		{
			foreach(IUserProfile unityFriend in profiles)
			{
				// ensure valid id
				if (string.IsNullOrEmpty(unityFriend.id))
				{
					Logging.LogError("AmazonGameCircleProvider: UpdateUserInfo: friend with (null) id : " + unityFriend.userName);
					continue;
				}	
				
				// store
				Belviro.Social.Common.UserInfo userInfo;
				if (m_profileInfo.ContainsKey(unityFriend.id))
				{
					// existing
					userInfo = m_profileInfo[unityFriend.id];
				}
				else
				{
					// new
					userInfo = new Belviro.Social.Common.UserInfo
					{
						Id = unityFriend.id,
						Name = unityFriend.userName,
						SocialProviderType = Belviro.Social.Common.SocialProviderType.GameCircle
					};
					m_profileInfo.Add(unityFriend.id, userInfo);
				}
				
				// update image
				if (unityFriend.image != null)
				{
					Logging.Log("AmazonGameCircleProvider: UpdateUserInfo: unityFriend.image != null");
					userInfo.ProfilePic = (Texture2D)GameObject.Instantiate(unityFriend.image);
				}
				else
				{
					// A friend with no image clears any picture cached for that id earlier.
					userInfo.ProfilePic = null;
				}
			}
		}
		
		#endregion

		#region logging in
		
		/// <summary>
		/// On failure login ends at once. On success the player must still be requested, so the
		/// callback waits for AGSPlayerClient_RequestLocalPlayerCompleted.
		/// </summary>
		private void OnLoggedIn(bool success)
		{
			Logging.Log ("AmazonGameCircleProvider: OnLoggedIn success=" + success);
			
			if (success)
			{
				AGSPlayerClient.RequestLocalPlayer(0);
			}
			else
			{
				OnFinishedLogin(false);
			}
		}
		
		private void OnFinishedLogin(bool success)
		{
			if (m_loginCallback != null)
			{
				m_loginCallback.Invoke(success);
				m_loginCallback = null;
			}
		}
		
		/// <summary>
		/// Started by name, so the coroutine takes a single object argument and casts it back.
		/// </summary>
		private void OnLocalPlayerReceived(AGSRequestPlayerResponse playerResponse)
		{
			StartCoroutine("OnLocalPlayerReceivedCoroutine", playerResponse);
		}
		
		private IEnumerator OnLocalPlayerReceivedCoroutine(object playerResponseObject)
		{
			AGSRequestPlayerResponse playerResponse = (AGSRequestPlayerResponse)playerResponseObject;
			
			// Resumes one frame later, so the response is processed outside the AGS event callback
			// that delivered it.
			yield return null;
			if (playerResponse == null)
			{
				Logging.LogError ("AmazonGameCircleProvider: OnLocalPlayerReceived: playerResponse == null");
				OnFinishedLogin(false);
				yield break;
			}

			if (playerResponse.IsError())
			{
				Logging.LogError ("AmazonGameCircleProvider: OnLocalPlayerReceived: playerResponse.IsError() == true: " + playerResponse.error);
				OnFinishedLogin(false);
				yield break;				
			}
			
			if (playerResponse.player == null)
			{
				Logging.LogError ("AmazonGameCircleProvider: OnLocalPlayerReceived: localPlayer.player == null");
				OnFinishedLogin(false);
				yield break;
			}
			
			AGSPlayer localPlayer = playerResponse.player;
			
			// store id
			m_userId = localPlayer.playerId;
			m_userAlias = localPlayer.alias;
			Logging.Log ("AmazonGameCircleProvider: OnLocalPlayerReceived: m_userId = " + m_userId);
			
			// log telemetry
			bool success = !string.IsNullOrEmpty(m_userId);
			// Telemetry is sent before the empty-id check below. An empty player id is therefore
			// still recorded, with Authentication False and no name or id fields.
			TelemetryParams parameters = new TelemetryParams("Authentication", success.ToString());
			if (success)
			{
				parameters.Add("GCUserName", m_userAlias);
				parameters.Add("GCID", m_userId);
			}
			Belviro.Core.SingletonManager.Get<TelemetryManager>().LogEvent("GameCircle", parameters);
			
			if (string.IsNullOrEmpty(m_userId))
			{
				Logging.LogError ("AmazonGameCircleProvider: OnLocalPlayerReceived: playerId is empty");
				OnFinishedLogin(false);
				yield break;
			}
			
			// store user info
			Belviro.Social.Common.UserInfo playerInfo = null;
			// An entry for this id may already exist from an earlier login. It is reused, and
			// IsPlayer is only set when the entry is created here.
			if (m_profileInfo.ContainsKey(m_userId))
			{
				playerInfo = m_profileInfo[m_userId];
			}
			else
			{
				playerInfo = new Belviro.Social.Common.UserInfo
				{
					Id = m_userId,
					IsPlayer = true,
					SocialProviderType = Belviro.Social.Common.SocialProviderType.GameCircle
				};
				m_profileInfo.Add(m_userId, playerInfo);
			}
			
			// store info
			playerInfo.Id = m_userId;
			// Unlike friend entries in UpdateUserInfo, the player's name is overwritten on every
			// login.
			playerInfo.Name = m_userAlias;
			
			// done
			OnFinishedLogin(true);
			
			// get picture
			if (string.IsNullOrEmpty(localPlayer.avatarUrl))
			{
				// With no avatar, listeners are told of the update with false, meaning there is no
				// picture.
				Logging.LogWarning("AmazonGameCircleProvider: OnLocalPlayerReceived: player.avatarUrl is empty");
				
				// callback
				FireOnUserInfoUpdated(playerInfo, false);
			}
			else
			{
				// The login callback has already fired above, so callers see success before the
				// avatar arrives. Yielding on the started coroutine makes FireOnProfilesUpdated
				// below wait until the download attempt ends.
				GetProfilePicCoroutineParameters getProfilePicCoroutineParameters = new GetProfilePicCoroutineParameters
				{
					UserId = m_userId,
					ProfilePicUrl = localPlayer.avatarUrl
				};
				
				yield return StartCoroutine("GetProfilePicCoroutine", getProfilePicCoroutineParameters);
			}

			FireOnProfilesUpdated();
		}

		#endregion

		/// <summary>
		/// Fetches the picture from the URL into the cached UserInfo for UserId. It ends early,
		/// without notifying anyone, if either value is empty or no cache entry exists.
		/// </summary>
		private IEnumerator GetProfilePicCoroutine(object getProfilePicCoroutineParametersObject)
		{
			GetProfilePicCoroutineParameters getProfilePicCoroutineParameters = (GetProfilePicCoroutineParameters)getProfilePicCoroutineParametersObject;
			
			// give coroutine a chance to finish
			yield return null;
			
			if (string.IsNullOrEmpty(getProfilePicCoroutineParameters.UserId))
			{
				Logging.LogError("AmazonGameCircleProvider: GetProfilePicCoroutine: UserId is empty");
				yield break;
			}
			
			if (string.IsNullOrEmpty(getProfilePicCoroutineParameters.ProfilePicUrl))
			{
				Logging.LogError("AmazonGameCircleProvider: GetProfilePicCoroutine: ProfilePicUrl is empty");
				yield break;
			}
			
			Belviro.Social.Common.UserInfo userInfo = null;
			if (m_profileInfo.ContainsKey(getProfilePicCoroutineParameters.UserId))
			{
				userInfo = m_profileInfo[getProfilePicCoroutineParameters.UserId];
			}
			
			if (userInfo == null)
			{
				Logging.LogError("AmazonGameCircleProvider: GetProfilePicCoroutine: Failed to find userInfo for " + getProfilePicCoroutineParameters.UserId);
				yield break;
			}

			// The using block disposes the request once its result has been read, whether the
			// download failed or not.
			using (WWW www = new WWW(getProfilePicCoroutineParameters.ProfilePicUrl))
			{
				yield return www;
				
				if (!string.IsNullOrEmpty(www.error))
				{
					Logging.LogError("AmazonGameCircleProvider: GetProfilePicCoroutine: Failed to download user pic: " + www.error);
				}
				else
				{
					Texture2D tex = www.texture;
					if (tex != null)
					{
						userInfo.ProfilePic = tex;
					}
					else
					{
						Logging.LogError("AmazonGameCircleProvider: GetProfilePicCoroutine: Texture downloaded is null");
					}
				}
			}

			// inform listeners that profile info has been updated
			if (userInfo.ProfilePic != null)
			{
				// If this download failed but an earlier picture exists, listeners are still
				// notified with true. With no picture at all, nothing is fired.
				FireOnUserInfoUpdated(userInfo, true);
			}
		}
	}
}
