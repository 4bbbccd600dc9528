/*
 * Wraps Unity's Social.localUser as a score provider for editor runs, and never changes
 * Social.Active. Login authenticates, then OnLoggedIn caches the local player in the base class's
 * m_profileInfo, sends a telemetry event and calls RefreshInfo. RefreshInfo loads friends, merges
 * them into the same dictionary and raises the profiles-updated event. GetProfilePicFor only reads
 * that dictionary, so it finds a user only after these steps have added them. The achievements,
 * leaderboard and logout methods do nothing.
 */
using System.Collections.Generic;
using CoreBehaviour.SharedDllSourceCode.CoreBehaviour;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

using SocialProviderDelegate = Belviro.Social.Common.SocialProviderDelegate;
using PictureDownloadedDelegate = Belviro.Social.Common.PictureDownloadedDelegate;
using TelemetryParams = Belviro.Network.Analytics.TelemetryParams;
using SingletonManager = Belviro.Core.SingletonManager;

namespace Belviro.Social.GameCenter
{
	public class EditorGameCenterProvider : Common.SocialScoreProviderBase
	{
		public EditorGameCenterProvider() {}

		protected override string ProviderName
		{
			get { return "EditorGameCenterProvider"; }
		}

		public override bool IsLoggedIn
		{
			get
			{
				bool result = false;
				if (UnityEngine.Social.localUser != null && UnityEngine.Social.localUser.authenticated)
				{
					result = true;
				}

				return result;
			}
		}
		
		public override string UserId
		{
			get
			{
				if (UnityEngine.Social.localUser != null && UnityEngine.Social.localUser.authenticated)
				{
					return UnityEngine.Social.localUser.id;
				}
				
				// When the user is not signed in this returns null, whereas Username below returns
				// string.Empty.
				return null;
			}
		}
		
		public override string Username
		{
			get
			{
				if (UnityEngine.Social.localUser != null && UnityEngine.Social.localUser.authenticated)
				{
					return UnityEngine.Social.localUser.userName;
				}
				
				return string.Empty;
			}
		}
		
		public override void Login(SocialProviderDelegate callback)
		{
			Logging.Log("EditorGameCenterProvider: Login");

			// OnLoggedIn runs before the caller's callback, so by the time the caller hears the
			// result the player entry exists and the telemetry event has been sent.
			UnityEngine.Social.localUser.Authenticate((result) => {
					OnLoggedIn(result);
					if (callback != null) 
					{
						callback(result);
					}
				}
			);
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
		/// Returns true once the friend load has started, not when it succeeds; the real outcome
		/// reaches callback later. On either early false return the callback is never invoked.
		/// </summary>
		public override bool RefreshInfo(SocialProviderDelegate callback)
		{
			if (UnityEngine.Social.localUser == null)
			{
				Logging.LogError("EditorGameCenterProvider: RefreshInfo: User not authenticated");
				return false;
			}
			
			if (!UnityEngine.Social.localUser.authenticated)
			{
				Logging.LogError("EditorGameCenterProvider: RefreshInfo: User not authenticated");
				return false;
			}
			
			// Get up-to-date friend information
			UnityEngine.Social.localUser.LoadFriends((result) => {
					Logging.Log("EditorGameCenterProvider: RefreshInfo: LoadFriends result=" + result);
					if (result)
					{
						// Friends are merged and listeners notified only when the load succeeds;
						// the callback still receives false on failure.
						UpdateUserInfo(UnityEngine.Social.localUser.friends);
						FireOnProfilesUpdated();
					}
					
					if (callback != null)
					{
						callback(result);
					}
				}
			);
			
			return true;
		}
		
		public override bool GetProfilePicFor(string userId, PictureDownloadedDelegate callback)
		{
			if (string.IsNullOrEmpty(userId))
			{
				Logging.LogError("EditorGameCenterProvider: GetProfilePicFor: (null) id");
				return false;
			}
			
			if (!m_profileInfo.ContainsKey(userId))
			{
				Logging.LogError("EditorGameCenterProvider: GetProfilePicFor: unknown id");
				return false;
			}
			
			Common.UserInfo profile = m_profileInfo[userId];
			
			// We don't need to get the profile pics here
			if (callback != null)
			{
				// The cached profile is handed back at once with true, even when its ProfilePic is
				// null, because pictures are stored during UpdateUserInfo and OnLoggedIn rather
				// than fetched here.
				callback(profile, true);
			}

			return true;
		}
		
		private void UpdateUserInfo(IEnumerable<IUserProfile> profiles)
		{
			foreach (IUserProfile unityFriend in profiles)
			{
				// A friend without an id cannot be keyed in m_profileInfo, so it is logged and
				// skipped.
				if (string.IsNullOrEmpty(unityFriend.id))
				{
					Logging.LogError("EditorGameCenterProvider: friend with (null) id : " + unityFriend.userName);
					continue;
				}
				
				Common.UserInfo result = null;
				if (m_profileInfo.ContainsKey(unityFriend.id))
				{
					result = m_profileInfo[unityFriend.id];
				}
				else
				{
					result = new Common.UserInfo()
					{
						Id = unityFriend.id,
						Name = unityFriend.userName,
						ProfilePic = unityFriend.image,
						SocialProviderType = Common.SocialProviderType.GameCenter,
					};
					m_profileInfo.Add(unityFriend.id, result); // New entry!
				}
				// An existing entry keeps the Name it was created with and only its picture is
				// refreshed; the platform's own texture reference is stored, not a copy.
				result.ProfilePic = unityFriend.image;
			}
		}
		
		private void OnLoggedIn(bool success)
		{
			Logging.Log("EditorGameCenterProvider: OnLoggedIn success=" + success);
			// This checks only for a local user, not authentication, so the player entry is
			// created even when success is false, keyed by whatever id localUser reports at that
			// moment.
			if (UnityEngine.Social.localUser != null)
			{
				// First, get ourselves
				Common.UserInfo me = null;
				if (m_profileInfo.ContainsKey(UnityEngine.Social.localUser.id))
				{
					me = m_profileInfo[UnityEngine.Social.localUser.id];
					me.ProfilePic = UnityEngine.Social.localUser.image;
				}
				else
				{
					me = new Common.UserInfo()
					{
						Id = UnityEngine.Social.localUser.id,
						IsPlayer = true,
						Name = UnityEngine.Social.localUser.userName,
						ProfilePic = UnityEngine.Social.localUser.image,
						SocialProviderType = Common.SocialProviderType.GameCenter,
					};
					m_profileInfo.Add(UnityEngine.Social.localUser.id, me); // New entry!
				}
			}

			// The event value is the success flag as text, "True" or "False"; on success the user
			// name is added both as is and as a SHA-256 Base64 hash from Core.Crypto.Hash with a
			// fixed extra string.
			TelemetryParams eventParameters = new TelemetryParams("Authentication", success.ToString());
			if (success)
			{
				eventParameters.Add("GCUserName", UnityEngine.Social.localUser.userName);
				eventParameters.Add("GCID", Core.Crypto.Hash.ComputeHash(UnityEngine.Social.localUser.userName, Core.Crypto.Hash.Algorithm.sha256Base64, "Belviro"));
			}
			
			// After the event, RefreshInfo runs whether or not login succeeded; when the user is
			// not authenticated it only logs an error and returns false.
			SingletonManager.Get<Network.Analytics.TelemetryManager>().LogEvent("GameCenter", eventParameters);
			
			// Refresh the information about the logged-in user(s)
			RefreshInfo(null);
		}
	}
}
