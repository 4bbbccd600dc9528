/*
 * Waits for settings and the three platform services to be ready, initialises its own providers,
 * then hooks each platform's authentication so that the matching achievement provider is told when
 * sign-in succeeds and re-checks its achievements and leaderboards. Public calls either go to
 * every AchievementProviderBase from AllProviders or pick one by its AchievementProviderType, and
 * provider exceptions are logged, not rethrown. The authentication coroutines wait on IsReady,
 * which is set only at the very end of CoroutineInitialise, so provider work never starts before
 * initialisation has finished.
 */
using Belviro.Social.GameCenter;
using Belviro.Social.GooglePlay;
using Belviro.Social.GameCircle;
using System;
using System.Collections;

namespace Belviro
{
    public class AchievementManager : ProviderManager
    {
        // Constructor
        public AchievementManager()
        {
        }

        // Implements ProviderManager
        public override IEnumerator CoroutineInitialise()
        {
            // Each dependency is polled once per frame in a fixed order, and WaitingFor is updated
            // before each wait so it names the service that is blocking start-up.
            WaitingFor.SetIsWaitingFor<PlayerPrefs.PlayerPrefsManager>();
            yield return null;
            while (!Core.SingletonManager.IsReady<PlayerPrefs.PlayerPrefsManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<GameCenterManager>();
            while (!Core.SingletonManager.IsReady<GameCenterManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<GooglePlayManager>();
            while (!Core.SingletonManager.IsReady<GooglePlayManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<AmazonGameCircleManager>();
            while (!Core.SingletonManager.IsReady<AmazonGameCircleManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<HSecrets.SettingData>();
            while (!Core.SingletonManager.IsReady<HSecrets.SettingData>())
            {
                yield return null;
            }

            // From here the wait is on this manager's own setup, and Initialise returns before any
            // provider is looked up below.
            WaitingFor.SetIsWaitingFor<AchievementManager>();
            Initialise();

            GameCenterManager gameCenterManager = Core.SingletonManager.Get<GameCenterManager>();
            GooglePlayManager googlePlayManager = Core.SingletonManager.Get<GooglePlayManager>();
            AmazonGameCircleManager gameCircleManager = Core.SingletonManager.Get<AmazonGameCircleManager>();

            // Subscribing first and then checking IsAuthenticationComplete covers both orders: a
            // sign-in that finished earlier is replayed by hand below, and one that finishes later
            // arrives through the event.
            gameCenterManager.OnAuthenticateComplete += GameCenterManager_OnAuthenticateComplete;
            googlePlayManager.OnAuthenticateComplete += GooglePlayManager_OnAuthenticateComplete;
            gameCircleManager.OnAuthenticateComplete += GameCircleManager_OnAuthenticateComplete;

            if (gameCenterManager.IsAuthenticationComplete)
            {
                GameCenterManager_OnAuthenticateComplete(true);
            }

            if (googlePlayManager.IsAuthenticationComplete)
            {
                GooglePlayManager_OnAuthenticateComplete(true);
            }

            if (gameCircleManager.IsAuthenticationComplete)
            {
                GameCircleManager_OnAuthenticateComplete(true);
            }

            // Setting IsReady last releases any auth coroutines started above, which are parked in
            // their while (!IsReady) loops.
            IsReady = true;
        }
        
        // Functions

        public bool IsAvailable(AchievementProviderType providerTypeToTestFor)
        {
            // Returns false while the provider collection is still null; otherwise true only if a
            // provider of exactly this type is registered.
            if (m_providers == null)
            {
                return false;
            }

            return GetProvider(providerTypeToTestFor) != null;
        }

        public void ShowAchievementsFor(AchievementProviderType providerTypeToTestFor)
        {
            // An unknown provider type is a silent no-op, and any exception from the lookup or
            // from ShowAchievements is logged and swallowed so callers never see it.
            try
            {
                AchievementProviderBase provider = GetProvider(providerTypeToTestFor);
                if (provider != null)
                {
                    provider.ShowAchievements();
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        public void OnGameEvent(string gameEvent)
        {
            // Every provider gets the same event string, and one provider throwing is logged
            // without stopping the rest from being notified.
            foreach (AchievementProviderBase provider in AllProviders<AchievementProviderBase>())
            {
                try
                {
                    provider.OnGameEvent(gameEvent);
                }
                catch (Exception ex)
                {
                    Logging.LogException(ex);
                }
            }
        }

        public Achievements.Leaderboard FindLeaderboardFor(string context)
        {
            // Providers are asked in the order AllProviders yields them and the first non-null
            // answer wins; e.g. if the first returns null and the second finds a match, the
            // second's leaderboard is returned, and a provider that throws is skipped.
            foreach (AchievementProviderBase provider in AllProviders<AchievementProviderBase>())
            {
                try
                {
                    Achievements.Leaderboard leaderboard = provider.FindLeaderboardFor(context);
                    if (leaderboard != null)
                    {
                        return leaderboard;
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogException(ex);
                }
            }

            return null;
        }

        // Privates

        private AchievementProviderBase GetProvider(AchievementProviderType providerTypeToTestFor)
        {
            // Linear search that returns the first provider whose type equals the argument, or
            // null when none matches.
            foreach (AchievementProviderBase provider in AllProviders<AchievementProviderBase>())
            {
                if (provider.AchievementProviderTypeType == providerTypeToTestFor)
                {
                    return provider;
                }
            }

            return null;
        }

        private void GameCenterManager_OnAuthenticateComplete(bool success)
        {
            Logging.Log("AchievementManager: GameCenterManager_OnAuthenticateComplete");

            // A failed sign-in is only logged; on success the work is deferred to a coroutine,
            // since this handler can run before IsReady is set.
            if (success)
            {
                StartCoroutine(GameCenterManager_OnAuthenticateCompleteCoroutine());
            }
        }

        private void GooglePlayManager_OnAuthenticateComplete(bool success)
        {
            Logging.Log("AchievementManager: GooglePlayManager_OnAuthenticateComplete");

            if (success)
            {
                StartCoroutine(GooglePlayManager_OnAuthenticateCompleteCoroutine());
            }
        }

        private void GameCircleManager_OnAuthenticateComplete(bool success)
        {
            Logging.Log("AchievementManager: GameCircleManager_OnAuthenticateComplete");

            if (success)
            {
                StartCoroutine(GameCircleManager_OnAuthenticateCompleteCoroutine());
            }
        }

        /// <summary>
        /// A one-frame yield and the IsReady loop hold the work back until CoroutineInitialise has
        /// finished; then the GameCenter provider, if registered, gets OnAuthenticateComplete(true)
        /// and this coroutine waits for its full achievement and leaderboard check.
        /// </summary>
        private IEnumerator GameCenterManager_OnAuthenticateCompleteCoroutine()
        {
            Logging.Log("AchievementManager: GameCenterManager_OnAuthenticateCompleteCoroutine");

            yield return null;

            while (!IsReady)
            {
                yield return null;
            }

            AchievementProviderBase provider = GetProvider(AchievementProviderType.GameCenter);
            if (provider != null)
            {
                provider.OnAuthenticateComplete(true);

                yield return StartCoroutine(provider.CheckAchievementsAndLeaderboards());
            }
        }

        /// <summary>
        /// Same sequence as the Game Center coroutine, for the GooglePlay provider type.
        /// </summary>
        private IEnumerator GooglePlayManager_OnAuthenticateCompleteCoroutine()
        {
            Logging.Log("AchievementManager: GooglePlayManager_OnAuthenticateCompleteCoroutine");

            yield return null;

            while (!IsReady)
            {
                yield return null;
            }

            AchievementProviderBase provider = GetProvider(AchievementProviderType.GooglePlay);
            if (provider != null)
            {
                provider.OnAuthenticateComplete(true);

                yield return StartCoroutine(provider.CheckAchievementsAndLeaderboards());
            }
        }

        /// <summary>
        /// Same sequence again, for the AmazonGameCircle provider type.
        /// </summary>
        private IEnumerator GameCircleManager_OnAuthenticateCompleteCoroutine()
        {
            Logging.Log("AchievementManager: GameCircleManager_OnAuthenticateCompleteCoroutine");

            yield return null;

            while (!IsReady)
            {
                yield return null;
            }

            AchievementProviderBase provider = GetProvider(AchievementProviderType.AmazonGameCircle);
            if (provider != null)
            {
                provider.OnAuthenticateComplete(true);

                yield return StartCoroutine(provider.CheckAchievementsAndLeaderboards());
            }
        }
    }
}
