/*
 * Connects AchievementProviderBase to Amazon GameCircle through the GameCircleSocial and
 * AmazonGameCircleManager singletons. After a successful sign-in, OnAuthenticateComplete loads
 * achievement descriptions and matches them against the local achievement list by exact id. Only
 * when every local and remote entry matches does it load progress and apply it to the local
 * achievements. Achievement progress is sent as a 0–100 percentage and leaderboard scores are sent
 * per leaderboard. Each report goes through one asynchronous callback, with no waiting between
 * calls.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SocialPlatforms;

using Belviro.Core;
using Belviro.Achievements;
using Belviro.Social.GameCircle;

namespace Belviro
{
    /// <summary>
    /// GameCircleAchievements provider.
    /// </summary>
    public class GameCircleAchievementsProvider : AchievementProviderBase
    {
        /// <summary>
        /// Gets the name of the provider.
        /// </summary>
        /// <value>The name of the provider.</value>
        protected override string ProviderName
        { 
            get
            {
                return "GameCircleAchievementsProvider";
            }
        }

        /// <summary>
        /// Gets the type of the achievement provider.
        /// </summary>
        /// <value>The type of the achievement provider.</value>
        public override AchievementProviderType AchievementProviderTypeType
        {
            get
            {
                return AchievementProviderType.AmazonGameCircle;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is authenticated.
        /// </summary>
        /// <value><c>true</c> if this instance is authenticated; otherwise, <c>false</c>.</value>
        protected override bool IsAutenticated
        {
            get
            {
                // Sign-in state is read from the AmazonGameCircleManager singleton on every
                // access; nothing is kept here.
                return SingletonManager.Get<AmazonGameCircleManager>().IsLoggedIn;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this instance is autentication complete.
        /// </summary>
        /// <value><c>true</c> if this instance is autentication complete; otherwise, <c>false</c>.</value>
        protected override bool IsAutenticationComplete
        {
            get
            {
                return SingletonManager.Get<AmazonGameCircleManager>().IsAuthenticationComplete;
            }
        }

        /// <summary>
        /// Shows the achievements.
        /// </summary>
        public override void ShowAchievements()
        {
            // show custom UI
            if ( SingletonManager.Get<AmazonGameCircleManager>().IsLoggedIn )
            {
                SingletonManager.Get<AmazonGameCircleManager>().ShowAchievementsUI();
            }
        }

        /// <summary>
        /// Shows the leaderboards.
        /// </summary>
        public override void ShowLeaderboards()
        {
            // show custom UI
            if ( SingletonManager.Get<AmazonGameCircleManager>().IsLoggedIn )
            {
                SingletonManager.Get<AmazonGameCircleManager>().ShowLeaderboardUI();
            }
        }

        /// <summary>
        /// Reports the progress to provider.
        /// </summary>
        /// <param name="achievement">Achievement.</param>
        protected override void ReportProgressToProvider(Achievement achievement)
        {
            // Progress is a fraction. Any value of 1.0 or more is sent as 100, and
            // HasReported(true) marks completion only once the callback reports success.
            if ( achievement.Progress >= 1.0f )
            {
                // Reports use GameCircleId. There is no platform-type check;
                // GameCircleSocial.Instance is called directly.
                GameCircleSocial.Instance.ReportProgress( achievement.GameCircleId, 100.0, delegate(bool success)
                                                           {
                    if ( success )
                    {
                        achievement.HasReported(true);
                        Logging.Log( "GameCircleAchievementsProvider: ReportProgressToProvider: id=" + achievement.GameCircleId + " , progress=100" );
                    }
                    else
                    {
                        Logging.LogWarning( "GameCircleAchievementsProvider: ReportProgressToProvider: ReportProgress: Failed to report completion of achievement " + achievement.AchievementId + "(" + achievement.GameCircleId + ")" );
                    }
                }
                );
            }
            else if ( achievement.Progress > 0.0f )
            {
                // For example, Progress 0.4 is sent as 40.0. The log line re-reads Progress when
                // the callback fires, so it can show a newer value.
                GameCircleSocial.Instance.ReportProgress( achievement.GameCircleId, achievement.Progress * 100.0, delegate(bool success)
                                                           {
                    if ( success )
                    {
                        achievement.HasReported(false);
                        Logging.Log( "GameCircleAchievementsProvider: ReportProgressToProvider: id=" + achievement.GameCircleId + " , progress=" + (achievement.Progress * 100.0f) );
                    }
                    else
                    {
                        Logging.LogWarning( "GameCircleAchievementsProvider: ReportProgressToProvider: Failed to report progress of achievement " + achievement.AchievementId + "(" + achievement.GameCircleId + "), progress=" + (achievement.Progress * 100.0f) );
                    }
                }
                );
            }
            // either 0 or hidden not yet triggered
            else if ( !achievement.IsHidden )
            {
                // A hidden achievement with zero or negative progress sends nothing at all.
                GameCircleSocial.Instance.ReportProgress( achievement.GameCircleId, 0.0, delegate(bool success)
                                                           {
                    if ( success )
                    {
                        achievement.HasReported(false);
                        Logging.Log( "GameCircleAchievementsProvider: ReportProgressToProvider: id=" + achievement.GameCircleId + " , progress=0" );
                    }
                    else
                    {
                        Logging.LogWarning( "GameCircleAchievementsProvider: ReportProgressToProvider: Failed to report progress of achievement " + achievement.AchievementId + "(" + achievement.GameCircleId + ")" );
                    }
                }
                );
            }
        }

        /// <summary>
        /// Reports the progress to provider.
        /// </summary>
        /// <param name="leaderboard">Leaderboard.</param>
        protected override void ReportProgressToProvider(Leaderboard leaderboard)
        {
            // Each leaderboard is reported on its own, once, to GameCircleId. ReportScore stays
            // set on failure, so the score is sent again the next time this method runs for that
            // leaderboard.
            if ( leaderboard.ReportScore && leaderboard.Score > 0 )
            {
                // Nothing waits for this callback, so reports for several leaderboards can be in
                // flight at once.
                GameCircleSocial.Instance.ReportScore( leaderboard.Score, leaderboard.GameCircleId, delegate(bool success)
                {
                    if ( success )
                    {
                        leaderboard.ReportScore = false;

                        Logging.Log( "GameCircleAchievementsProvider: ReportProgressToProvider: id=" + leaderboard.GameCircleId + " , score=" + leaderboard.Score );
                    }
                    else
                    {
                        Logging.LogWarning( "GameCircleAchievementsProvider: ReportProgressToProvider: ReportProgress: Failed to report score for leaderboard " + leaderboard.LeaderboardId );
                    }
                }
                );
            }
        }

        /// <summary>
        /// Callback method when authentication is complete.
        /// </summary>
        /// <param name="success"><c>true</c> for a successful authentication; otherwise, <c>false</c>.</param>
        public override void OnAuthenticateComplete(bool success)
        {
            Logging.Log("GameCircleAchievementsProvider: OnAuthenticateComplete: " + success);
            if ( success )
            {
                // Only the description load starts here; there is no completion-banner setting and
                // no score load.
                GameCircleSocial.Instance.LoadAchievementDescriptions(OnLoadAchievementDescriptions);
            }
        }

        /// <summary>
        /// Returns before loading progress if any local achievement or any GameCircle description
        /// is left unmatched. Matched local achievements keep SocialLinkFound set either way.
        /// </summary>
        private void OnLoadAchievementDescriptions(IAchievementDescription[] gameCircleAchievements)
        {
            // map achievements
            Logging.Log("GameCircleAchievementsProvider: OnLoadAchievementDescriptions: loading " + gameCircleAchievements.Length + " achievements");

            bool errorLog = false;
            var report = "Achievement error report\n";

            var foundGameCircleAchievements = new HashSet<IAchievementDescription>();
            foreach ( Achievement achievement in AchievementList )
            {
                bool foundAchievement = false;

                foreach ( IAchievementDescription gameCircleAchievement in gameCircleAchievements )
                {
                    // An exact, case-sensitive ordinal match against either AchievementId or
                    // GameCircleId. For example, a description whose id equals the local
                    // AchievementId matches even if GameCircleId differs.
                    if ( string.CompareOrdinal( gameCircleAchievement.id, achievement.AchievementId ) == 0 || string.CompareOrdinal( gameCircleAchievement.id, achievement.GameCircleId ) == 0 )
                    {
                        foundAchievement = true;
                        foundGameCircleAchievements.Add( gameCircleAchievement );
                        achievement.SocialLinkFound = true;
                    }
                }

                if ( !foundAchievement )
                {
                    errorLog = true;
                    report += "Could not find matching achievement for (local) " + achievement.name + "\n";
                }
            }

            // Equal counts mean every returned description was matched, so the per-description
            // scan runs only when at least one was missed.
            if ( foundGameCircleAchievements.Count != gameCircleAchievements.Length)
            {
                foreach ( IAchievementDescription gameCircleAchievement in gameCircleAchievements )
                {
                    if ( !foundGameCircleAchievements.Contains( gameCircleAchievement ) )
                    {
                        errorLog = true;
                        report += "Could not find matching achievement for GameCircle achievement " + gameCircleAchievement.id + "\n";
                    }
                }
            }

            // Only the error report is logged; the matched count is not.
            if ( errorLog )
            {
                Logging.LogWarning( "GameCircleAchievementsProvider: OnLoadAchievementDescriptions: " + report );
                return;
            }

            // new simple secondary step, to avoid race conditions
            GameCircleSocial.Instance.LoadAchievements(OnLoadAchievementProgress);
        }

        /// <summary>
        /// Raises the load achievement progress event.
        /// </summary>
        /// <param name="gameCircleAchievements">gameCircleAchievements.</param>
        private void OnLoadAchievementProgress(IAchievement[] gameCircleAchievements)
        {
            // Progress arrives on the 0–100 scale and is narrowed to float. Ids that
            // FindAchievement cannot resolve are skipped.
            for ( int i = 0; i < gameCircleAchievements.Length; i++ )
            {
                // find achievement
                Achievement achievement = FindAchievement( gameCircleAchievements[i].id );

                if ( achievement != null )
                {
                    achievement.LoadProgress( (float)gameCircleAchievements[i].percentCompleted, gameCircleAchievements[i].completed );
                }
            }

            Logging.Log( "GameCircleAchievementsProvider: OnLoadAchievementProgress finished" );
        }
    }
}
