/*
 * Drives the map screen's menu buttons. Each click handler first refuses to act while the scene
 * manager is switching scenes, and some also refuse while the tutorial is unfinished. It then
 * reports a generic button event and hands off to the map, replay, shop, invite or
 * scene-transition objects. A small state machine slides the menu tab up with a tween, holds it
 * there for four seconds and slides it back down. Achievement and leaderboard clicks run
 * coroutines that pick the first initialised social provider, log the player in if needed by
 * polling a callback flag, then open that provider's UI; a per-button flag blocks repeat clicks
 * until the run ends.
 */
using System;
using HSecrets.Shop;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.InAppPurchasing;
using Belviro.Social;
using Belviro.Social.Common;
using Belviro.Social.GameCenter;
using Belviro.Social.GameCircle;
using Belviro.Social.GooglePlay;
using UnityEngine;

namespace HSecrets
{
    public class SettingsMediator : MonoBehaviour
    {
        /// <summary>
        /// Local Y of the tab when tucked away; the up value is 675, so a full slide covers 719
        /// units in 0.2 seconds.
        /// </summary>
        private const float MENU_TAB_DOWN_Y_VALUE = -44.0f;
        private const float MENU_TAB_UP_Y_VALUE = 675.0f;

        /// <summary>
        /// Only Down accepts a menu click; the two transitioning states and Up turn further clicks
        /// into no-ops until the tab is back down.
        /// </summary>
        private enum MenuTabState
        {
            Down,
            TransitioningToUp,
            Up,
            TransitioningToDown
        }

        [SerializeField]
        private MapMediator m_mapMediator;

        [SerializeField]
        private ReplayStoryMediator m_replayStoryMediator;

        [SerializeField]
        private SceneTransition m_settingsMenuSceneTransition;

        [SerializeField]
        private GameObject m_menuTab;
        private MenuTabState m_menuTabState;

        /// <summary>
        /// Re-entry guards for the social buttons: set when a click is accepted and cleared on
        /// every exit path of the matching coroutine, so a second tap while one run is in progress
        /// is ignored.
        /// </summary>
        private bool m_achievementsButtonPressed;
        private bool m_leaderboardsButtonPressed;

        private void Start()
        {
            // Snaps the tab into place without a tween, so the state machine starts in Down and
            // the first menu click is accepted.
            SetMenuTabDownImmediate();
        }

        private void SetMenuTabDownImmediate()
        {
            var menuTabLocalPosition = m_menuTab.transform.localPosition;
            menuTabLocalPosition.y = MENU_TAB_DOWN_Y_VALUE;
            m_menuTab.transform.localPosition = menuTabLocalPosition;
            m_menuTabState = MenuTabState.Down;
        }

        /// <summary>
        /// Full cycle from a click: 0.2 seconds rising, 4 seconds up, then another 0.2 seconds
        /// falling, so the tab accepts clicks again about 4.4 seconds later.
        /// </summary>
        private System.Collections.IEnumerator MenuTabTransitionToUp()
        {
            m_menuTabState = MenuTabState.TransitioningToUp;

            // Only Y changes; X and Z are kept from the current local position.
            Vector3 endLocalPosition = m_menuTab.transform.localPosition;
            endLocalPosition.y = MENU_TAB_UP_Y_VALUE;
            TweenPosition.Begin(m_menuTab, 0.2f, endLocalPosition).method = UITweener.Method.EaseIn;

            // Waits as long as the tween lasts, so the state becomes Up when the slide ends.
            yield return new WaitForSeconds(0.2f);
            m_menuTabState = MenuTabState.Up;

            yield return new WaitForSeconds(4.0f);
            // Lowering runs as a separate coroutine, and this one ends here.
            StartCoroutine(MenuTabTransitionToDown());
        }

        private System.Collections.IEnumerator MenuTabTransitionToDown()
        {
            m_menuTabState = MenuTabState.TransitioningToDown;

            Vector3 endLocalPosition = m_menuTab.transform.localPosition;
            endLocalPosition.y = MENU_TAB_DOWN_Y_VALUE;
            TweenPosition.Begin(m_menuTab, 0.2f, endLocalPosition).method = UITweener.Method.EaseIn;

            yield return new WaitForSeconds(0.2f);
            // Back to Down, which lets OnMenuButtonClicked start the next cycle.
            m_menuTabState = MenuTabState.Down;
        }

        public void SendGameEvent(Enum eventType)
        {
            // When the router is not ready, the event is dropped and only an assertion reports it.
            if (SingletonManager.IsReady<GameEventRouter>())
            {
                SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
            }
            else
            {
                DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
            }
        }

