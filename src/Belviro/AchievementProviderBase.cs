/*
 * Shared base for achievement back ends: it gathers the Achievement and Leaderboard components
 * under its game object at Initialise, runs each item's Check coroutine in turn, forwards game
 * events to them as Unity messages, and pushes progress to the platform through the abstract
 * ReportProgressToProvider overloads. Both lists stay null until Initialise runs, so the other
 * public methods must be called after it. Reporting needs IsAutenticated, and per-achievement
 * reporting also needs the achievement's SocialLinkFound flag, which a subclass such as
 * EditorAchievementsProvider sets.
 */
using Belviro.Achievements;
using System.Collections;
using System.Collections.Generic;
using Belviro.Network.Analytics;
using UnityEngine;

namespace Belviro
{
    public abstract class AchievementProviderBase : ProviderBase
    {
        /// <summary>
        /// Both lists are built from child components in Initialise and are null before that.
        /// </summary>
        private List<Achievement>   m_achievementList   = null;
        private List<Belviro.Achievements.Leaderboard>  m_leaderboardList  = null;


        // Virtuals

        public abstract AchievementProviderType AchievementProviderTypeType { get; }
        protected abstract bool IsAutenticated { get; }
        protected abstract bool IsAutenticationComplete { get; }
        public abstract void ShowAchievements();
        public abstract void ShowLeaderboards();
        public abstract void OnAuthenticateComplete(bool success);
        protected abstract void ReportProgressToProvider(Achievement achievement);
        protected abstract void ReportProgressToProvider(Belviro.Achievements.Leaderboard leaderboard);


        // Functions

        public List<Achievement> AchievementList
        {
            get { return m_achievementList; }
        }

        public List<Achievements.Leaderboard> LeaderboardList
        {
            get { return m_leaderboardList; }
        }

        // Overrides ProviderBase
        public override void Initialise(global::CoreBehaviour.SharedDllSourceCode.CoreBehaviour.SingletonBehaviour.WaitingFor waitingFor)
        {
            Logging.Log("AchievementProviderBase: Initialise()");

            base.Initialise(waitingFor);

            // GetComponentsInChildren searches this object and its descendants; an empty result is
            // logged as an error but still gives an empty, non-null list, so later loops just do
            // nothing.
            m_achievementList = new List<Achievement>(GetComponentsInChildren<Achievement>());
            if (m_achievementList.Count == 0)
            {
                Logging.LogError("AchievementProviderBase: Failed to find any Achievements");
            }

            m_leaderboardList = new List<Achievements.Leaderboard>(GetComponentsInChildren<Achievements.Leaderboard>());
            if (m_leaderboardList.Count == 0)
            {
                Logging.LogError("AchievementProviderBase: Failed to find any Leaderboards");
            }

            foreach (Achievements.Leaderboard leaderboard in m_leaderboardList)
            {
                Logging.Log("AchievementProviderBase: leaderboard " + leaderboard.LeaderboardId);
            }
        }

        public IEnumerator CheckAchievementsAndLeaderboards()
        {
            Logging.Log("AchievementProviderBase: CheckAchievementsAndLeaderboards with " + m_achievementList.Count + " achievements and " + m_leaderboardList.Count + " leaderboards");

            // OnAuthenticateComplete(true) runs again here whenever authentication is complete,
            // even though AchievementManager has just called it, so implementations must cope with
            // repeated calls.
            if (IsAutenticationComplete)
            {
                OnAuthenticateComplete(true);
            }

            // Checks run one after another: each yield waits for that item's Check coroutine to
            // end before the next starts, and ReportProgress runs only after every achievement and
            // leaderboard has been checked.
            foreach (Achievement achievement in m_achievementList)
            {
                Achievement localAchievement = achievement;
                yield return StartCoroutine(localAchievement.Check());
            }

            foreach (Achievements.Leaderboard leaderboard in m_leaderboardList)
            {
                Achievements.Leaderboard localLeaderboard = leaderboard;
                yield return StartCoroutine(localLeaderboard.Check());
            }

            ReportProgress();
        }

