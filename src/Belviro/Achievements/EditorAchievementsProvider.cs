/*
 * Back end with no platform service behind it: it always reports itself authenticated, marks every
 * achievement as linked once authentication completes, and turns reports into log lines plus
 * HasReported calls on the achievement.
 */
using Belviro.Achievements;
using System;
using UnityEngine;

namespace Belviro.Achievements
{
    public class EditorAchievementsProvider : AchievementProviderBase
    {
        // Constructor
        public EditorAchievementsProvider()
        {
        }

        // Overrides ProviderBase
        protected override string ProviderName
        {
            get { return "EditorAchievementsProvider"; }
        }

        // Overrides AchievementProviderBase
        public override AchievementProviderType AchievementProviderTypeType
        {
            // Type None, so the GameCenter, GooglePlay and AmazonGameCircle lookups in
            // AchievementManager never select this provider.
            get { return AchievementProviderType.None; }
        }

        // Overrides AchievementProviderBase
        protected override bool IsAutenticated
        {
            // Always true, so OnGameEvent and ReportProgress in the base class always go on to
            // report.
            get { return true; }
        }

        // Overrides AchievementProviderBase
        protected override bool IsAutenticationComplete
        {
            get { return true; }
        }

        // Overrides AchievementProviderBase
        public override void ShowAchievements()
        {
            // Do nothing
        }

        // Overrides AchievementProviderBase
        public override void ShowLeaderboards()
        {
            // Do nothing
        }


        // Overrides AchievementProviderBase
        protected override void ReportProgressToProvider(Achievement achievement)
        {
            // Progress picks the branch: 1 or more calls HasReported(true); above 0, e.g. 0.4,
            // calls HasReported(false); 0 or less does the same only for a visible achievement,
            // and a hidden one is left untouched.
            if (achievement.Progress >= 1f)
            {
                achievement.HasReported(true);
                Logging.Log("EditorAchievementsProvider: ReportProgressToProvider: id=" + achievement.AchievementId + ", progress=" + achievement.Progress);
            }

            else if (achievement.Progress > 0f)
            {
                achievement.HasReported(false);
                Logging.Log("EditorAchievementsProvider: ReportProgressToProvider: id=" + achievement.AchievementId + ", progress=" + achievement.Progress);
            }

            else if (!achievement.IsHidden)
            {
                achievement.HasReported(false);
                Logging.Log("EditorAchievementsProvider: ReportProgressToProvider: id=" + achievement.AchievementId + ", progress=" + achievement.Progress);
            }
        }

        // Overrides AchievementProviderBase
        protected override void ReportProgressToProvider(Achievements.Leaderboard leaderboard)
        {
            // A zero or negative score is not logged, even when the leaderboard is flagged for
            // reporting.
            if (leaderboard.ReportScore && leaderboard.Score > 0)
            {
                Logging.Log("EditorAchievementsProvider: ReportProgressToProvider: id=" + leaderboard.LeaderboardId + ", score=" + leaderboard.Score);
            }
        }

        // Overrides AchievementProviderBase
        public override void OnAuthenticateComplete(bool success)
        {
            Logging.Log("EditorAchievementsProvider: OnAuthenticateComplete: " + success);

            if (success)
            {
                LoadAchievementsAndLeaderboards();
            }
        }

        private void LoadAchievementsAndLeaderboards()
        {
            Logging.Log("EditorAchievementsProvider: LoadAchievementsAndLeaderboards");

            // Set all achievements to found
            foreach (Achievement achievement in AchievementList)
            {
                // Setting SocialLinkFound lets the base ReportProgress(Achievement) pass every
                // achievement to ReportProgressToProvider instead of warning.
                achievement.SocialLinkFound = true;
            }
        }
    }
}
