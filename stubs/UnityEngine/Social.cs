// Stand-in for the Unity engine (UnityEngine): the social platform API (UnityEngine.Social,
// UnityEngine.SocialPlatforms, the local platform and GameCenterPlatform). It stands in for a
// sign-in service that is not there: the local user is signed out (authenticated false, empty id),
// Authenticate and LoadFriends answer false, loads answer empty arrays and reports answer false.
// Answers come back on a later frame, as the service's would; nothing is pretended to succeed.
using System;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine
{
	public static class Social
	{
		private static ISocialPlatform s_active;

		/// <summary>
		/// The platform in use. Until one is set it is Game Center on iPhone and the local
		/// platform elsewhere, as in the engine.
		/// </summary>
		public static ISocialPlatform Active
		{
			get
			{
				if (s_active == null)
				{
					if (Application.platform == RuntimePlatform.IPhonePlayer)
					{
						s_active = new GameCenterPlatform();
					}
					else
					{
						s_active = new Local();
					}
				}
				return s_active;
			}
			set
			{
				s_active = value;
			}
		}

		public static ILocalUser localUser
		{
			get { return Active.localUser; }
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum TimeScope
	{
		AllTime
	}

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
		IUserProfile[] friends { get; }
		bool authenticated { get; }
	}

	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; }
		bool completed { get; }
	}

	public interface IAchievementDescription
	{
		string id { get; }
	}

	public interface IScore
	{
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ReportScore(long score, string board, Action<bool> callback);
		void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		void LoadScores(string leaderboardID, Action<IScore[]> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	/// <summary>
	/// The engine's platform when no service is set. Here nobody can sign in to it.
	/// </summary>
	public class Local : SignedOutPlatform
	{
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	/// <summary>
	/// Game Center. There is no Game Center here, so the player stays signed out and the
	/// native screens and banners are never shown.
	/// </summary>
	public class GameCenterPlatform : SignedOutPlatform
	{
		/// <summary>No banner is shown.</summary>
		public static void ShowDefaultAchievementCompletionBanner(bool value)
		{
		}

		/// <summary>No leaderboard screen is shown.</summary>
		public static void ShowLeaderboardUI(string leaderboardID, TimeScope timeScope)
		{
			Debug.Log("GameCenterPlatform: ShowLeaderboardUI(" + leaderboardID + ", " + timeScope + "): Game Center is not available");
		}
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	/// <summary>
	/// A platform whose player is never signed in: every call answers as such on a later frame.
	/// </summary>
	public abstract class SignedOutPlatform : ISocialPlatform
	{
		private readonly LocalUser m_localUser;

		protected SignedOutPlatform()
		{
			m_localUser = new LocalUser();
		}

		public ILocalUser localUser
		{
			get { return m_localUser; }
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			SocialCallbackQueue.Answer(callback, false);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			SocialCallbackQueue.Answer(callback, false);
		}

		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
			SocialCallbackQueue.Answer(callback, new IAchievementDescription[0]);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			SocialCallbackQueue.Answer(callback, new IAchievement[0]);
		}

		public void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
			SocialCallbackQueue.Answer(callback, new IScore[0]);
		}

		/// <summary>Nothing to show while signed out.</summary>
		public void ShowAchievementsUI()
		{
		}

		/// <summary>Nothing to show while signed out.</summary>
		public void ShowLeaderboardUI()
		{
		}
	}

	/// <summary>The signed-out local player: no id, no name, no friends.</summary>
	public class LocalUser : ILocalUser
	{
		private static readonly IUserProfile[] NoFriends = new IUserProfile[0];

		public string userName
		{
			get { return string.Empty; }
		}

		public string id
		{
			get { return string.Empty; }
		}

		public Texture2D image
		{
			get { return null; }
		}

		public IUserProfile[] friends
		{
			get { return NoFriends; }
		}

		public bool authenticated
		{
			get { return false; }
		}

		/// <summary>Sign-in is not available: answers false.</summary>
		public virtual void Authenticate(Action<bool> callback)
		{
			SocialCallbackQueue.Answer(callback, false);
		}

		/// <summary>No friends can be loaded while signed out: answers false.</summary>
		public void LoadFriends(Action<bool> callback)
		{
			SocialCallbackQueue.Answer(callback, false);
		}
	}

	/// <summary>
	/// Hands answers back on the next frame, never inside the call that asked.
	/// </summary>
	internal static class SocialCallbackQueue
	{
		internal static void Answer<T>(Action<T> callback, T value)
		{
			if (callback != null)
			{
				Engine.Later(() => callback(value));
			}
		}
	}
}
