/*
 * End-of-round mediator state. On a normal start it computes the time bonus, applying the cleaner
 * sweep multiplier and rounding up to 500, and adds it to the score display. It then works out
 * clue pieces under the challenge and tutorial rules, credits them, updates the high score and
 * leaderboard, notifies passed players, and fills the summary screen and telemetry. A restarted
 * start, after the shop, only shows the replay popup and overlay. Button handlers run after that.
 * Share sends gift requests at most once per instance, skip leads to a dialogue scene or the map,
 * and replay checks energy before replaying or choosing a mode.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Belviro;
using Belviro.Core;
using Belviro.Social;
using Belviro.Social.Data;

namespace HSecrets
{
	public class HOSShowingResultsState : I_HOSMediatorState
	{
		#region I_HOSMediatorState methods

        /// <summary>
        /// Set on the first share press made while the network is ready, and never cleared in this
        /// class, so later presses return early.
        /// </summary>
        private bool m_shareButtonClicked = false;
        private float m_roundTime;
        /// <summary>
        /// Filled in DoNormalStart and trimmed to the detective bonus limit; OnShareButtonPressed
        /// picks its recipients from it.
        /// </summary>
        private List<LeaderboardData> m_friendProgressList;
			
		public override void Start(HOSMediator mediator, bool wasRestarted)
		{
            // A restarted start skips all scoring, so a restart awards no clues and makes no high
            // score update.
            if (!wasRestarted)
            {
                DoNormalStart(mediator);
            }
            else
            {
                mediator.InstantiateReplayAfterShopPopup(); 
                mediator.ShowScreenOverlay();
            }
		}

        private void DoNormalStart(HOSMediator mediator)
        {
			mediator.SendGameEvent(HOSGameEvent.ShowingResultsStarted, this);

			SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
			SaveGame.LocationStatus locationStatus = saveGame.GetCurrentLocationStatus();
            
            // The round time is kept as a float for telemetry and rounded to an int for the bonus
            // lookup.
            m_roundTime = mediator.GetRoundTimeInt(this);
            int roundTimeInt = Mathf.RoundToInt(m_roundTime);
            int timeBonus = mediator.GetTimeBonus(roundTimeInt, this);
            float multiplier = 1.0f;
            // The multiplier changes only when there is a positive bonus and the cleaner sweep is
            // active; otherwise it stays 1.0 and WasCleanerSweepApplied is false.
            if (timeBonus > 0)
            {
                if (mediator.IsCleanerSweepActive())
                {
                    multiplier = mediator.GetCleanerSweepMultiplier();
                    timeBonus = (int)(timeBonus * multiplier);
                }
            }

			int numToRoundTo = 500;
			// For example, 1200 / 500 = 2.4, which rounds up to 3 and gives a bonus of 1500; exact
			// multiples such as 1500 stay unchanged.
			timeBonus = Mathf.CeilToInt((float)timeBonus / (float)numToRoundTo) * numToRoundTo; //round up to nearest 500
            
            HOSScoreDisplay scoreDisplay = mediator.GetScoreDisplay();
            // The display state is updated before the bonus is added, so the totals read next
            // already include the time bonus.
            mediator.UpdateScoreDisplayState(this);
            mediator.IncreaseTimeBonus(timeBonus, this);
            int totalScore = scoreDisplay.GetTotalScore();
            int itemsFound = scoreDisplay.GetItemsFound();

			SettingData settingData = SingletonManager.Get<SettingData>();
			int maximumUpgradeLevel = settingData.MaximumUpgradeLevel;
			int currentClueUpgradeLevel = locationStatus.ClueUpgradeLevel;
			float currentClues = locationStatus.CluesEarnt;
			Logging.Log("HOSShowingResultsState: clueUpgradeLevel = " + currentClueUpgradeLevel);
            
			// Clues can be earned only while the fractional clue count is below the maximum
			// upgrade level.
			bool canEarnCluePieces = (currentClues < maximumUpgradeLevel);
			SettingData.LocationUpgradeData cLocationUpgradeData = settingData.FindLocationUpgradeData(locationStatus.Name, currentClueUpgradeLevel);

			float cluesPiecesToEarn = 0f;
            bool wasAttemptingCluePieceChallenge = false;
            bool wasAttemptingBorderPointChallenge = false;
            bool challengeWasPassed = false;
            int challengeTarget = 0;
            int challengeGot = 0;
            bool isCreatingFriendChallenge = false;
            bool wasAttemptingFriendChallenge = false;
            bool wasAttemptingCharacterChallenge = false;
            bool isTrainStationTutorialRound = false;

			if (canEarnCluePieces)
			{
                // The next whole clue above the current count. With 2.4 clues the limit is 3 and
                // 0.6 remains; at 10 items per clue that needs 6 items, so 4 found earns 0.4 and 8
                // found is capped at 0.6. With a whole count such as 2.0, a full 1.0 remains.
                float clueLimit = Mathf.Floor(currentClues + 1.0f);
                float amountTillCompletingNextClue = clueLimit - currentClues;
                float itemsNeededToCompleteClue = cLocationUpgradeData.ItemsNeededToCollectClue;
                float itemsNeededTillNextClue = amountTillCompletingNextClue * itemsNeededToCompleteClue;
                float collectedItemsFloat = (float) itemsFound;
                if (collectedItemsFloat < itemsNeededTillNextClue)
				{
                    cluesPiecesToEarn = (float)itemsFound / itemsNeededToCompleteClue;
				}
				else // can complete the clue
				{
                    cluesPiecesToEarn = amountTillCompletingNextClue;
				}
				// The debug flag always fills up to the next whole clue.
				if (SingletonManager.Get<GameState>().DEBUG_QuickFillCluePieces)
				{
                    cluesPiecesToEarn = amountTillCompletingNextClue;
				}

                if (ChallengeHelper.CurrentClueRequiresCluePieceChallenge())
                {
                    if (ChallengeHelper.IsAttemptingCluePieceChallenge())
                    {
                        wasAttemptingCluePieceChallenge = true;

                        challengeTarget = ChallengeHelper.GetCluePieceChallengeTarget();
                        challengeGot = mediator.GetCluePieceChallengeGot();

                        // A failed clue piece challenge earns nothing, while a pass clears the
                        // flag and completes the clue.
                        if (!ChallengeHelper.HasPassedCluePieceChallenge(mediator))
                        {
                            cluesPiecesToEarn = 0.0f;
                        }
                        else
                        {
                            ChallengeHelper.ClearCluePieceChallengeFlag();
                            cluesPiecesToEarn = amountTillCompletingNextClue;

                            challengeWasPassed = true;
                        }
                    }
                    else
                    {
                        // Outside the challenge, gains stop just short of the next whole clue. For
                        // example, 2.4 clues can rise to at most 2.995, so the cap is 0.595.
                        float maxClueToEarn = Mathf.Floor(currentClues) + 0.995f;
                        float maximumCluesToGain = maxClueToEarn - currentClues;
                        cluesPiecesToEarn = Math.Min(cluesPiecesToEarn, maximumCluesToGain);
                    }
				}

                // No more than one whole clue can be earned in a round.
                if (cluesPiecesToEarn > 1.0f)
                {
                    cluesPiecesToEarn = 1f;
                }
                // Tutorial hard coding
                if (locationStatus.Name == "ENG_trainStation" &&
                    locationStatus.ClueUpgradeLevel == 1)
                {
                    cluesPiecesToEarn = 1f;
                    isTrainStationTutorialRound = true;
                }

                float afterClues = currentClues + cluesPiecesToEarn;
                // The total is capped at the maximum. For example, with a maximum of 5 and 4.8
                // clues, an earn of 0.6 becomes 0.2.
                if (afterClues > maximumUpgradeLevel)
                {
                    cluesPiecesToEarn = maximumUpgradeLevel - currentClues;
                }
			}

            // From here on, a border point, friend or character challenge, or creating a friend
            // challenge, sets the award to zero, overriding every calculation above.
            if (ChallengeHelper.IsAttemptingBorderPointChallenge())
            {
                cluesPiecesToEarn = 0f;
                wasAttemptingBorderPointChallenge = true;
                challengeWasPassed = mediator.WasBorderPointChallengePassed();
                challengeTarget = mediator.GetBorderPointChallengeTarget();
                challengeGot = mediator.GetBorderPointChallengeGot();

                if (challengeWasPassed)
                {
                    // The border point challenge is marked complete only when it was passed.
                    BorderPointHelper.MarkBorderPointChallengeAsComplete();
                }
            }
            
            wasAttemptingFriendChallenge = ChallengeHelper.IsAttemptingFriendChallenge();
            if (wasAttemptingFriendChallenge)
            {
                cluesPiecesToEarn = 0f;
            }

            wasAttemptingCharacterChallenge = ChallengeHelper.IsAttemptingCharacterChallenge();
            if (wasAttemptingCharacterChallenge)
            {
                cluesPiecesToEarn = 0f;

                GameState gameState = SingletonManager.Get<GameState>();
                ChallengeRequestData challengeRequestData = gameState.ChallengeSocialRequest.ChallengeRequestData;
                // The target comes from the request's B value, and passing needs strictly more
                // than the target, so a tie fails.
                challengeTarget = challengeRequestData.B;
                challengeGot = mediator.GetCharacterChallengeGot();
                challengeWasPassed = challengeGot > challengeTarget;
            }

            isCreatingFriendChallenge = ChallengeHelper.IsCreatingFriendChallenge();
            if (isCreatingFriendChallenge)
            {
                // These asserts document that creating a friend challenge cannot coincide with
                // attempting any other challenge.
                DebugUtils.Assert(!wasAttemptingCluePieceChallenge, "Was creating a friend challenge, shouldn't have been attempting a clue piece challenge at the same time!");
                DebugUtils.Assert(!wasAttemptingBorderPointChallenge, "Was creating a friend challenge, shouldn't have been attempting a border point challenge at the same time!");
                DebugUtils.Assert(!wasAttemptingFriendChallenge, "Was creating a friend challenge, shouldn't have been attempting a friend challenge at the same time!");
                DebugUtils.Assert(!wasAttemptingCharacterChallenge, "Was creating a friend challenge, shouldn't have been attempting a character challenge at the same time!");
                cluesPiecesToEarn = 0f;
            }

            // update our balances
			InGameCurrencyHelper.IncreaseCluesFromHOS(cluesPiecesToEarn);

            // Tutorial hard coding
            if (isTrainStationTutorialRound)
            {
                // The counter is reset only after the tutorial clue has been credited above.
                mediator.ResetCluesSinceLastDialogueSceneCounter();
            }

            m_friendProgressList = SingletonManager.Get<SocialManager>().GetFriendProgressListFor(saveGame.CurrentLocationName, false);

            // Only the first DetectiveBonusFriendLimit entries count. For example, with a limit of
            // 5 and a reward of 10, seven friends give 5 × 10 = 50.
            if (m_friendProgressList.Count > settingData.DetectiveBonusFriendLimit)
            {
                m_friendProgressList = m_friendProgressList.GetRange(0, settingData.DetectiveBonusFriendLimit);
            }

            int detectiveBonusReward = settingData.DetectiveBonusRewardPGCAmount;
            int totalDetectiveBonus = m_friendProgressList.Count * detectiveBonusReward;

            // The full detective team achievement fires once the trimmed list reaches the limit.
            if (m_friendProgressList.Count >= settingData.DetectiveBonusFriendLimit)
            {
                SingletonManager.Get<AchievementManager>().OnGameEvent("OnFullDetectiveTeam");
            }

			// This is read from the same location status after the clues are credited and is
			// reported as the end level, against the start level read before.
			int clueUpgradeLevel = locationStatus.ClueUpgradeLevel;
            float cluesEarnAfter = currentClues + cluesPiecesToEarn;
            int highScore = saveGame.GetHighScore();
            int oldHighScore = 0;
            bool newHighScore = false;

            // A true result means the stored high score rose, and the social data is saved only in
            // that case.
            if (SingletonManager.Get<SocialManager>().UpdateHighScore(saveGame.CurrentLocationName, highScore, out oldHighScore))
            {
                newHighScore = true;
                SingletonManager.Get<AchievementManager>().OnGameEvent("OnHighscoreUpdated");

                SingletonManager.Get<SocialManager>().Save();
            }

            List<LeaderboardData> leaderboard = SingletonManager.Get<SocialManager>().CreateLeaderboardFor(saveGame.CurrentLocationName);

            List<Guid> otherPlayersPassed = new List<Guid>();

            Logging.Log("HOSShowingResultsState: currentLocationName=" + saveGame.CurrentLocationName + ", oldHighScore=" + oldHighScore +
                ", newHighScore=" + highScore + ",leaderboard.Count=" + leaderboard.Count);

            if (leaderboard.Count > 0)
            {
                // The top-of-leaderboard achievement fires only when the first entry is the
                // player.
                LeaderboardData topPlayerData = leaderboard[0];
                if (topPlayerData != null)
                {
                    if (topPlayerData.UserProfile.IsPlayer)
                    {
                        SingletonManager.Get<AchievementManager>().OnGameEvent("OnTopOfLeaderboard");
                    }
                }
            }

            // Players are counted as passed only when a previous positive high score was beaten.
            // For example, moving from 10000 to 15000 passes a non-NPC friend on 12000, but not
            // one on 15000 or 9000.
            if (oldHighScore > 0 && highScore > oldHighScore)
            {
                foreach (LeaderboardData data in leaderboard)
                {
                    // Bot players don't get notifications
                    if (data.UserProfile.IsNPC)
                    {
                        continue;
                    }
                    else if (data.HighScore >= oldHighScore 
                        && data.HighScore < highScore)
                    {
                        otherPlayersPassed.Add(data.UserProfile.UserId);
                    }
                }
            }

            Logging.Log("HOSShowingResultsState: otherPlayersPassed.Count=" + otherPlayersPassed.Count);

            if (otherPlayersPassed.Count > 0)
            {
                SingletonManager.Get<HSecrets.Notifications.GameNotificationManager>().SendLeaderboardPassedNotification(saveGame.CurrentLocationName, otherPlayersPassed);
            }

            mediator.ShowScreenOverlay();

            HOSGameSummaryScreen gameSummaryScreen = mediator.GetGameSummaryScreen();

            HOSGameSummaryScreen.GameSummaryScreenData gameSummaryScreenData = new HOSGameSummaryScreen.GameSummaryScreenData();
            // Max keeps the score without the bonus from going negative when the bonus exceeds the
            // total.
            gameSummaryScreenData.ScoreWithoutTimeBonus = Math.Max(0, totalScore - timeBonus);
            gameSummaryScreenData.ScoreWithTimeBonusAndMultiplierApplied = totalScore;
            gameSummaryScreenData.TimeBonus = timeBonus;
            gameSummaryScreenData.WasCleanerSweepApplied = multiplier > 1.0f;
            gameSummaryScreenData.StartClues = currentClues;
            gameSummaryScreenData.EndClues = cluesEarnAfter;
            gameSummaryScreenData.StartUpgradeLevel = currentClueUpgradeLevel;
            gameSummaryScreenData.EndUpgradeLevel = clueUpgradeLevel;
            gameSummaryScreenData.HaveAwardedClues = cluesPiecesToEarn > 0f;
            gameSummaryScreenData.IsNewHighScore = newHighScore;
            gameSummaryScreenData.FriendProgressList = m_friendProgressList;
            gameSummaryScreenData.Leaderboard = leaderboard;
            gameSummaryScreenData.OtherPlayersPassed = otherPlayersPassed;
            gameSummaryScreenData.WasAttemptingCluePieceChallenge = wasAttemptingCluePieceChallenge;
            gameSummaryScreenData.WasAttemptingBorderPointChallenge = wasAttemptingBorderPointChallenge;
            gameSummaryScreenData.ChallengeWasPassed = challengeWasPassed;
            gameSummaryScreenData.ChallengeTarget = challengeTarget;
            gameSummaryScreenData.ChallengeGot = challengeGot;
            gameSummaryScreenData.WasCreatingFriendChallenge = isCreatingFriendChallenge;
            gameSummaryScreenData.WasAttemptingFriendChallenge = wasAttemptingFriendChallenge;
            gameSummaryScreenData.WasAttemptingCharacterChallenge = wasAttemptingCharacterChallenge;

            // The summary screen gets this state and the mediator so that its buttons can call
            // back into the handlers below.
            gameSummaryScreen.StartShowingGameSummaryScreen(this, mediator, gameSummaryScreenData);

            HSecretsTelemetry.PostOnRoundFinished(mediator, scoreDisplay, totalDetectiveBonus, cluesPiecesToEarn, cluesEarnAfter, currentClueUpgradeLevel, clueUpgradeLevel, 
                m_roundTime, itemsFound, wasAttemptingCluePieceChallenge, wasAttemptingBorderPointChallenge, challengeWasPassed, challengeTarget, challengeGot, 
                isCreatingFriendChallenge, wasAttemptingFriendChallenge, wasAttemptingCharacterChallenge);
        }

		public override void Finish(HOSMediator mediator)
		{
            mediator.SendGameEvent(HOSGameEvent.ShowingResultsFinished, this);

            mediator.HideScreenOverlay();

            mediator.DestroyScoringScreen();
            mediator.DestroyReplayAfterShopPopup();
		}

		public override void Update(HOSMediator mediator)
		{
		}

        #endregion

        #region HOSShowingResultsState

        public void OnShareButtonPressed(HOSMediator mediator)
        {
            // The network check comes before the once-only guard, so a press while offline does
            // not use up the share.
            bool isNetworkReady = SetupNetworking.IsNetworkReady;
            if (!isNetworkReady)
            {
                SingletonManager.Get<SetupNetworking>().ShowConnectionErrorDialog();
                return;
            }

            if (m_shareButtonClicked)
            {
                Logging.Log("HOSShowingResultsState: OnShareButtonPressed: m_shareButtonClicked = true");
                return;
            }
            m_shareButtonClicked = true;

            Logging.Log("HOSShowingResultsState: OnShareButtonPressed");

            List<UserProfile> recipients = new List<UserProfile>();

            // Recipients are drawn from the trimmed friend list only, skipping NPCs, the player
            // and profiles with no Facebook id.
            foreach (LeaderboardData data in m_friendProgressList)
            {
                // Don't send to NPCs, the current player or friends without a Facebook id
                if (data.UserProfile.IsNPC)
                {
                    continue;
                }
                else if (data.UserProfile.IsPlayer)
                {
                    continue;
                }
                else if (string.IsNullOrEmpty(data.UserProfile.FacebookId))
                {
                    continue;
                }
                
                recipients.Add(data.UserProfile);
            }

            // If there are no eligible recipients nothing is sent, but the share flag stays set.
            if (recipients.Count > 0)
            {
                SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
                string locationName = saveGame.CurrentLocationName;
                int premiumCurrency = SingletonManager.Get<SettingData>().DetectiveBonusRewardPGCAmount;

                HSecretsTelemetry.PostDetectiveBonusShareButtonPressed(
                    mediator, recipients.Count, locationName, premiumCurrency);

                SingletonManager.Get<SocialRequestManager>().SendPremiumCurrencyGiftRequests(
                    recipients,
                    locationName,
                    mediator.HosTelemetryTrackerId,
                    premiumCurrency,
                    null);
            }
        }

        public void OnSkipButtonPressed(HOSMediator mediator)
        {
            Logging.Log("HOSShowingResultsState: OnSkipButtonPressed");
            
            mediator.SendGameEvent(HOSGameEvent.GenericButtonPressed, this);

			// The tutorial scene takes priority, then any pending dialogue scene; otherwise a
			// possible advert plays before the map transition.
			if (TutorialHelper.GetTutorialState() == SaveGame.TutorialState.TrainStationCongratulations)
			{
				mediator.StartTutorialDialogueScene("Tutorial_TrainStation_SC01");
			}
            else if (DialogueSceneHelper.ShouldStartNextDialogueSceneAfterEarningClues())
            {
                mediator.StartDialogueScene();
            }
            else
            {
                AdvertHelper.ShowAdvertIfEligible();
                mediator.StartMapSceneTransition(this);
            }
        }

        public void OnReplayButtonPressed(HOSMediator mediator)
        {
            mediator.SendGameEvent(HOSGameEvent.GenericButtonPressed, this);

            HSecretsTelemetry.PostOnReplayButtonPressed(mediator);

            // Without enough energy the player is sent to the energy section of the shop, and
            // nothing is charged.
            if (!InGameCurrencyHelper.PlayerHasEnoughEnergyToPlayLevel())
            {
                mediator.StartShopPopup(Shop.ShopSection.Energy);
                return;
            }

            // The game mode popup is skipped during a border point challenge, so the replay keeps
            // the current mode.
            if (LocationHelper.ShouldShowGameModePopup() &&
                !ChallengeHelper.IsAttemptingBorderPointChallenge())
            {
                mediator.StartChoosingGameMode();
                return;
            }
            
            // Energy is charged only after both checks pass.
            InGameCurrencyHelper.DecreaseEnergy(LocationHelper.GetEnergyCostForCurrentLocation());

            AdvertHelper.ShowAdvertIfEligible();

            // The argument here is true, while HOSChoosingGameModeState passes false when a mode
            // is picked.
            mediator.ReplayScene(true);
        }

        public override void OnWrongClick(HOSMediator mediator)
        {
        }

        public override void OnItemClicked(HOSMediator mediator, HOSItem item, bool wasAutoClicked)
        {
        }

        public override void OnRoundFinished(HOSMediator mediator)
        {
        }

        public override void OnItemTimerRanOut(HOSMediator mediator)
        {
        }

        public override void OnClickedItemFinishedTransition(HOSMediator mediator, HOSItem item)
        {
        }

        public override void OnItemDisplayFinishedTransition(HOSMediator mediator)
        {
        }

        /// <summary>
        /// Popup buttons in this state are forwarded to the summary screen, which manages the
        /// challenge popups.
        /// </summary>
        public override void OnPopupMainButtonClicked(HOSMediator mediator)
        {
            HOSGameSummaryScreen gameSummaryScreen = mediator.GetGameSummaryScreen();
            gameSummaryScreen.OnFriendOrCharacterChallengeContinueButtonClicked();
        }

        public override void OnPopupCloseButtonClicked(HOSMediator mediator)
        {
            HOSGameSummaryScreen gameSummaryScreen = mediator.GetGameSummaryScreen();
            gameSummaryScreen.OnFriendChallengeOKButtonClicked();
        }

        public override void OnBackButtonClicked(HOSMediator mediator)
        {
        }

        /// <summary>
        /// The error dialog choices are also handled by the summary screen.
        /// </summary>
        public void OnErrorDialogTryAgainPressed(HOSMediator mediator)
        {
            HOSGameSummaryScreen gameSummaryScreen = mediator.GetGameSummaryScreen();
            gameSummaryScreen.OnErrorDialogTryAgainPressed();
        }

        public void OnErrorDialogCancelPressed(HOSMediator mediator)
        {
            HOSGameSummaryScreen gameSummaryScreen = mediator.GetGameSummaryScreen();
            gameSummaryScreen.OnErrorDialogCancelPressed();
        }

        public override void OnButtonClicked(HOSMediator mediator, HOSMediator.HOSButtonType buttonType)
        {
        }

        #endregion
    }
}
