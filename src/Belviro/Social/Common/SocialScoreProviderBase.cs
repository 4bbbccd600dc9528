/*
 * Abstract social provider adding the achievement and leaderboard UI operations every concrete
 * score provider must implement.
 */
using UnityEngine;

namespace Belviro.Social.Common
{
	public abstract class SocialScoreProviderBase : SocialProviderBase, ISocialScoreProvider
	{
		#region ISocialScoreProvider implementation

		public abstract void ShowAchievementsUI();
		public abstract void ShowLeaderboardUI();

		#endregion

		protected SocialScoreProviderBase()
		{
		}
	}
}
