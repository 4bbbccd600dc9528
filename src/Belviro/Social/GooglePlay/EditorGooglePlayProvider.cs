/*
 * Implements the Google Play provider against the Play Games platform's local user without asking
 * it to authenticate. Login reports success at once: OnLoggedIn caches a UserInfo for the local
 * user, logs a GooglePlay telemetry event and calls RefreshInfo. RefreshInfo loads friends only if
 * the platform's local user is already authenticated. The identity properties read the local user
 * on every access. The share, UI and logout methods do nothing, and the share methods return
 * success.
 */
using UnityEngine;
using Belviro.Social.Common;
using Belviro.Network.Analytics;
using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;

namespace Belviro.Social.GooglePlay
{
	public class EditorGooglePlayProvider : GooglePlayProviderBase
	{
		#region constructor
		
		public EditorGooglePlayProvider(){}
		
		#endregion
		
		#region properties
		
		protected override string ProviderName 
		{
			get { return "EditorGooglePlayProvider"; }
		}

		public override bool IsLoggedIn 
		{
			get 
			{
				bool isLoggedIn = false;
				if (GooglePlayGames.PlayGamesPlatform.Instance.localUser != null &&
				    GooglePlayGames.PlayGamesPlatform.Instance.localUser.authenticated)
				{
					isLoggedIn = true;
				}
				
				return isLoggedIn;
			}
		}
		
		public override string UserId 
		{
			get 
			{
				if (GooglePlayGames.PlayGamesPlatform.Instance.localUser != null &&
				    GooglePlayGames.PlayGamesPlatform.Instance.localUser.authenticated)
				{
					return GooglePlayGames.PlayGamesPlatform.Instance.localUser.id;
				}
				
				return null;
			}
		}
		
		public override string Username 
		{
			get 
			{
				if (GooglePlayGames.PlayGamesPlatform.Instance.localUser != null &&
				    GooglePlayGames.PlayGamesPlatform.Instance.localUser.authenticated)
				{
					return GooglePlayGames.PlayGamesPlatform.Instance.localUser.userName;
				}
				
				return string.Empty;
			}
		}
		
		#endregion
		
		#region methods
		
		/// <summary>
		/// No authentication request is made: OnLoggedIn(true) and callback(true) run
		/// synchronously. The caller is therefore told true even when IsLoggedIn reads false
		/// afterwards.
		/// </summary>
		public override void Login(SocialProviderDelegate callback)
		{
			Logging.Log("EditorGooglePlayProvider: Login");
			
			OnLoggedIn(true);
			
            if (callback != null)
            {
                callback.Invoke(true);
            }
		}
		
		public override void ShowAchievementsUI()
		{
		}
		
		public override void ShowLeaderboardUI ()
		{
		}

		public override void Logout()
		{
		}
		