        public void OnMenuButtonClicked()
        {
            if (SingletonManager.Get<SceneManager>().IsSwitching())
            {
                return;
            }

            // Clicks while the tab is moving or already up are ignored and send no event.
            if (m_menuTabState == MenuTabState.Down)
            {
                SendGameEvent(MapGameEvent.OtherGenericButtonPressed);
                StartCoroutine(MenuTabTransitionToUp());
            }
        }

        public void OnSettingsButtonClicked()
        {
            if (SingletonManager.Get<SceneManager>().IsSwitching())
            {
                return;
            }

            SendGameEvent(MapGameEvent.OtherGenericButtonPressed);
            m_settingsMenuSceneTransition.TransitionToScene();
        }

        public void OnShopButtonClicked()
        {
            // The shop, replay and friends buttons do nothing until the tutorial is finished; the
            // tutorial check runs before the scene check.
            if (TutorialHelper.IsTutorialFinished() == false)
            {
                return;
            }

            if (SingletonManager.Get<SceneManager>().IsSwitching())
            {
                return;
            }

            SendGameEvent(MapGameEvent.OtherGenericButtonPressed);
            m_mapMediator.StartShopPopup(ShopSection.FrontEnd);
        }

        public void OnSceneReplayButtonClicked()
        {
            if (TutorialHelper.IsTutorialFinished() == false)
            {
                return;
            }

            if (SingletonManager.Get<SceneManager>().IsSwitching())
            {
                return;
            }

            SendGameEvent(MapGameEvent.OtherGenericButtonPressed);
            m_replayStoryMediator.Restart();
        }

        /// <summary>
        /// Turns map input back on after OnFriendsButtonClicked turned it off, whatever the invite
        /// result.
        /// </summary>
        public void SocialHelperInviteFriendsCallback(bool result)
        {
            m_mapMediator.EnableZoomingAndScrolling();
        }

        public void OnFriendsButtonClicked()
        {
            if (TutorialHelper.IsTutorialFinished() == false)
            {
                return;
            }

            if (SingletonManager.Get<SceneManager>().IsSwitching())
            {
                return;
            }

            SendGameEvent(MapGameEvent.OtherGenericButtonPressed);
            // Map zoom and scroll stay off while the invite popup is up;
            // SocialHelperInviteFriendsCallback turns them back on.
            m_mapMediator.DisableZoomingAndScrolling();
            SocialHelper.ShowSocialInviteFriendsPopup("Menu Button", string.Empty, SocialHelperInviteFriendsCallback);
        }

        public void OnAchievementButtonClicked()
        {
            if (m_achievementsButtonPressed)
            {
                return;
            }

            // The flag is set before the scene check so it is taken first, and it is cleared again
            // if the click is then rejected.
            m_achievementsButtonPressed = true;

            if (SingletonManager.Get<SceneManager>().IsSwitching())
            {
                m_achievementsButtonPressed = false;
                return;
            }

            SendGameEvent(MapGameEvent.OtherGenericButtonPressed);

            StartCoroutine(ShowAchievementsCoroutine());
        }

        public void OnLeaderboardsButtonClicked()
        {
            if (m_leaderboardsButtonPressed)
            {
                return;
            }

            m_leaderboardsButtonPressed = true;

            if (SingletonManager.Get<SceneManager>().IsSwitching())
            {
                m_leaderboardsButtonPressed = false;
                return;
            }

            SendGameEvent(MapGameEvent.OtherGenericButtonPressed);

            StartCoroutine(ShowLeaderboardsCoroutine());
        }

