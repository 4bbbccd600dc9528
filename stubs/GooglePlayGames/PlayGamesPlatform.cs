// Stand-in for the Google Play Games plugin (GooglePlayGames.PlayGamesPlatform): the members the game
// reaches through Instance. The player is never signed in: achievement and score reports fail on a
// later frame, no descriptions load, no token is issued and no UI or share dialog opens.
using System;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform s_instance;

		private readonly PlayGamesLocalUser m_localUser = new PlayGamesLocalUser();

		public static bool DebugLogEnabled { set { } }

		/// <summary>
		/// Made on first use, as in the plugin.
		/// </summary>
		public static PlayGamesPlatform Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new PlayGamesPlatform();
				}
				return s_instance;
			}
		}

		public ILocalUser localUser
		{
			get { return m_localUser; }
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			AnswerFalse(callback);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			AnswerFalse(callback);
		}

		/// <summary>
		/// Signed out, the plugin answers with no descriptions.
		/// </summary>
		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
			if (callback != null)
			{
				UnityEngine.Engine.Later(() => callback(new IAchievementDescription[0]));
			}
		}

		public void ShowAchievementsUI()
		{
		}

		public void ShowLeaderboardUI()
		{
		}

		public void SignOut()
		{
		}

		/// <summary>
		/// Null: no token is issued to a signed-out player.
		/// </summary>
		public string GetAuthToken(string scope)
		{
			return null;
		}

		public void SpawnShareDialog_Link(string message, string link, string recipientsJson, string selfJson)
		{
		}

		public void SpawnShareDialog_Image(string message, string link, string imagePath, string recipientsJson, string selfJson)
		{
		}

		private static void AnswerFalse(Action<bool> callback)
		{
			if (callback != null)
			{
				UnityEngine.Engine.Later(() => callback(false));
			}
		}
	}
}