		/// <summary>
		/// Returning true means the friend request was started. FireOnProfilesUpdated is raised
		/// only when the friends loaded, and it runs before callback.
		/// </summary>
		public override bool RefreshInfo (SocialProviderDelegate callback)
		{
			// ensure logged in
			if (GooglePlayGames.PlayGamesPlatform.Instance.localUser == null)
			{
				Logging.LogError("EditorGooglePlayProvider: RefreshInfo: User not authenticated");
				return false;
			}
			
			if (!GooglePlayGames.PlayGamesPlatform.Instance.localUser.authenticated)
			{
				Logging.LogError("EditorGooglePlayProvider: RefreshInfo: User not authenticated");
				return false;
			}
			
			GooglePlayGames.PlayGamesPlatform.Instance.localUser.LoadFriends((bool result) => 
			{
				Logging.Log("EditorGooglePlayProvider: RefreshInfo: LoadFriends result=" + result);
				
				// update internal info
				if (result)
				{
					UpdateUserInfo(GooglePlayGames.PlayGamesPlatform.Instance.localUser.friends);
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
		
		/// <summary>
		/// Answers synchronously from the cache with true, whether or not a picture is stored. An
		/// empty or unknown id returns false and the callback is not called.
		/// </summary>
		public override bool GetProfilePicFor(string userId, PictureDownloadedDelegate callback)
		{
			if (string.IsNullOrEmpty(userId))
			{
				Logging.LogError("EditorGooglePlayProvider: GetProfilePicFor: (null) id");
				return false;
			}
			
			if (!m_profileInfo.ContainsKey(userId))
			{
				Logging.LogError("EditorGooglePlayProvider: GetProfilePicFor: unknown id");
				return false;
			}
			
			UserInfo userInfo = m_profileInfo[userId];
			
			if (callback != null)
			{
				callback.Invoke(userInfo, true);
			}
			
			return true;
		}
		
		/// <summary>
		/// Returns true without posting anything and never calls callback.
		/// </summary>
		public override bool PostShare (string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback)
		{
			return true;
		}
		
		/// <summary>
		/// Same as the overload above: true, with no post and no callback.
		/// </summary>
		public override bool PostShare (string[] userIds, string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback)
		{
			return true;	
		}

		/// <summary>
		/// New entries are tagged GooglePlay. Existing entries keep their name and get the friend's
		/// image object assigned. Friends without an id are skipped.
		/// </summary>
		private void UpdateUserInfo(IEnumerable<UnityEngine.SocialPlatforms.IUserProfile> profiles)
		{
			foreach(UnityEngine.SocialPlatforms.IUserProfile unityFriend in profiles)
			{
				// ensure valid id
				if (string.IsNullOrEmpty(unityFriend.id))
				{
					Logging.LogError("EditorGooglePlayProvider: friend with (null) id : " + unityFriend.userName);
					continue;
				}		

				// store
				UserInfo userInfo;
				if (m_profileInfo.ContainsKey(unityFriend.id))
				{
					// existing
					userInfo = m_profileInfo[unityFriend.id];
				}
				else
				{
					// new
					userInfo = new UserInfo();
					userInfo.Id = unityFriend.id;
					userInfo.Name = unityFriend.userName;
					userInfo.ProfilePic = unityFriend.image;
					userInfo.SocialProviderType = SocialProviderType.GooglePlay;
					m_profileInfo.Add(unityFriend.id, userInfo);
				}

				// update image
				userInfo.ProfilePic = unityFriend.image;
			}
		}
		
		#endregion
		
		#region logging in
		
		/// <summary>
		/// Login always passes true here. The player entry is still only written if the platform
		/// has a local user object.
		/// </summary>
		private void OnLoggedIn(bool success)
		{
			Logging.Log ("EditorGooglePlayProvider: OnLoggedIn success=" + success);

			// create user info
			if (GooglePlayGames.PlayGamesPlatform.Instance.localUser != null)
			{
				// ensure not already populated
				UserInfo playerInfo = null;
				
				if (m_profileInfo.ContainsKey(GooglePlayGames.PlayGamesPlatform.Instance.localUser.id))
				{
					// update existing
					playerInfo = m_profileInfo[GooglePlayGames.PlayGamesPlatform.Instance.localUser.id];
					playerInfo.ProfilePic = GooglePlayGames.PlayGamesPlatform.Instance.localUser.image;
				}
				else
				{
					// add new
					playerInfo = new UserInfo();
					playerInfo.Id = GooglePlayGames.PlayGamesPlatform.Instance.localUser.id;
					playerInfo.IsPlayer = true;
					playerInfo.Name = GooglePlayGames.PlayGamesPlatform.Instance.localUser.userName;
					playerInfo.ProfilePic = GooglePlayGames.PlayGamesPlatform.Instance.localUser.image;
					playerInfo.SocialProviderType = SocialProviderType.GooglePlay;
					m_profileInfo.Add(GooglePlayGames.PlayGamesPlatform.Instance.localUser.id, playerInfo);
				}
			}
			
			// log telemetry
			TelemetryParams parameters = new TelemetryParams("Authentication", success.ToString());
			// The keys reuse the GC-prefixed names of the GameCircle providers, but the event is
			// logged under GooglePlay. GCID is a hash of the user name from ComputeHash with MD5
			// and a fixed string argument.
			if (success)
			{
				parameters.Add("GCUserName", GooglePlayGames.PlayGamesPlatform.Instance.localUser.userName);
				parameters.Add("GCID", Belviro.Core.Crypto.Hash.ComputeHash(GooglePlayGames.PlayGamesPlatform.Instance.localUser.userName, Belviro.Core.Crypto.Hash.Algorithm.MD5, "Belviro"));
			}
			Belviro.Core.SingletonManager.Get<TelemetryManager>().LogEvent("GooglePlay", parameters);
			
			// Friends load only if the platform user is authenticated. Otherwise this logs an
			// error and returns false, and that result is ignored.
			RefreshInfo(null);
		}
		
		#endregion
	}
}