        /// <summary>
        /// Yields one frame before choosing a provider, so the lookup and login happen after the
        /// click handler has returned.
        /// </summary>
        private System.Collections.IEnumerator ShowAchievementsCoroutine()
        {
            yield return null;

            // Providers are tried in a fixed order: Game Center, then GameCircle, then Google
            // Play. The first initialised one is used; for example, with only Google Play
            // initialised, the code falls through both earlier checks.
            SocialProviderType socialProviderType = SocialProviderType.None;
            ISocialScoreProvider socialProvider = null;

            if (SingletonManager.Get<GameCenterManager>().IsInitialised)
            {
                socialProviderType = SocialProviderType.GameCenter;
                socialProvider = SingletonManager.Get<GameCenterManager>();
            }
            else if (SingletonManager.Get<AmazonGameCircleManager>().IsInitialised)
            {
                socialProviderType = SocialProviderType.GameCircle;
                socialProvider = SingletonManager.Get<AmazonGameCircleManager>();
            }
            else if (SingletonManager.Get<GooglePlayManager>().IsInitialised)
            {
                socialProviderType = SocialProviderType.GooglePlay;
                socialProvider = SingletonManager.Get<GooglePlayManager>();
            }

            // With no initialised provider, the guard is released and nothing is shown.
            if (socialProvider == null)
            {
                Logging.Log("SettingsMediator: ShowAchievementsCoroutine: No valid Providers");

                m_achievementsButtonPressed = false;
                yield break;
            }

            if (!socialProvider.IsLoggedIn)
            {
                bool isWaitingForLogin = true;
                bool isLoggedIn = false;

                // The callback writes the captured locals, and the loop below polls
                // isWaitingForLogin each frame until the callback has run.
                OnSocialLoginHandler onLoggedIn = (bool result) => { isLoggedIn = result; isWaitingForLogin = false; };

                switch (socialProviderType)
                {
                    case SocialProviderType.GameCenter:
                        SingletonManager.Get<SocialManager>().LoginWithGameCenter("Map", onLoggedIn);
                        break;

                    case SocialProviderType.GameCircle:
                        SingletonManager.Get<SocialManager>().LoginWithGameCircle("Map", onLoggedIn);
                        break;

                    case SocialProviderType.GooglePlay:
                        SingletonManager.Get<SocialManager>().LoginWithGooglePlay("Map", onLoggedIn);
                        break;
                }

                while (isWaitingForLogin)
                {
                    yield return null;
                }

                // A false result from the login callback ends the run without opening the UI.
                if (!isLoggedIn)
                {
                    Logging.Log("SettingsMediator: ShowAchievementsCoroutine: User cancelled login");

                    m_achievementsButtonPressed = false;
                    yield break;
                }
            }

            socialProvider.ShowAchievementsUI();

            // The guard is held for one more frame after the UI call before another click is
            // accepted.
            yield return null;

            m_achievementsButtonPressed = false;
        }

        /// <summary>
        /// Follows the same flow as ShowAchievementsCoroutine with its own guard flag, ending in
        /// the leaderboard UI instead.
        /// </summary>
        private System.Collections.IEnumerator ShowLeaderboardsCoroutine()
        {
            yield return null;

            SocialProviderType socialProviderType = SocialProviderType.None;
            ISocialScoreProvider socialProvider = null;

            if (SingletonManager.Get<GameCenterManager>().IsInitialised)
            {
                socialProviderType = SocialProviderType.GameCenter;
                socialProvider = SingletonManager.Get<GameCenterManager>();
            }
            else if (SingletonManager.Get<AmazonGameCircleManager>().IsInitialised)
            {
                socialProviderType = SocialProviderType.GameCircle;
                socialProvider = SingletonManager.Get<AmazonGameCircleManager>();
            }
            else if (SingletonManager.Get<GooglePlayManager>().IsInitialised)
            {
                socialProviderType = SocialProviderType.GooglePlay;
                socialProvider = SingletonManager.Get<GooglePlayManager>();
            }

            if (socialProvider == null)
            {
                Logging.Log("SettingsMediator: ShowLeaderboardsCoroutine: No valid Providers");

                m_leaderboardsButtonPressed = false;
                yield break;
            }

            if (!socialProvider.IsLoggedIn)
            {
                bool isWaitingForLogin = true;
                bool isLoggedIn = false;

                OnSocialLoginHandler onLoggedIn = (bool result) => { isLoggedIn = result; isWaitingForLogin = false; };

                switch (socialProviderType)
                {
                    case SocialProviderType.GameCenter:
                        SingletonManager.Get<SocialManager>().LoginWithGameCenter("Map", onLoggedIn);
                        break;

                    case SocialProviderType.GameCircle:
                        SingletonManager.Get<SocialManager>().LoginWithGameCircle("Map", onLoggedIn);
                        break;

                    case SocialProviderType.GooglePlay:
                        SingletonManager.Get<SocialManager>().LoginWithGooglePlay("Map", onLoggedIn);
                        break;
                }
                
                while (isWaitingForLogin)
                {
                    yield return null;
                }

                if (!isLoggedIn)
                {
                    Logging.Log("SettingsMediator: ShowLeaderboardsCoroutine: User cancelled login");

                    m_leaderboardsButtonPressed = false;
                    yield break;
                }
            }

            socialProvider.ShowLeaderboardUI();

            yield return null;

            m_leaderboardsButtonPressed = false;
        }
    }
}
