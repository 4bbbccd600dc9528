/*
 * Drives the end-of-round summary screen. StartShowingGameSummaryScreen stores the results data,
 * mediator and results state, shows the root, and creates or reuses a leaderboard instance and a
 * score panel instance before passing the data to the panel's UpdateUI. After that, button
 * handlers and challenge callbacks forward to the stored HOSShowingResultsState, HOSMediator or
 * HOSScorePanel, so most methods need the start call to have run first. DestroyScoringScreen tears
 * down both instances and clears their fields, so the next start call builds them again. Social
 * connect and invite-friends popups go through SocialHelper, using the location name read at
 * start.
 */
using UnityEngine;
using Belviro;
using Belviro.Core;
using System;
using System.Collections.Generic;
using Belviro.Social;

namespace HSecrets
{
    public class HOSGameSummaryScreen : MonoBehaviour
    {
        /// <summary>
        /// Set in StartShowingGameSummaryScreen. CanReplayScene, SendGameEvent, GetSceneArguments,
        /// GetMaximumUpgradeLevel and the social buttons dereference it without a null check, so
        /// they need that call to have run.
        /// </summary>
        private HOSMediator             m_hosMediator               = null;
        /// <summary>
        /// Null until the start call; while it is null, the share, skip and replay handlers do
        /// nothing.
        /// </summary>
        private HOSShowingResultsState  m_showingResultsState       = null;
        private GameObject              m_leaderboardInstance       = null;
        private GameObject              m_scorePanelInstance        = null;
        private string                  m_locationName              = null;
        private HOSScorePanel           m_hosScorePanel             = null;
        private MapLeaderboardScreen    m_mapLeaderboardScreen      = null;

        /// <summary>
        /// Blocks repeat invite popups; it is set when a popup opens and cleared only by
        /// SocialHelperInviteFriendsCallback.
        /// </summary>
        private bool                    m_inviteFriendsClicked      = false;

        [SerializeField]
        private GameObject m_gameSummaryScreen_ROOT = null;
        [SerializeField]
        private GameObject m_leaderboardPrefab = null;
        [SerializeField]
        private GameObject m_leaderboardROOT = null;
        [SerializeField]
        private GameObject m_scorePanelPrefab = null;
        [SerializeField]
        private GameObject m_scorePanelROOT = null;

        private GameSummaryScreenData m_data = null;

        /// <summary>
        /// Results handed in by the caller. The screen also writes LeaderboardROOT and
        /// LeaderboardScreen into this object before passing it to the score panel.
        /// </summary>
        public class GameSummaryScreenData
        {
            public int                  ScoreWithoutTimeBonus               = 0;
            public int                  ScoreWithTimeBonusAndMultiplierApplied = 0;
            public int                  TimeBonus                           = 0;
            public bool                 WasCleanerSweepApplied              = false;
            public float                StartClues                          = 0;
            public float                EndClues                            = 0;
            public int                  StartUpgradeLevel                   = 0;
            public int                  EndUpgradeLevel                     = 0;
            public bool                 HaveAwardedClues                    = false;
            public bool                 IsNewHighScore                      = false;
            public List<LeaderboardData> FriendProgressList                 = null;
            public List<LeaderboardData> Leaderboard                        = null;
            public List<Guid>           OtherPlayersPassed                  = null;
            public GameObject           LeaderboardROOT                     = null;
            public MapLeaderboardScreen LeaderboardScreen                   = null;
            public bool                 WasAttemptingCluePieceChallenge     = false;
            public bool                 WasAttemptingBorderPointChallenge   = false;
            public bool                 ChallengeWasPassed                  = false;
            public int                  ChallengeTarget                     = 0;
            public int                  ChallengeGot                        = 0;
            public bool                 WasCreatingFriendChallenge          = false;
            public bool                 WasAttemptingFriendChallenge        = false;
            public bool                 WasAttemptingCharacterChallenge     = false;
        }



        #region Unity Events

