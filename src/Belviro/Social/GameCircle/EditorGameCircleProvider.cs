/*
 * Implements the same social provider contract for GameCircle by reading Unity's social local user
 * directly, without the AGS player client. Login authenticates, and OnLoggedIn then caches the
 * player's UserInfo, logs telemetry and calls RefreshInfo to load friends into m_profileInfo, all
 * before the caller's callback runs. The identity properties keep no fields of their own, so each
 * read reflects the local user's current authenticated state. The UI and Logout methods do
 * nothing.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System.Collections.Generic;
using Belviro;
using Belviro.Network.Analytics;

namespace Belviro.Social.GameCircle
{
	public class EditorGameCircleProvider : Belviro.Social.Common.SocialScoreProviderBase
	{
		#region constructor
		
		public EditorGameCircleProvider()
		{
		}
		
		#endregion
		
		#region properties
		
		protected override string ProviderName {
			get {
				return "EditorGameCircleProvider";
			}
		}
		
		public override bool IsLoggedIn
		{
			get
			{
				bool isLoggedIn = false;
				if (GameCircleSocial.Instance.localUser != null &&
				    GameCircleSocial.Instance.localUser.authenticated)
				{
					isLoggedIn = true;
				}
				
				return isLoggedIn;
			}
		}
		
		/// <summary>
		/// Returns null when not authenticated, whereas Username falls back to an empty string.
		/// </summary>
		public override string UserId {
			get
			{
				if (GameCircleSocial.Instance.localUser != null &&
				    GameCircleSocial.Instance.localUser.authenticated)
				{
					return GameCircleSocial.Instance.localUser.id;
				}
				
				return null;
			}
		}

		public override string Username {
			get {
				if (GameCircleSocial.Instance.localUser != null &&
				    GameCircleSocial.Instance.localUser.authenticated)
				{
					return GameCircleSocial.Instance.localUser.userName;
				}
				
				return string.Empty;
			}
		}
		
		#endregion
		
		#region methods
		
		public override void Login(Belviro.Social.Common.SocialProviderDelegate callback)
		{
			Logging.Log("EditorGameCircleProvider: Login");
			
			// OnLoggedIn runs before the callback, so the player's entry exists when the caller is
			// answered. The friend loading it starts may still be pending.
			GameCircleSocial.Instance.localUser.Authenticate((bool result) => 
			                                                 {
				// bespoke handling
				OnLoggedIn(result);
				
	            if (callback != null)
	            {
	                callback.Invoke(result);
	            }
				return;
			});			
		}

		public override void ShowAchievementsUI()
		{
		}
		
		public override void ShowLeaderboardUI()
		{
		}
		
		public override void Logout()
		{
		}
		
		/// <summary>
		/// Returning true means the friend request was started. Unlike the AGS provider,
		/// FireOnProfilesUpdated is only raised when the friends loaded.
		/// </summary>
		public override bool RefreshInfo (Belviro.Social.Common.SocialProviderDelegate callback)
		{
			// ensure logged in
			if (GameCircleSocial.Instance.localUser == null)
			{
				Logging.LogError("EditorGameCircleProvider: RefreshInfo: User not authenticated");
				return false;
			}
			
			if (!GameCircleSocial.Instance.localUser.authenticated)
			{
				Logging.LogError("EditorGameCircleProvider: RefreshInfo: User not authenticated");
				return false;
			}
			
			GameCircleSocial.Instance.localUser.LoadFriends((bool result) => 
			{
				Logging.Log("EditorGameCircleProvider: RefreshInfo: LoadFriends result=" + result);
				
				// update internal info
				if (result)
				{
					UpdateUserInfo(GameCircleSocial.Instance.localUser.friends);
					
					FireOnProfilesUpdated();
				}
				
				// callback
				if (callback != null)
				{
					callback.Invoke(result);
				}
				
				return;
			});
			
			return true;
		}

		public override bool GetProfilePicFor(string userId, Belviro.Social.Common.PictureDownloadedDelegate callback)
		{
			if (string.IsNullOrEmpty(userId))
			{
				Logging.LogError("EditorGameCircleProvider: GetProfilePicFor: (null) id");
				return false;
			}
			
			if (!m_profileInfo.ContainsKey(userId))
			{
				Logging.LogError("EditorGameCircleProvider: GetProfilePicFor: unknown id");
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
		/// Existing entries get the friend's image object assigned directly, not a copy, and their
		/// names are left unchanged. Friends without an id are skipped.
		/// </summary>
		private void UpdateUserInfo(IEnumerable<IUserProfile> profiles)
		{
			foreach (IUserProfile unityFriend in profiles)
			{
				// ensure valid id
				if (string.IsNullOrEmpty(unityFriend.id))
				{
					Logging.LogError("EditorGameCircleProvider: friend with (null) id : " + unityFriend.userName);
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
						ProfilePic = unityFriend.image,
						SocialProviderType = Belviro.Social.Common.SocialProviderType.GameCircle
					};
					m_profileInfo.Add(unityFriend.id, userInfo);
				}
				
				// update image
				userInfo.ProfilePic = unityFriend.image;
			}
		}
		
		#endregion

		#region logging in
		
		/// <summary>
		/// The player entry is written whenever the local user object exists, even when
		/// authentication reported failure.
		/// </summary>
		private void OnLoggedIn(bool success)
		{
			Logging.Log ("EditorGameCircleProvider: OnLoggedIn success=" + success);
			
			// create user info
			if (GameCircleSocial.Instance.localUser != null)
			{
				// ensure not already populated
				Belviro.Social.Common.UserInfo playerInfo = null;
				if (m_profileInfo.ContainsKey(GameCircleSocial.Instance.localUser.id))
				{
					// update existing
					playerInfo = m_profileInfo[GameCircleSocial.Instance.localUser.id];
					playerInfo.ProfilePic = GameCircleSocial.Instance.localUser.image;
				}
				else
				{
					// add new
					playerInfo = new Belviro.Social.Common.UserInfo
					{
						Id = GameCircleSocial.Instance.localUser.id,
						IsPlayer = true,
						Name = GameCircleSocial.Instance.localUser.userName,
						ProfilePic = GameCircleSocial.Instance.localUser.image,
						SocialProviderType = Belviro.Social.Common.SocialProviderType.GameCircle
					};
					m_profileInfo.Add(GameCircleSocial.Instance.localUser.id, playerInfo);
				}
			}
			
			// log telemetry
			TelemetryParams parameters = new TelemetryParams("Authentication", success.ToString());
			if (success)
			{
				parameters.Add("GCUserName", GameCircleSocial.Instance.localUser.userName);
				// GCID here is a hash of the user name, computed by ComputeHash with MD5 and a
				// fixed string argument, not the platform id.
				parameters.Add("GCID", Belviro.Core.Crypto.Hash.ComputeHash(GameCircleSocial.Instance.localUser.userName, Belviro.Core.Crypto.Hash.Algorithm.MD5, "Belviro"));
			}
			// After this event is logged, friends are refreshed without a callback. RefreshInfo
			// logs an error and returns false if the user isn't authenticated, and that result is
			// ignored.
			Belviro.Core.SingletonManager.Get<TelemetryManager>().LogEvent("GameCircle", parameters);
			
			// refresh info
			RefreshInfo(null);
		}

		#endregion
	}

}
