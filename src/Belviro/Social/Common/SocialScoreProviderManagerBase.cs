/*
 * Extends the social provider manager for providers that also handle scores, forwarding
 * achievement and leaderboard UI requests to the provider and doing nothing when none exists.
 */
using UnityEngine;

namespace Belviro.Social.Common
{
	public abstract class SocialScoreProviderManagerBase<T> : SocialProviderManagerBase<T>, ISocialScoreProvider
		where T: ProviderBase, ISocialScoreProvider, ISocialProvider
	{
		protected SocialScoreProviderManagerBase()
		{
		}

		#region ISocialScoreProvider implementation

		public void ShowAchievementsUI()
		{
			if (Provider != null)
			{
				Provider.ShowAchievementsUI();
			}
		}

		public void ShowLeaderboardUI()
		{
			if (Provider != null)
			{
				Provider.ShowLeaderboardUI();
			}
		}
		#endregion
	}
}