        /// <summary>
        /// The root starts hidden, so nothing shows until StartShowingGameSummaryScreen activates
        /// it.
        /// </summary>
        private void Awake()
        {
            if(m_gameSummaryScreen_ROOT != null)
            {
                m_gameSummaryScreen_ROOT.SetActive(false);
            }
        }
        #endregion

        public void StartShowingGameSummaryScreen(HOSShowingResultsState showingResultsState, HOSMediator mediator, GameSummaryScreenData data)
        {
            // Any exception during setup is logged and swallowed, so the screen can be left partly
            // built, with the remaining steps skipped.
            try
            {
                m_data = data;

                m_hosMediator = mediator;
                m_showingResultsState = showingResultsState;

                SaveGame saveGameData = SingletonManager.Get<SaveGameBehaviour>().Data;
                // Read from save data on every call and used later as the location passed to the
                // social popups.
                m_locationName = saveGameData.CurrentLocationName;

                if(m_gameSummaryScreen_ROOT != null)
                {
                    m_gameSummaryScreen_ROOT.SetActive(true);
                }

                if (m_leaderboardPrefab != null && m_leaderboardROOT != null)
                {
                    // The leaderboard root is switched off here and handed to the score panel
                    // through m_data.LeaderboardROOT.
                    m_leaderboardROOT.SetActive(false);

                    m_data.LeaderboardROOT = m_leaderboardROOT;

                    // Instances are created only when none exists, so repeated start calls reuse
                    // the same leaderboard and score panel until DestroyScoringScreen clears them.
                    if (m_leaderboardInstance == null)
                    {
                        m_leaderboardInstance = Instantiate(m_leaderboardPrefab) as GameObject;
                        m_leaderboardInstance.SetParentTransformIdentityLocalTransforms(m_leaderboardROOT);
                        m_leaderboardInstance.layer = m_leaderboardROOT.layer;
                        m_leaderboardInstance.SetLayerInChildren(m_leaderboardROOT.layer);
                        m_leaderboardInstance.SetActive(true);
                    }

                    m_mapLeaderboardScreen = m_leaderboardInstance.GetComponent<MapLeaderboardScreen>();
                    // OnSkipButtonPressed is handed over as a callback, so whenever the
                    // leaderboard invokes it, the results state's skip handler runs.
                    m_mapLeaderboardScreen.Initialise(this.m_locationName,
                        mediator.HosTelemetryTrackerId,
                        this.m_data.Leaderboard, 
                        OnSkipButtonPressed);

                    m_data.LeaderboardScreen = m_mapLeaderboardScreen;
                }

                if (m_scorePanelPrefab != null && m_scorePanelROOT != null)
                {
                    if (m_scorePanelInstance == null)
                    {
                        m_scorePanelInstance = Instantiate(m_scorePanelPrefab) as GameObject;
                        m_scorePanelInstance.SetParentTransformIdentityLocalTransforms(m_scorePanelROOT);
                        m_scorePanelInstance.layer = m_scorePanelROOT.layer;
                        m_scorePanelInstance.SetActive(true);
                    }

                    // Initialise receives this screen, which gives the panel access to its public
                    // methods.
                    m_hosScorePanel = m_scorePanelInstance.GetComponent<HOSScorePanel>();
                    m_hosScorePanel.Initialise(this);
                }

                // This check is separate because the panel stays null when the score panel prefab
                // or root is missing, and in that case no UI update happens.
                if(m_hosScorePanel != null)
                {
                    m_hosScorePanel.UpdateUI(m_data, mediator);
                }
            }
            catch(Exception exception)
            {
                Logging.LogError("HOSGameSummaryScreen: exception " + exception);
            }
        }

        public void OnShareButtonPressed()
        {
            if (m_showingResultsState != null)
            {
                m_showingResultsState.OnShareButtonPressed(m_hosMediator);
            }
        }

        public void OnSkipButtonPressed()
        {
            if (m_showingResultsState != null)
            {
                m_showingResultsState.OnSkipButtonPressed(m_hosMediator);
            }
        }

        public void OnReplayButtonPressed()
        {
            if (m_showingResultsState != null)
            {
                m_showingResultsState.OnReplayButtonPressed(m_hosMediator);
            }
        }