        public void OnGameEvent(string gameEvent)
        {
            // Authentication is sampled before the broadcasts, so progress is reported only if the
            // provider was authenticated when the event arrived.
            bool wasAuthenticated = IsAutenticated;

            foreach (Achievement achievement in AchievementList)
            {
                // BroadcastMessage calls a method named after gameEvent on the component's object
                // and its children; unlocked achievements are skipped, leaderboards always receive
                // it, and DontRequireReceiver stops objects without such a method from raising an
                // error.
                if (!achievement.IsUnlocked)
                {
                    achievement.BroadcastMessage(gameEvent, SendMessageOptions.DontRequireReceiver);
                }
            }

            foreach (Achievements.Leaderboard leaderboard in LeaderboardList)
            {
                Logging.Log("AchievementProviderBase: OnGameEvent: leaderboard " + leaderboard.LeaderboardId);

                leaderboard.BroadcastMessage(gameEvent, SendMessageOptions.DontRequireReceiver);
            }

            // Only report progress if we are authenticated
            if (wasAuthenticated)
            {
                ReportProgress();
            }
        }

        public void ReportProgress()
        {
            Logging.Log("AchievementProviderBase: ReportProgress()");

            // Without authentication nothing is sent: the error is logged and leaderboards are
            // skipped too.
            if (!IsAutenticated)
            {
                Logging.LogError("AchievementProviderBase: not authenticated");
                return;
            }

            foreach (Achievement achievement in AchievementList)
            {
                Achievement localAchievement = achievement;
                // Only locked achievements are reported from here, so an already unlocked one is
                // not sent again.
                if (!localAchievement.IsUnlocked)
                {
                    ReportProgress(localAchievement);
                }
            }

            ReportLeaderboardProgress();
        }

        public Belviro.Achievements.Leaderboard FindLeaderboardFor(string context)
        {
            // Returns the first leaderboard whose IsLeaderboardFor accepts the context; the
            // default there returns false, so only subclasses that override it can match.
            foreach (Belviro.Achievements.Leaderboard leaderboard in LeaderboardList)
            {
                if (leaderboard.IsLeaderboardFor(context))
                {
                    return leaderboard;
                }
            }

            return null;
        }

        // Privates

        protected virtual void ReportLeaderboardProgress()
        {
            // Only leaderboards flagged with ReportScore go to the provider; subclasses may
            // override this to change the selection.
            foreach (Belviro.Achievements.Leaderboard leaderboard in LeaderboardList)
            {
                Logging.Log("AchievementProviderBase: ReportProgress: leaderboard " + leaderboard.LeaderboardId);

                if (leaderboard.ReportScore)
                {
                    ReportProgressToProvider(leaderboard);
                }
            }
        }

        protected Achievement FindAchievement(string achievementId)
        {
            // Matching goes through CheckId, so any of an item's ids may be passed; the first
            // match wins, and null is returned if none matches.
            foreach (Achievement achievement in AchievementList)
            {
                if (achievement.CheckId(achievementId))
                {
                    return achievement;
                }
            }

            return null;
        }

        protected Belviro.Achievements.Leaderboard FindLeaderboard(string leaderboardId)
        {
            foreach (Belviro.Achievements.Leaderboard leaderboard in LeaderboardList)
            {
                if (leaderboard.CheckId(leaderboardId))
                {
                    return leaderboard;
                }
            }

            return null;
        }

        protected void ReportProgress(Achievement achievement)
        {
            // Progress of 1 or more on a locked achievement is only warned about; the achievement
            // is still passed on below unchanged.
            if (achievement.Progress >= 1f && !achievement.IsUnlocked)
            {
                Logging.LogWarning("AchievementProviderBase: ReportProgress: Achievement " + achievement.name + " (id = " + achievement.AchievementId + ") is reporting complete progress, but not unlocked.");
            }

            // An unlocked achievement is logged and sent to TelemetryManager as an
            // AchievementUnlocked event; ReportProgress() never reaches this branch, since it
            // passes only locked achievements.
            if (achievement.IsUnlocked)
            {
                Logging.Log("AchievementProviderBase: ReportProgress: Achievement " + achievement.name + " (id = " + achievement.AchievementId + ") is complete.");

				TelemetryParams param = new TelemetryParams("ArchievementId", achievement.AchievementId);
                Core.SingletonManager.Get<TelemetryManager>().LogEvent("AchievementUnlocked", param);
            }

            // Without a social link the platform call is skipped and a warning is logged instead.
            if (achievement.SocialLinkFound)
            {
                ReportProgressToProvider(achievement);
            }
            else
            {
                Logging.LogWarning("AchievementProviderBase: ReportProgress: Cannot report on Achievement " + achievement.name + " (id = " + achievement.AchievementId + ") since no social link found with platform.");
            }
        }
    }
}
