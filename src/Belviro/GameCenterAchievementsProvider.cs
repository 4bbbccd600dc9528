/*
 * Connects the achievement and leaderboard logic of AchievementProviderBase to Game Center through
 * Unity's Social API. After a successful sign-in, OnAuthenticateComplete starts two independent
 * paths. On one, achievement descriptions are loaded and matched to the local list, and only if
 * every entry matches is per-achievement progress fetched and applied. On the other, a coroutine
 * loads scores for each leaderboard one at a time. Achievement progress is sent per achievement as
 * a percentage, while leaderboard scores are sent only by the ReportLeaderboardProgress coroutine,
 * which posts each score under two ids in turn. Most reporting and callback methods first check
 * that Social.Active is a GameCenterPlatform.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

using Belviro.Core;
using Belviro.Achievements;
using Belviro.Social.GameCenter;

namespace Belviro
{
    /// <summary>
    /// GameCenterAchievements provider.
    /// </summary>
    public class GameCenterAchievementsProvider : AchievementProviderBase
    {
        /// <summary>
        /// Gets the name of the provider.
        /// </summary>
        /// <value>The name of the provider.</value>
        protected override string ProviderName
        { 
            get
            {
                return "GameCenterAchievementsProvider";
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
                return AchievementProviderType.GameCenter;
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
                // Both authentication flags come straight from the GameCenterManager singleton;
                // this provider keeps no sign-in state of its own.
                return SingletonManager.Get<GameCenterManager>().IsLoggedIn;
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
                return SingletonManager.Get<GameCenterManager>().IsAuthenticationComplete;
            }
        }

        /// <summary>
        /// Shows the achievements.
        /// </summary>
        public override void ShowAchievements()
        {
            // show default GameCenter UI
            if ( SingletonManager.Get<GameCenterManager>().IsLoggedIn )
            {
                // When the player is not logged in, the call is skipped with no message, so a
                // caller cannot tell from here whether the UI opened.
                SingletonManager.Get<GameCenterManager>().ShowAchievementsUI();
            }
        }

        /// <summary>
        /// Shows the leaderboards.
        /// </summary>
        public override void ShowLeaderboards()
        {
            // show default GameCenter UI
            if ( SingletonManager.Get<GameCenterManager>().IsLoggedIn )
            {
                SingletonManager.Get<GameCenterManager>().ShowLeaderboardUI();
            }
        }

        /// <summary>
        /// Reports the progress to provider.
        /// </summary>
        /// <param name="achievement">Achievement.</param>
        protected override void ReportProgressToProvider(Achievement achievement)
        {
            // The cast only checks the active platform type; the reports below still go through
            // Social.Active. On any other platform, reporting stops with an error log.
            var gcPlatform = UnityEngine.Social.Active as GameCenterPlatform;
            if ( gcPlatform == null )
            {
                Logging.LogError("GameCenterAchievementsProvider: UnityEngine.Social.Active is not GameCenterPlatform");
                return;
            }

            // Game Center calls use the id without its group part; GameCenterId appears only in
            // log text in this method.
            var groupId = achievement.GameCenterIdWithoutGroup;

            // don't mess about, just send through percentages
            if ( achievement.Progress >= 1.0f )
            {
                // Progress is a fraction mapped to Game Center's 0–100 scale. Any value of 1.0 or
                // more is sent as exactly 100, and HasReported(true) marks completion only after
                // Game Center confirms success.
                UnityEngine.Social.Active.ReportProgress( groupId, 100.0, delegate(bool success)
                {
                    if ( success )
                    {
                        achievement.HasReported(true);
                        Logging.Log( "GameCenterAchievementsProvider: ReportProgressToProvider: id=" + achievement.GameCenterId + " (" + groupId + "), progress=100" );
                    }
                    else
                    {
                        Logging.LogWarning( "GameCenterAchievementsProvider: ReportProgressToProvider: ReportProgress: Failed to report completion of achievement " + achievement.AchievementId + "(" + groupId + ")" );
                    }
                }
                );
            }
            else if ( achievement.Progress > 0.0f )
            {
                // Partial progress is scaled, e.g. 0.25 is sent as 25.0. The callback logs
                // Progress as read when it runs, which can differ from the value sent if progress
                // changed in between.
                UnityEngine.Social.Active.ReportProgress( groupId, achievement.Progress * 100.0, delegate(bool success)
                {
                    if ( success )
                    {
                        achievement.HasReported(false);
                        Logging.Log( "GameCenterAchievementsProvider: ReportProgressToProvider: id=" + achievement.GameCenterId + " (" + groupId + "), progress=" + (achievement.Progress * 100.0f) );
                    }
                    else
                    {
                        Logging.LogWarning( "GameCenterAchievementsProvider: ReportProgressToProvider: Failed to report progress of achievement " + achievement.AchievementId + "(" + groupId + "), progress=" + (achievement.Progress * 100.0f) );
                    }
                }
                );
            }
            // either 0 or hidden not yet triggered
            else if ( !achievement.IsHidden )
            {
                // Zero or negative progress is sent as 0 only for visible achievements. A hidden
                // achievement with no progress sends nothing, so no callback runs and HasReported
                // is not called.
                UnityEngine.Social.Active.ReportProgress( groupId, 0.0, delegate(bool success)
                {
                    if ( success )
                    {
                        achievement.HasReported(false);
                        Logging.Log( "GameCenterAchievementsProvider: ReportProgressToProvider: id=" + achievement.GameCenterId + " (" + groupId + "), progress=0" );
                    }
                    else
                    {
                        Logging.LogWarning( "GameCenterAchievementsProvider: ReportProgressToProvider: Failed to report progress of achievement " + achievement.AchievementId + "(" + groupId + ")" );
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
            // scores are reported later by ReportLeaderboardProgress
        }

        /// <summary>
        /// Callback method when authentication is complete.
        /// </summary>
        /// <param name="success"><c>true</c> for a successful authentication; otherwise, <c>false</c>.</param>
        public override void OnAuthenticateComplete(bool success)
        {
            // On any other platform nothing is loaded, and the success flag is not even logged.
            var gcPlatform = UnityEngine.Social.Active as GameCenterPlatform;
            if ( gcPlatform == null )
            {
                Logging.LogError("GameCenterAchievementsProvider: UnityEngine.Social.Active is not GameCenterPlatform");
                return;
            }

            Logging.Log("GameCenterAchievementsProvider: OnAuthenticateComplete: " + success);
            if ( success )
            {
                // Starts the description-then-progress path. The banner setting and the score
                // coroutine below run without waiting for it.
                UnityEngine.Social.Active.LoadAchievementDescriptions(OnLoadAchievementDescriptions);

                // Lets Game Center show its own banner when an achievement completes.
                GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);

                // load leaderboard
                StartCoroutine( LoadScoresAsync() );
            }
        }

        /// <summary>
        /// Loads scores for each leaderboard in LeaderboardList in sequence. The fetched scores are
        /// only counted in the log and are not stored anywhere in this class.
        /// </summary>
        private IEnumerator LoadScoresAsync()
        {
            // Yields one frame first, so the first LoadScores call happens after
            // OnAuthenticateComplete has returned.
            yield return null;

            foreach ( Leaderboard leaderboard in LeaderboardList )
            {
                Leaderboard localLeaderboard = leaderboard;   // for closure
                // This flag is shared with the callback: the loop below yields every frame until
                // the callback clears it. If LoadScores never invokes the callback, the coroutine
                // stays on this leaderboard.
                var waitForLeaderboard = true;

                Logging.Log("GameCenterAchievementsProvider: LoadScoresAsync: loading scores for leaderboard " + localLeaderboard.GameCenterIdWithoutGroup );

                System.Action<IScore[]> loadScoresCallback = delegate(IScore[] scores)
                {
                    // A null array is logged as null rather than read for its length.
                    if ( scores != null)
                    {
                        Logging.Log("GameCenterAchievementsProvider: LoadScoresAsync: scores for leaderboard " + localLeaderboard.GameCenterIdWithoutGroup + " is " + scores.Length );
                    }
                    else
                    {
                        Logging.Log("GameCenterAchievementsProvider: LoadScoresAsync: scores for leaderboard " + localLeaderboard.GameCenterIdWithoutGroup + " is null" );
                    }
                    waitForLeaderboard = false;
                };

                UnityEngine.Social.Active.LoadScores(localLeaderboard.GameCenterIdWithoutGroup, loadScoresCallback);

                while ( waitForLeaderboard )
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Report leaderboard progress and score on the submit timer callback.
        /// </summary>
        protected override void ReportLeaderboardProgress()
        {
            // Runs as a coroutine because each score report waits for its callback before the next
            // one starts.
            StartCoroutine( ReportLeaderboardProgressCoroutine() );
        }

        /// <summary>
        /// Reports the leaderboard progress coroutine.
        /// </summary>
        /// <returns>The leaderboard progress coroutine.</returns>
        private IEnumerator ReportLeaderboardProgressCoroutine()
        {
            // Yields one frame before touching Social.Active, so the reports start after the
            // caller has returned.
            yield return null;

            var gcPlatform = UnityEngine.Social.Active as GameCenterPlatform;
            if ( gcPlatform == null )
            {
                Logging.LogError("GameCenterAchievementsProvider: UnityEngine.Social.Active is not GameCenterPlatform");
                yield break;
            }

            foreach ( Leaderboard leaderboard in LeaderboardList )
            {
                var localLeaderboard = leaderboard; // for closure

                Logging.Log( "GameCenterAchievementsProvider: ReportProgressToProvider: reporting score for leaderboard " + localLeaderboard.GameCenterIdWithoutGroup );

                // ReportScore acts as a pending flag that a successful report clears, so scores
                // that have not changed are skipped on later runs.
                if (!localLeaderboard.ReportScore)
                {
                    continue;
                }

                // only report positive scores
                if ( localLeaderboard.Score <= 0 )
                {
                    continue;
                }

                var reportSuccess = false;
                var waitForLeaderboard = true;

                // The first report goes to the id without the group part. A success clears
                // ReportScore, but the second report below is still sent, because the flag was
                // checked before either call.
                System.Action<bool> reportScoreGroupCallback = delegate( bool success )
                {
                    if ( success )
                    {
                        localLeaderboard.ReportScore = false;
                        reportSuccess = true;
                        Logging.Log("GameCenterAchievementsProvider: ReportProgressToProvider: id=" + localLeaderboard.GameCenterIdWithoutGroup + ", score=" + localLeaderboard.Score);
                    }
                    else
                    {
                        Logging.LogWarning("GameCenterAchievementsProvider: ReportProgressToProvider: ReportProgress: Failed to report score for leaderboard " + localLeaderboard.LeaderboardId + ", id = " + localLeaderboard.GameCenterIdWithoutGroup );
                    }
                    waitForLeaderboard = false;
                };
                
                UnityEngine.Social.Active.ReportScore( localLeaderboard.Score, localLeaderboard.GameCenterIdWithoutGroup, reportScoreGroupCallback );
                
                while ( waitForLeaderboard )
                {
                    yield return null;
                }

                // Reset so the same wait loop can be reused for the second report.
                waitForLeaderboard = true;

                System.Action<bool> reportScoreCallback = delegate( bool success )
                {
                    if ( success )
                    {
                        localLeaderboard.ReportScore = false;
                        reportSuccess = true;
                        Logging.Log("GameCenterAchievementsProvider: ReportProgressToProvider: id=" + localLeaderboard.GameCenterId + ", score=" + localLeaderboard.Score);
                    }
                    else
                    {
                        Logging.LogWarning("GameCenterAchievementsProvider: ReportProgressToProvider: ReportProgress: Failed to report score for leaderboard " + localLeaderboard.LeaderboardId + ", id = " + localLeaderboard.GameCenterId );
                    }
                    waitForLeaderboard = false;
                };
                
                // The same score, e.g. 1200, is reported again under the full GameCenterId. A
                // success from either of the two calls is enough to clear ReportScore.
                UnityEngine.Social.Active.ReportScore( localLeaderboard.Score, localLeaderboard.GameCenterId, reportScoreCallback );
                
                while ( waitForLeaderboard )
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Matches the local achievements and the descriptions Game Center returned against each
        /// other in both directions before any progress is loaded.
        /// </summary>
        private void OnLoadAchievementDescriptions(IAchievementDescription[] gameCenterAchievements)
        {
            var gcPlatform = UnityEngine.Social.Active as GameCenterPlatform;
            if ( gcPlatform == null )
            {
                Logging.LogError("GameCenterAchievementsProvider: UnityEngine.Social.Active is not GameCenterPlatform");
                return;
            }

            // map achievements
            Logging.Log("GameCenterAchievementsProvider: OnLoadAchievementDescriptions: loading " + gameCenterAchievements.Length + " achievements");

            bool errorLog = false;
            var report = "Achievement error report\n";

            // Collects each description matched by at least one local achievement. The set counts
            // a description once even when several local achievements match it.
            var foundGameCenterAchievements = new HashSet<IAchievementDescription>();
            foreach ( Achievement achievement in AchievementList )
            {
                bool foundAchievement = false;

                foreach ( IAchievementDescription gameCenterAchievement in gameCenterAchievements )
                {
                    // CheckId decides the match. One local achievement may match several
                    // descriptions, and each match sets SocialLinkFound.
                    if ( achievement.CheckId(gameCenterAchievement.id) )
                    {
                        foundAchievement = true;
                        foundGameCenterAchievements.Add( gameCenterAchievement );
                        achievement.SocialLinkFound = true;
                    }
                }

                if ( !foundAchievement )
                {
                    errorLog = true;
                    report += "Could not find matching achievement for (local) " + achievement.name + "\n";
                }
            }

            // If the set holds as many descriptions as were returned, every returned description
            // was matched and the scan is skipped. For example, 10 returned but 9 matched triggers
            // the scan, which reports the unmatched one.
            if ( foundGameCenterAchievements.Count != gameCenterAchievements.Length)
            {
                foreach ( IAchievementDescription gameCenterAchievement in gameCenterAchievements )
                {
                    if ( !foundGameCenterAchievements.Contains( gameCenterAchievement ) )
                    {
                        errorLog = true;
                        report += "Could not find matching achievement for gamecenter achievement " + gameCenterAchievement.id + "\n";
                    }
                }
            }

            Logging.Log( "GameCenterAchievementsProvider: OnLoadAchievementDescriptions: ours = " + foundGameCenterAchievements.Count + " (gamecenter = " + gameCenterAchievements.Length + ")" );

            // A mismatch in either direction, e.g. one local achievement missing on Game Center,
            // stops here. Progress is not loaded, though any SocialLinkFound flags already set
            // stay set.
            if ( errorLog )
            {
                Logging.LogWarning( "GameCenterAchievementsProvider: OnLoadAchievementDescriptions: " + report );
                return;
            }

            // new simple secondary step, to avoid race conditions
            UnityEngine.Social.Active.LoadAchievements(OnLoadAchievementProgress);
        }

        /// <summary>
        /// Raises the load achievement progress event.
        /// </summary>
        /// <param name="gameCenterAchievements">gameCenterAchievements.</param>
        private void OnLoadAchievementProgress(IAchievement[] gameCenterAchievements)
        {
            var gcPlatform = UnityEngine.Social.Active as GameCenterPlatform;
            if ( gcPlatform == null )
            {
                Logging.LogError("GameCenterAchievementsProvider: OnLoadAchievementProgress: UnityEngine.Social.Active is not GameCenterPlatform");
                return;
            }

            // Ids that FindAchievement cannot resolve are skipped silently. Matched achievements
            // receive percentCompleted on the 0–100 scale, narrowed from double to float, together
            // with the completed flag.
            for ( int i = 0; i < gameCenterAchievements.Length; i++ )
            {
                // find achievement
                Achievement achievement = FindAchievement( gameCenterAchievements[i].id );

                if ( achievement != null )
                {
                    achievement.LoadProgress( (float)gameCenterAchievements[i].percentCompleted, gameCenterAchievements[i].completed );
                }
            }

            Logging.Log( "GameCenterAchievementsProvider: OnLoadAchievementProgress finished" );
        }
    }
}
