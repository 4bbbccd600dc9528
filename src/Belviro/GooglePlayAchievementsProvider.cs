/*
 * Adapts the shared achievement provider base to Google Play Games. Login state and the
 * achievements and leaderboard screens come from the GooglePlayManager singleton, while progress
 * and scores are sent through PlayGamesPlatform.Instance. Sends are asynchronous, and each
 * callback changes the local achievement or leaderboard only when the send succeeds, so a failed
 * send leaves it as it was. After a successful authentication the provider requests achievement
 * descriptions, and that callback marks every local achievement as linked.
 */
using Belviro.Core;
using GooglePlayGames;
using Belviro.Social.GooglePlay;
using UnityEngine.SocialPlatforms;
using UnityEngine;

namespace Belviro
{
	public class GooglePlayAchievementsProvider : AchievementProviderBase
	{
        protected override string ProviderName {
            get { 
                return "GooglePlayAchievementsProvider";
            }
        }
		
        public override AchievementProviderType AchievementProviderTypeType {
            get {
                return AchievementProviderType.GooglePlay;
            }
        }

        /// <summary>
        /// Both authentication properties are read live from the manager on each access, so this
        /// class keeps no login state of its own.
        /// </summary>
        protected override bool IsAutenticated {
            get {
                return SingletonManager.Get<GooglePlayManager>().IsLoggedIn;
            }
        }

        protected override bool IsAutenticationComplete {
            get {
                return SingletonManager.Get<GooglePlayManager>().IsAuthenticationComplete;
            }
        }

        public override void ShowAchievements()
        {
            SingletonManager.Get<GooglePlayManager>().ShowAchievementsUI();
        }

        public override void ShowLeaderboards()
        {
            SingletonManager.Get<GooglePlayManager>().ShowLeaderboardUI();
        }

        protected override void ReportProgressToProvider(Achievement achievement)
        {
            Logging.Log(string.Format("GooglePlayAchievementsProvider: ReportProgressToProvider: id={0}, progress={1}", achievement.GooglePlayId, achievement.Progress));
            // Progress is a fraction where 1 means done, as the later log multiplies it by 100.
            // Any value at or above 1 is sent as exactly 1.0, so 1.3 is sent as 1.0, and the
            // achievement is marked complete through HasReported(true).
            if (achievement.Progress >= 1f)
            {
                PlayGamesPlatform.Instance.ReportProgress(achievement.GooglePlayId, 1.0, delegate(bool success)
                {
                    if (success)
                    {
                        achievement.HasReported(true);
                        Logging.Log("GooglePlayAchievementsProvider: ReportProgressToProvider: id=" + achievement.GooglePlayId + ", progress=100");
                    }
                    else
                    {
                        Logging.LogWarning("GooglePlayAchievementsProvider: ReportProgressToProvider: ReportProgress: Failed to report completion of achievement " + achievement.AchievementId);
                    }
                });
            }
            else if (achievement.Progress > 0f)
            {
                // A partial value such as 0.4 is sent unchanged and logged as 40. On success
                // HasReported(false) records the send without marking completion.
                PlayGamesPlatform.Instance.ReportProgress(achievement.GooglePlayId, achievement.Progress, delegate(bool success)
                {
                    if (success)
                    {
                        achievement.HasReported(false);
                        Logging.Log(string.Format("GooglePlayAchievementsProvider: ReportProgressToProvider: id={0}, progress={1}", achievement.GooglePlayId, achievement.Progress * 100f));
                    }
                    else
                    {
                        Logging.LogWarning("GooglePlayAchievementsProvider: ReportProgressToProvider: Failed to report progress of achievement " + achievement.AchievementId);
                    }
                });
            }else if (!achievement.IsHidden ) {
                PlayGamesPlatform.Instance.ReportProgress(achievement.GooglePlayId, 0.0, delegate(bool success)
                                                                    {
                    if (success)
                    {
                        achievement.HasReported(false);
                        Logging.Log(string.Format("GooglePlayAchievementsProvider: ReportProgressToProvider: id={0}, progress=0", achievement.GooglePlayId));
                    }
                    else
                    {
                        Logging.LogWarning("GooglePlayAchievementsProvider: ReportProgressToProvider: Failed to report progress of achievement " + achievement.AchievementId);
                    }
                });
            }
        }

        protected override void ReportProgressToProvider(Achievements.Leaderboard leaderboard){
			// Only flagged leaderboards with a positive score are sent. The flag is cleared only
			// on success, so a failed send stays flagged and the score goes out again on a later
			// call.
			if (leaderboard.ReportScore && leaderboard.Score > 0) {
			    PlayGamesPlatform.Instance.ReportScore(leaderboard.Score, leaderboard.GooglePlayId, delegate(bool success)
				{
					if (success)
					{
						leaderboard.ReportScore = false;
						Logging.Log(string.Format("GooglePlayAchievementsProvider: ReportProgressToProvider: id={0}, score={1}", leaderboard.GooglePlayId, leaderboard.Score));
					}
					else
					{
						Logging.LogWarning("GooglePlayAchievementsProvider: ReportProgressToProvider: ReportProgress: Failed to report score for leaderboard " + leaderboard.LeaderboardId);
					}
				});
			}
		}

		public override void OnAuthenticateComplete(bool success)
		{
		    Logging.Log("GooglePlayAchievementsProvider: OnAuthenticateComplete: " + success);
		    if (success)
		    {
		        // On failed authentication nothing is loaded and no achievement is marked as
		        // linked.
		        GooglePlayGames.PlayGamesPlatform.Instance.LoadAchievementDescriptions(OnLoadAchievementDescriptions);
		    }
		}
		
		private void OnLoadAchievementDescriptions(IAchievementDescription[] googlePlayAchievements)
		{
            Logging.Log("GooglePlayAchievementsProvider: OnLoadAchievementDescriptions: not implemented by plugin");

            // The descriptions returned by the platform are not read. Every entry in
            // AchievementList is marked linked, even when the array passed in is empty.
            foreach (var achievement in AchievementList)
            {
                achievement.SocialLinkFound = true;
            }
		}

		private void OnLoadAchievementProgress(IAchievement[] googlePlayAchievements)
		{
		    Logging.Log("GooglePlayAchievementsProvider: OnLoadAchievementProgress: not implemented by plugin");
			// Each platform achievement is matched to a local one by FindAchievement using its id.
			// Ids with no local match are skipped.
			foreach (IAchievement googleAchievement in googlePlayAchievements) 
			{
				Achievement achievement = FindAchievement(googleAchievement.id);
				if (achievement != null) 
				{
					// percentCompleted is a double and is narrowed to float before LoadProgress
					// receives it along with the completed flag.
					achievement.LoadProgress((float)googleAchievement.percentCompleted, googleAchievement.completed);
				}
			}
		    Logging.Log("GooglePlayAchievementsProvider: OnLoadAchievementProgress finished");
		}
	}
}
