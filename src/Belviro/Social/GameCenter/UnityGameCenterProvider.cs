/*
 * Implements the score provider on top of Unity's GameCenterPlatform, accessed through
 * Social.Active. Initialise installs a GameCenterPlatform when a different platform is active; the
 * other members first check that Social.Active is still one, and log and return a failure value if
 * not. Login authenticates or reuses an existing session. OnLoggedIn then caches the player in the
 * base class's m_profileInfo, sends telemetry and, on success, calls RefreshInfo, which loads
 * friends into the same dictionary and raises the profiles-updated event. Textures stored there
 * are copies made with Object.Instantiate, and GetProfilePicFor reads only this cache.
 */
using System;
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
	public class UnityGameCenterProvider : Common.SocialScoreProviderBase
	{
		public UnityGameCenterProvider() {}

		protected override string ProviderName
		{
			get { return "UnityGameCenterProvider"; }
		}

		public override bool IsLoggedIn
		{
			get
			{
                // If any other platform is in Social.Active, the user counts as logged out even
                // when that platform's local user is authenticated.
                GameCenterPlatform unityGameCenter = UnityEngine.Social.Active as GameCenterPlatform;
				if (unityGameCenter == null)
				{
					Logging.LogError("UnityGameCenterProvider: UnityEngine.Social.Active is not GameCenterPlatform");
					return false;
				}

				bool result = false;
                if (UnityEngine.Social.Active.localUser != null && UnityEngine.Social.Active.localUser.authenticated)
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
                GameCenterPlatform unityGameCenter = UnityEngine.Social.Active as GameCenterPlatform;
                // Both failure cases here and in Username return string.Empty, never null.
                if (unityGameCenter == null)
				{
					Logging.LogError("UnityGameCenterProvider: UnityEngine.Social.Active is not GameCenterPlatform");
					return string.Empty;
				}
				
                if (UnityEngine.Social.Active.localUser != null && UnityEngine.Social.Active.localUser.authenticated)
				{
                    return UnityEngine.Social.Active.localUser.id;
				}
				
				return string.Empty;
			}
		}
		
		public override string Username
		{
			get
			{
                GameCenterPlatform unityGameCenter = UnityEngine.Social.Active as GameCenterPlatform;
                if (unityGameCenter == null)
				{
					Logging.LogError("UnityGameCenterProvider: UnityEngine.Social.Active is not GameCenterPlatform");
					return string.Empty;
				}
				
                if (UnityEngine.Social.Active.localUser != null && UnityEngine.Social.Active.localUser.authenticated)
				{
                    return UnityEngine.Social.Active.localUser.userName;
				}
				
				return string.Empty;
			}
		}
		
		public override void Initialise(SingletonBehaviour.WaitingFor waitingFor)
		{
			base.Initialise(waitingFor);

			// The flag becomes true only when some platform other than GameCenterPlatform is
			// active. If Social.Active reads as null it stays false and nothing is installed; the
			// check below then logs the error.
			bool needToSetNewPlatformImplementation = false;
			if (UnityEngine.Social.Active != null)
			{
				needToSetNewPlatformImplementation = UnityEngine.Social.Active as GameCenterPlatform == null;
			}

			if (needToSetNewPlatformImplementation)
			{
				Logging.Log("UnityGameCenterProvider: Setting Social.Active to be GameCenterPlatform");
				UnityEngine.Social.Active = new GameCenterPlatform();
			}

			GameCenterPlatform unityGameCenter = UnityEngine.Social.Active as GameCenterPlatform;
			if (unityGameCenter == null)
			{
				Logging.LogError("UnityGameCenterProvider: UnityEngine.Social.Active is not GameCenterPlatform");
			}

			// This is set even when the platform check failed, so initialisation counts as done
			// either way and the other members report the problem when they are called.
			IsInitialised = true;
		}

		public override void Login(SocialProviderDelegate callback)
		{
			Logging.Log("UnityGameCenterProvider: Login");

			GameCenterPlatform unityGameCenter = UnityEngine.Social.Active as GameCenterPlatform;
			if (unityGameCenter == null)
			{
				Logging.LogError("UnityGameCenterProvider: UnityEngine.Social.Active is not GameCenterPlatform");
				if (callback != null)
				{
					callback(false);
				}
			}
			else
			{
                // An already authenticated user skips Authenticate, so OnLoggedIn and the callback
                // run synchronously before Login returns, instead of later from the authentication
                // callback.
                if (UnityEngine.Social.Active.localUser.authenticated)
				{
					OnLoggedIn(true);
					if (callback != null)
					{
						callback(true);
					}
				}
				else
				{
                    // OnLoggedIn runs before the caller's callback, so the player entry and
                    // telemetry are in place by the time the caller hears the result.
                    UnityEngine.Social.Active.localUser.Authenticate((result) => {
							OnLoggedIn(result);
							if (callback != null) 
							{
								callback(result);
							}
						}
					);
				}
			}
		}

		public override void ShowAchievementsUI()
		{
			// When Social.Active is not a GameCenterPlatform, IsLoggedIn already returns false
			// after logging its own platform error, so that case ends here with both messages
			// logged.
			if (!IsLoggedIn)
			{
				Logging.LogError("UnityGameCenterProvider: ShowAchievementsUI: User needs to be authenticated first");
				return;
			}
			
			GameCenterPlatform unityGameCenter = UnityEngine.Social.Active as GameCenterPlatform;
			if (unityGameCenter == null)
			{
				Logging.LogError("UnityGameCenterProvider: UnityEngine.Social.Active is not GameCenterPlatform");
				return;
			}
			
            UnityEngine.Social.Active.ShowAchievementsUI();
		}
		
		public override void ShowLeaderboardUI()
		{
			if (!IsLoggedIn)
			{
				Logging.LogError("UnityGameCenterProvider: ShowLeaderboardUI: User needs to be authenticated first");
				return;
			}

			GameCenterPlatform unityGameCenter = UnityEngine.Social.Active as GameCenterPlatform;
			if (unityGameCenter == null)
			{
				Logging.LogError("UnityGameCenterProvider: UnityEngine.Social.Active is not GameCenterPlatform");
				return;
			}

			// The leaderboard shown depends on the saved game's current location name.
			// AchievementManager maps that name to a leaderboard, and a null result falls back to
			// the platform's general leaderboard screen.
			string currentLocation = SingletonManager.Get<HSecrets.SaveGameBehaviour>().Data.CurrentLocationName;
			Achievements.Leaderboard leaderboard = SingletonManager.Get<AchievementManager>().FindLeaderboardFor(currentLocation);
			if (leaderboard == null)
			{
				Logging.LogError("UnityGameCenterProvider: Failed to find leaderboard for " + currentLocation);
                unityGameCenter.ShowLeaderboardUI(); // Show main leaderboard
            }
			else
			{
				Logging.Log("UnityGameCenterProvider: Showing leaderboard for location " + currentLocation + " with id " + leaderboard.GameCenterId + " (" + leaderboard.GameCenterIdWithoutGroup + ")");
				// The static overload opens the single board named by GameCenterId, scoped to
				// all-time scores; GameCenterIdWithoutGroup is only logged.
				GameCenterPlatform.ShowLeaderboardUI(leaderboard.GameCenterId, UnityEngine.SocialPlatforms.TimeScope.AllTime);
			}
		}
		
		public override void Logout()
		{
		}
		
		/// <summary>
		/// Returns true once the friend load has started, not when it succeeds. On the three early
		/// false returns the callback is never invoked, so the return value is the only signal in
		/// those cases.
		/// </summary>
		public override bool RefreshInfo(SocialProviderDelegate callback)
		{
			GameCenterPlatform unityGameCenter = UnityEngine.Social.Active as GameCenterPlatform;
			if (unityGameCenter == null)
			{
				Logging.LogError("UnityGameCenterProvider: UnityEngine.Social.Active is not GameCenterPlatform");
				return false;
			}

            if (UnityEngine.Social.Active.localUser == null)
			{
				Logging.LogError("UnityGameCenterProvider: RefreshInfo: User not authenticated");
				return false;
			}
			
            if (!UnityEngine.Social.Active.localUser.authenticated)
			{
				Logging.LogError("UnityGameCenterProvider: RefreshInfo: User not authenticated");
				return false;
			}
			
			// Get up-to-date friend information
            UnityEngine.Social.Active.localUser.LoadFriends((result) => {
					Logging.Log("UnityGameCenterProvider: RefreshInfo: LoadFriends result=" + result);
					if (result)
					{
                        // Friends are merged and listeners notified only on success; the callback
                        // receives the result either way.
                        UpdateUserInfo(UnityEngine.Social.Active.localUser.friends);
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
				Logging.LogError("UnityGameCenterProvider: GetProfilePicFor: (null) id");
				return false;
			}
			
			if (!m_profileInfo.ContainsKey(userId))
			{
				Logging.LogError("UnityGameCenterProvider: GetProfilePicFor: unknown id");
				return false;
			}
			
			Common.UserInfo profile = m_profileInfo[userId];
			
			// We don't need to get the profile pics here
			if (callback != null)
			{
				// The answer comes synchronously from the cache with true, and ProfilePic may be
				// null, because pictures are copied in by UpdateUserInfo and OnLoggedIn rather
				// than downloaded here.
				callback(profile, true);
			}

			return true;
		}
		
		private void UpdateUserInfo(IEnumerable<IUserProfile> profiles)
		{
			foreach (IUserProfile unityFriend in profiles)
			{
				// A friend without an id cannot be keyed, so it is logged and skipped. Other
				// friends are added or reused by id, so a friend seen on several refreshes updates
				// one entry.
				if (string.IsNullOrEmpty(unityFriend.id))
				{
					Logging.LogError("UnityGameCenterProvider: friend with (null) id : " + unityFriend.userName);
					continue;
				}
				
				Common.UserInfo result = null;
				if (m_profileInfo.ContainsKey(unityFriend.id))
				{
					result = m_profileInfo[unityFriend.id];
				}
				else
				{
					// A new entry records the id and name once; later refreshes change only
					// ProfilePic, never Name.
					result = new Common.UserInfo()
					{
						Id = unityFriend.id,
						Name = unityFriend.userName,
						SocialProviderType = Common.SocialProviderType.GameCenter,
					};
					m_profileInfo.Add(unityFriend.id, result); // New entry!
				}
				
				// The picture is cloned with Object.Instantiate, so the cached texture is a
				// separate object from the platform's. A missing image clears any earlier picture
				// instead of keeping it.
				if (unityFriend.image != null)
				{
					Logging.Log("UnityGameCenterProvider: OnLoggedIn: unityFriend.image != null");
					result.ProfilePic = (Texture2D)UnityEngine.Object.Instantiate (unityFriend.image);
				}
				else
				{
					result.ProfilePic = null;
				}
			}
		}
		
		private void OnLoggedIn(bool success)
		{
			Logging.Log("UnityGameCenterProvider: OnLoggedIn success=" + success);
			GameCenterPlatform unityGameCenter = UnityEngine.Social.Active as GameCenterPlatform;
			// With another platform active, OnLoggedIn stops here, so no telemetry is sent and no
			// refresh happens.
			if (unityGameCenter == null)
			{
				Logging.LogError("UnityGameCenterProvider: UnityEngine.Social.Active is not GameCenterPlatform");
				return;
			}

            // The player entry is created or updated only for an authenticated local user. A
            // failed login therefore leaves m_profileInfo unchanged, but the telemetry below is
            // still sent.
            if (UnityEngine.Social.Active.localUser != null && UnityEngine.Social.Active.localUser.authenticated)
			{
				// First, get ourselves
				Common.UserInfo me = null;
                // Reusing an existing entry keeps its Name and IsPlayer as first stored; only the
                // picture below is refreshed.
                if (m_profileInfo.ContainsKey(UnityEngine.Social.Active.localUser.id))
				{
                    me = m_profileInfo[UnityEngine.Social.Active.localUser.id];
				}
				else
				{
					me = new Common.UserInfo()
					{
                        Id = UnityEngine.Social.Active.localUser.id,
						IsPlayer = true,
                        Name = UnityEngine.Social.Active.localUser.userName,
						SocialProviderType = Common.SocialProviderType.GameCenter,
					};
                    m_profileInfo.Add(UnityEngine.Social.Active.localUser.id, me); // New entry!
				}
				
                if (UnityEngine.Social.Active.localUser.image != null)
				{
					Logging.Log("UnityGameCenterProvider: OnLoggedIn: UnityEngine.Social.Active.localUser.image != null");
                    me.ProfilePic = (Texture2D)UnityEngine.Object.Instantiate(UnityEngine.Social.Active.localUser.image);
				}
				else
				{
					me.ProfilePic = null;
				}
			}

			// The event value is the success flag as text, "True" or "False"; on success the user
			// name is added both as is and as a SHA-256 Base64 hash from Core.Crypto.Hash with a
			// fixed extra string.
			TelemetryParams eventParameters = new TelemetryParams("Authentication", success.ToString());
			if (success)
			{
                eventParameters.Add("GCUserName", UnityEngine.Social.Active.localUser.userName);
                eventParameters.Add("GCID", Core.Crypto.Hash.ComputeHash(UnityEngine.Social.Active.localUser.userName, Core.Crypto.Hash.Algorithm.sha256Base64, "Belviro"));
			}
			
			SingletonManager.Get<Network.Analytics.TelemetryManager>().LogEvent("GameCenter", eventParameters);

			// Friends are loaded only after a successful login, and RefreshInfo's own false return
			// is ignored here.
			if (success)
			{
				// Refresh the information about the logged-in user(s)
				RefreshInfo(null);
			}
		}
	}
}