        public bool CanReplayScene(bool challengeWasPassed)
        {
            return m_hosMediator.CanReplayScene(challengeWasPassed);
        }

        #region Social Connection

        /// <summary>
        /// The result argument is not used; SocialHelper.IsLoggedIntoASocialNetwork is checked
        /// instead.
        /// </summary>
        public void SocialHelperConnectCallback(bool result)
        {
            // NOTE: after the connect popup is closed, if we are connected, advance to map screen
            if (SocialHelper.IsLoggedIntoASocialNetwork())
            {
                OnSkipButtonPressed();
            }
        }

        public void OnConnectFBButtonPressed()
        {
            SocialHelper.ShowSocialConnectionPopup(m_locationName, m_hosMediator.HosTelemetryTrackerId, SocialHelperConnectCallback);
        }

        #endregion

        #region Invite Friends

        public void SocialHelperInviteFriendsCallback(bool result)
        {
            m_inviteFriendsClicked = false;
        }

        /// <summary>
        /// NOTE: This button is connected to in the prefab
        /// </summary>
        public void OnInviteFriendsButtonPressed()
        {
            // A second press while a popup is pending is logged and ignored.
            if (m_inviteFriendsClicked)
            {
                Logging.Log("HOSGameSummaryScreen: OnInviteFriendsButtonPressed: m_inviteFriendsClicked = true");
                return;
            }

            m_inviteFriendsClicked = true;
            SocialHelper.ShowSocialInviteFriendsPopup(m_locationName, m_hosMediator.HosTelemetryTrackerId, SocialHelperInviteFriendsCallback);
        }

        #endregion       

        public HOSMediator.SceneArguments GetSceneArguments()
        {
            HOSMediator.SceneArguments args = m_hosMediator.GetSceneArguments();

            return args;
        }

        public void SendGameEvent(Enum eventType)
        {
            m_hosMediator.SendGameEvent(eventType);
        }

        //This is called when the game summary screen is called but there is nothing to show, thus skipping this screen.
        public void AutoSkipScoringScreen()
        {
            // Needs m_hosScorePanel to exist, so it only works after a start call that built the
            // panel and before DestroyScoringScreen.
            m_hosScorePanel.OnScorePanelClicked();
        }

        public void DestroyScoringScreen()
        {
            // Nulling the fields makes the next StartShowingGameSummaryScreen instantiate fresh
            // copies of both prefabs.
            m_hosScorePanel = null;
            Destroy(m_scorePanelInstance);
            m_scorePanelInstance = null;

            m_mapLeaderboardScreen = null;
            Destroy(m_leaderboardInstance);
            m_leaderboardInstance = null;
        }

        #region Challenges

        /// <summary>
        /// These forwards have the same precondition as AutoSkipScoringScreen: the score panel must
        /// still exist.
        /// </summary>
        public void OnFriendChallengeOKButtonClicked()
        {
            m_hosScorePanel.OnFriendChallengeOKButtonClicked();
        }

        public void OnFriendOrCharacterChallengeContinueButtonClicked()
        {
            m_hosScorePanel.OnFriendOrCharacterChallengeContinueButtonClicked();
        }

        public void OnErrorDialogTryAgainPressed()
        {
            m_hosScorePanel.OnErrorDialogTryAgainPressed();
        }

        public void OnErrorDialogCancelPressed()
        {
            m_hosScorePanel.OnErrorDialogCancelPressed();
        }

        #endregion

        /// <summary>
        /// The maximum level comes from the mediator, while the current level and clues come from
        /// LocationHelper, so only the first needs a start call.
        /// </summary>
        public int GetMaximumUpgradeLevel()
        {
            int level = this.m_hosMediator.GetMaximumUpgradeLevel();
            return level;
        }

        public int GetCurrentLocationUpgradeLevel()
        {
            int level = LocationHelper.GetCurrentLocationUpgradeLevel();
            return level;
        }

        public float GetCurrentLocationCluesEarnt()
        {
            float cluesEarnt = LocationHelper.GetCurrentLocationCluesEarnt();
            return cluesEarnt;
        }
    }
}
