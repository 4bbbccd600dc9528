/*
 * Builds and posts analytics events for hidden object scene rounds, the map, dialog and tutorials.
 * Each method fills a TelemetryParams set of string key/value pairs and hands it to a logging
 * call. Most round events share AddMediatorParams, which reads the game mode, round time, tracker
 * id and scene name from the mediator and the GameState singleton. Audio checks go through the
 * HardwareVolumeMeter singleton rather than the normal logger, and two dialog methods log through
 * TelemetryManager only when one is registered. Numbers are formatted with the invariant culture,
 * so a value such as 1.5 is written with a dot on any device locale, and the currency helpers only
 * append save-game values to a set the caller owns without sending anything.
 */
using UnityEngine;
using System;
using System.Globalization;
using Belviro;
using Belviro.Core;
using Belviro.Network.Analytics;
using Belviro.Social.Data;

namespace HSecrets
{
    /// <summary>
    /// Special class to customise the Telemetry
    /// every game can make its own classes to 
    /// post their own custom events.
    /// 
    /// Technically these events can be posted anywhere in the game code, 
    /// but its best for architecture that we collect them in a common class 
    /// that is purely for Telemetry
    /// </summary>
    public static class HSecretsTelemetry
    {
        /// <summary>
        /// Event names passed to the logging calls; the HOS, Dialog and Map constants further down
        /// are not event names but values of the AudioContext parameter.
        /// </summary>
        private const string kTelemetryName_ItemFound = "ItemFound";
        private const string kTelemetryName_ClueOrBackgroundWrongClick = "WrongClick";
        private const string kTelemetryName_TriggerChainReaction = "TriggerChainReaction";
        private const string kTelemetryName_OnReplayButtonPressed = "OnReplayButtonPressed";
        private const string kTelemetryName_OnRoundStart = "OnRoundStart";
        private const string kTelemetryName_OnRoundFinished = "OnRoundFinished";
        private const string kTelemetryName_OnDetectiveBonusShareButtonPressed = "OnDetectiveBonusShareButtonPressed";
        private const string kTelemetryName_HintSystemClicked = "HintSystemClicked";
        /// <summary>
        /// These three are written as the AudioContext value so the volume meter's events can tell
        /// the hidden object scene, dialog and map apart.
        /// </summary>
        private const string kTelemetryName_HOSAudioCheck = "HOS";
        private const string kTelemetryName_DialogAudioCheck = "Dialog";
        private const string kTelemetryName_MapAudioCheck = "Map";
        private const string kTelemetryName_MapInitialisationStart = "MapInitialisationStart";
        private const string kTelemetryName_MapHiddenObjectSceneTransition = "MapHiddenObjectSceneTransition";
        private const string kTelemetryName_Tutorial = "Tutorial";
        /// <summary>
        /// Used as a parameter key, not an event name; its value is Initial, SelectionMode or
        /// CascadeMode depending on the tutorial method.
        /// </summary>
        private const string kTelemetryName_TutorialType = "TutorialType";

        /// <summary>
        /// Parameter keys. ItemWorldPosX and ItemWorldPosY share the values "X" and "Y" with
        /// kReplayParam_X and kReplayParam_Y, so item-found and wrong-click positions land under
        /// the same keys.
        /// </summary>
        private const string kHOSParam_Tracker = "HOSTracker";
        private const string kReplayHOSParam_ComboMultiplier = "ComboMultiplier";
        private const string kReplayHOSParam_GameMode = "GameMode";
        private const string kReplayHOSParam_HiddenObjectSceneName = "HiddenObjectSceneName";
        private const string kReplayHOSParam_ItemWorldPosX = "X";
        private const string kReplayHOSParam_ItemWorldPosY = "Y";
        private const string kReplayHOSParam_ItemNumber = "ItemNumber";
        private const string kReplayHOSParam_ItemNumberInChain = "ItemNumberInChain";
        private const string kReplayHOSParam_NarratorText = "NarratorText";
        private const string kReplayHOSParam_HasNarratorText = "HasNarratorText";
        private const string kReplayHOSParam_PremiumCurrencyGainAmount = "PGCAmount";
        private const string kResultHOSParam_RoundScore = "RoundScore";
        private const string kResultHOSParam_HighScore = "HighScore";
        private const string kResultHOSParam_TimeBonus = "TimeBonus";
        private const string kResultHOSParam_TotalScore = "TotalScore";
        private const string kResultHOSParam_DetectivesAtSceneBonus = "DetectivesAtSceneBonus";
        private const string kResultHOSParam_RoundTimeLimitSeconds = "RoundTimeLimitSeconds";
        private const string kResultHOSParam_TotalItemsFound = "TotalItemsFound";
        private const string kReplayHOSParam_CluesAwarded = "CluesAwarded";
        private const string kReplayHOSParam_TotalCluesEarnt = "TotalCluesEarnt";
        private const string kReplayHOSParam_StartUpgradeLevel = "StartUpgradeLevel";
        private const string kReplayHOSParam_UpgradeLevel = "UpgradeLevel";

        /// <summary>
        /// PostOnRoundFinished builds the slot names by replacing the "1" in the first pair with
        /// the slot number, so any renamed key must keep that digit as the only "1" in the name.
        /// </summary>
        private const string kReplayHOSParam_PowerUpType1 = "PowerUpType1";
        private const string kReplayHOSParam_PowerUpWasUsed1 = "PowerUpWasUsed1";
        private const string kReplayHOSParam_PowerUpType2 = "PowerUpType2";
        private const string kReplayHOSParam_PowerUpWasUsed2 = "PowerUpWasUsed2";
        private const string kReplayHOSParam_PowerUpType3 = "PowerUpType3";
        private const string kReplayHOSParam_PowerUpWasUsed3 = "PowerUpWasUsed3";

        /// <summary>
        /// Each challenge group is written in full on every round-finished event; when that
        /// challenge was not attempted its values are empty strings.
        /// </summary>
        private const string kReplayHOSParam_CluePieceChallengeWasAttempted = "CluePieceChallengeWasAttempted";
        private const string kReplayHOSParam_CluePieceChallengeWasPassed = "CluePieceChallengeWasPassed";
        private const string kReplayHOSParam_CluePieceChallengePlayerGot = "CluePieceChallengePlayerGot";
        private const string kReplayHOSParam_CluePieceChallengeTarget = "CluePieceChallengeTarget";

        private const string kReplayHOSParam_BorderPointChallengeWasAttempted = "BorderPointChallengeWasAttempted";
        private const string kReplayHOSParam_BorderPointChallengeWasPassed = "BorderPointChallengeWasPassed";
        private const string kReplayHOSParam_BorderPointChallengePlayerGot = "BorderPointChallengePlayerGot";
        private const string kReplayHOSParam_BorderPointChallengeTarget = "BorderPointChallengeTarget";

        private const string kReplayHOSParam_FriendChallengeWasCreated = "FriendChallengeWasCreated";
        private const string kReplayHOSParam_FriendChallengeWasAttempted = "FriendChallengeWasAttempted";
        private const string kReplayHOSParam_FriendChallengeUniqueId = "FriendChallengeUniqueId";

        private const string kReplayHOSParam_CharacterChallengeWasAttempted = "CharacterChallengeWasAttempted";
        private const string kReplayHOSParam_CharacterChallengeWasPassed = "CharacterChallengeWasPassed";
        private const string kReplayHOSParam_CharacterChallengeUniqueId = "CharacterChallengeUniqueId";

        private const string kReplayParam_X = "X";
        private const string kReplayParam_Y = "Y";

        private const string kReplayDetectiveBonusParam_FriendsAtScene = "FriendsAtScene";
        private const string kReplayDetectiveBonusParam_CurrentLocation = "CurrentLocation";
        private const string kReplayDetectiveBonusParam_NumberOfPremiumCurrencyToGift = "NumberOfPremiumCurrencyToGift";

        private const string kReplayHintSystemParam_TargetItemName = "TargetItemName";

        private const string kParam_AudioContext = "AudioContext";
        private const string kParam_RoundTime = "RoundTime";
        private const string kParam_State = "State";
        private const string kParam_Context = "Context";
        private const string kParam_Scene = "Scene";
        private const string kParam_LineInfo = "LineInfo";
        private const string kParam_InternalState = "InternalState";

        private const string kHiddenObjectScene_LevelToLoadName = "LevelToLoadName";
        private const string kHiddenObjectScene_EnergyCost = "EnergyCost";
        private const string kHiddenObjectScene_EnergyLevel = "EnergyLevel";

        /// <summary>
        /// Records which item was found, how long the find took, its narrator line, its numbering,
        /// the current combo multiplier and the premium currency amount, then the shared mediator
        /// fields and the pointer position.
        /// </summary>
        public static void PostItemFound(HOSMediator mediator, HOSItem item)
        {
            // Read before any parameters are built; X and Y hold the position MousePositionHelper
            // returns at the moment of the call.
            Vector2 mousePosition = MousePositionHelper.GetMousePosition();

            TelemetryParams parameters = new TelemetryParams("UniqueName", item.GetUniqueName());
            parameters.Add("GameObjectName", item.gameObject.name);
            parameters.Add("TimeFound", item.GetDurationForItemFind().ToString(CultureInfo.InvariantCulture));
            // A null NarratorLine gives HasNarratorText "False" and an empty NarratorText, so both
            // keys appear on every item event. This flag uses bool's "True"/"False" text, not the
            // "1"/"0" used in the round-finished event.
            bool hasNarratorText = item.NarratorLine != null;
            string narratorText = !hasNarratorText ? String.Empty : item.NarratorLine.NamedText;
            parameters.Add(kReplayHOSParam_HasNarratorText, hasNarratorText.ToString(CultureInfo.InvariantCulture));
            parameters.Add(kReplayHOSParam_NarratorText, narratorText);
            parameters.Add(kReplayHOSParam_ItemNumber, item.ItemNumber.ToString(CultureInfo.InvariantCulture));
            parameters.Add(kReplayHOSParam_ItemNumberInChain, item.ItemNumberInChain.ToString(CultureInfo.InvariantCulture));
            // The multiplier is read when the event is posted, so it reflects the combo state the
            // mediator holds at that moment.
            int comboMultiplier = mediator.GetComboMultiplier();
            parameters.Add(kReplayHOSParam_ComboMultiplier, comboMultiplier.ToString(CultureInfo.InvariantCulture));
            int pgcDeltaAmount = item.GetPremiumCurrencyAmount();
            parameters.Add(kReplayHOSParam_PremiumCurrencyGainAmount, pgcDeltaAmount.ToString(CultureInfo.InvariantCulture));
            AddMediatorParams(mediator, parameters);

            parameters.Add(kReplayHOSParam_ItemWorldPosX, mousePosition.x.ToString(CultureInfo.InvariantCulture));
            parameters.Add(kReplayHOSParam_ItemWorldPosY, mousePosition.y.ToString(CultureInfo.InvariantCulture));
            TelemetryHelper.LogTelemetryEvent(kTelemetryName_ItemFound, parameters);
        }

        /// <summary>
        /// Carries only the shared mediator fields and the pointer position, under the same X and Y
        /// keys as the item-found event.
        /// </summary>
        public static void PostWrongClick(HOSMediator mediator)
        {
            Vector2 mousePosition = MousePositionHelper.GetMousePosition();

            TelemetryParams parameters = new TelemetryParams();
            AddMediatorParams(mediator, parameters);

            parameters.Add(kReplayParam_X, mousePosition.x.ToString(CultureInfo.InvariantCulture));
            parameters.Add(kReplayParam_Y, mousePosition.y.ToString(CultureInfo.InvariantCulture));
            TelemetryHelper.LogTelemetryEvent(kTelemetryName_ClueOrBackgroundWrongClick, parameters);
        }

        /// <summary>
        /// This and the next two events carry only the shared mediator fields; only the event name
        /// tells them apart.
        /// </summary>
        public static void PostTriggerChainReaction(HOSMediator mediator)
        {
            TelemetryParams parameters = new TelemetryParams();
            AddMediatorParams(mediator, parameters);
            TelemetryHelper.LogTelemetryEvent(kTelemetryName_TriggerChainReaction, parameters);
        }

        public static void PostOnReplayButtonPressed(HOSMediator mediator)
        {
            TelemetryParams parameters = new TelemetryParams();
            AddMediatorParams(mediator, parameters);
            TelemetryHelper.LogTelemetryEvent(kTelemetryName_OnReplayButtonPressed, parameters);
        }

        public static void PostOnRoundStart(HOSMediator mediator)
        {
            TelemetryParams parameters = new TelemetryParams();
            AddMediatorParams(mediator, parameters);
            TelemetryHelper.LogTelemetryEvent(kTelemetryName_OnRoundStart, parameters);
        }

        /// <summary>
        /// Posts one summary event per round: scores from the score display, the detective bonus,
        /// the time limit, items found, clues, upgrade levels, three power-up slots and the outcome
        /// of each challenge kind.
        /// </summary>
        public static void PostOnRoundFinished(HOSMediator mediator, HOSScoreDisplay scoreDisplay, int detectivesAtSceneBonus, 
                        float cluesAwarded, float totalCluesEarnt,
                        int startUpgradeLevel, int endUpgradeLevel, float roundTime, int itemsFound, 
                        bool wasAttemptingCluePieceChallenge, bool wasAttemptingBorderPointChallenge, 
                        bool challengeWasPassed, int challengeTarget, int challengeGot,
                        bool wasCreatingFriendChallenge, bool wasAttemptingFriendChallenge, bool wasAttemptingCharacterChallenge)
        {
            TelemetryParams parameters = new TelemetryParams();
            AddMediatorParams(mediator, parameters);
            parameters.Add(kResultHOSParam_HighScore, scoreDisplay.GetHighScore().ToString(CultureInfo.InvariantCulture));
            parameters.Add(kResultHOSParam_RoundScore, scoreDisplay.GetRoundScore().ToString(CultureInfo.InvariantCulture));
            parameters.Add(kResultHOSParam_TimeBonus, scoreDisplay.GetTimeBonus().ToString(CultureInfo.InvariantCulture));
            parameters.Add(kResultHOSParam_TotalScore, scoreDisplay.GetTotalScore().ToString(CultureInfo.InvariantCulture));
            parameters.Add(kResultHOSParam_DetectivesAtSceneBonus, detectivesAtSceneBonus.ToString(CultureInfo.InvariantCulture));
            // The time limit is taken from the mediator at posting time, with the challenge
            // outcome passed through as its third argument.
            parameters.Add(kResultHOSParam_RoundTimeLimitSeconds, mediator.GetRoundTimeLimitSeconds(false, true, challengeWasPassed).ToString(CultureInfo.InvariantCulture));
            parameters.Add(kResultHOSParam_TotalItemsFound, itemsFound.ToString(CultureInfo.InvariantCulture));
            parameters.Add(kReplayHOSParam_CluesAwarded, cluesAwarded.ToString(CultureInfo.InvariantCulture));
            parameters.Add(kReplayHOSParam_TotalCluesEarnt, totalCluesEarnt.ToString(CultureInfo.InvariantCulture));
            parameters.Add(kReplayHOSParam_StartUpgradeLevel, startUpgradeLevel.ToString(CultureInfo.InvariantCulture));
            parameters.Add(kReplayHOSParam_UpgradeLevel, endUpgradeLevel.ToString(CultureInfo.InvariantCulture));

            // Fetched once and used both for the power-up slots and for the challenge request id
            // below, so GameState must be registered.
            GameState gameState = SingletonManager.Get<GameState>();
            // Always exactly three slots. With two current power-ups, slots 1 and 2 get their real
            // type and used flag, and slot 3 gets type "0" with an empty used flag; power-ups past
            // the third are not reported.
            for (int i = 0; i < 3; i++)
            {
                int powerUpIndex = i + 1;
                // For i = 2, powerUpIndex is 3, and "PowerUpType1" and "PowerUpWasUsed1" become
                // "PowerUpType3" and "PowerUpWasUsed3".
                string powerUpTypeParam = kReplayHOSParam_PowerUpType1.Replace("1", powerUpIndex.ToString(CultureInfo.InvariantCulture));
                string powerUpWasUsedParam = kReplayHOSParam_PowerUpWasUsed1.Replace("1", powerUpIndex.ToString(CultureInfo.InvariantCulture));
                // Slots past the end of CurrentPowerUps are filled with placeholders, so every
                // event carries all six power-up keys.
                if (i < gameState.CurrentPowerUps.Count)
                {
                    GameState.PowerUpUsage powerUp = gameState.CurrentPowerUps[i];
                    parameters.Add(powerUpTypeParam, powerUp.PowerUpType.ToString());
                    parameters.Add(powerUpWasUsedParam, powerUp.WasUsed ? "1" : "0");
                }
                else
                {
                    parameters.Add(powerUpTypeParam, "0");
                    parameters.Add(powerUpWasUsedParam, String.Empty);
                }
            }

            // The shared challengeWasPassed, challengeGot and challengeTarget arguments are
            // written under every challenge flag that is set. If both the clue piece and border
            // point flags are true, both groups get the same values.
            parameters.Add(kReplayHOSParam_CluePieceChallengeWasAttempted, wasAttemptingCluePieceChallenge ? "1" : "0");
            if (wasAttemptingCluePieceChallenge)
            {
                parameters.Add(kReplayHOSParam_CluePieceChallengeWasPassed, challengeWasPassed ? "1" : "0");
                parameters.Add(kReplayHOSParam_CluePieceChallengePlayerGot, challengeGot.ToString(CultureInfo.InvariantCulture));
                parameters.Add(kReplayHOSParam_CluePieceChallengeTarget, challengeTarget.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                // Empty strings rather than omitted keys keep the key set the same whether or not
                // the challenge ran.
                parameters.Add(kReplayHOSParam_CluePieceChallengeWasPassed, String.Empty);
                parameters.Add(kReplayHOSParam_CluePieceChallengePlayerGot, String.Empty);
                parameters.Add(kReplayHOSParam_CluePieceChallengeTarget, String.Empty);
            }

            parameters.Add(kReplayHOSParam_BorderPointChallengeWasAttempted, wasAttemptingBorderPointChallenge ? "1" : "0");
            if (wasAttemptingBorderPointChallenge)
            {
                parameters.Add(kReplayHOSParam_BorderPointChallengeWasPassed, challengeWasPassed ? "1" : "0");
                parameters.Add(kReplayHOSParam_BorderPointChallengePlayerGot, challengeGot.ToString(CultureInfo.InvariantCulture));
                parameters.Add(kReplayHOSParam_BorderPointChallengeTarget, challengeTarget.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                parameters.Add(kReplayHOSParam_BorderPointChallengeWasPassed, String.Empty);
                parameters.Add(kReplayHOSParam_BorderPointChallengePlayerGot, String.Empty);
                parameters.Add(kReplayHOSParam_BorderPointChallengeTarget, String.Empty);
            }
            
			// The created flag is always written and is independent of the attempted flag; no
			// request id is recorded for a created challenge.
			parameters.Add(kReplayHOSParam_FriendChallengeWasCreated, wasCreatingFriendChallenge ? "1" : "0");
            parameters.Add(kReplayHOSParam_FriendChallengeWasAttempted, wasAttemptingFriendChallenge ? "1" : "0");
            // ChallengeSocialRequest is read only when this flag is true, so it must be non-null
            // in that case; the character challenge branch reads the same request.
            if (wasAttemptingFriendChallenge)
            {
                parameters.Add(kReplayHOSParam_FriendChallengeUniqueId, gameState.ChallengeSocialRequest.UniqueId);
            }
            else
            {
                parameters.Add(kReplayHOSParam_FriendChallengeUniqueId, String.Empty);
            }
            
            // Character challenges record the shared pass flag and the request id, but no got or
            // target counts.
            parameters.Add(kReplayHOSParam_CharacterChallengeWasAttempted, wasAttemptingCharacterChallenge ? "1" : "0");
            if (wasAttemptingCharacterChallenge)
            {
                parameters.Add(kReplayHOSParam_CharacterChallengeWasPassed, challengeWasPassed ? "1" : "0");
                parameters.Add(kReplayHOSParam_CharacterChallengeUniqueId, gameState.ChallengeSocialRequest.UniqueId);
            }
            else
            {
                parameters.Add(kReplayHOSParam_CharacterChallengeWasPassed, String.Empty);
                parameters.Add(kReplayHOSParam_CharacterChallengeUniqueId, String.Empty);
            }

            TelemetryHelper.LogTelemetryEvent(kTelemetryName_OnRoundFinished, parameters);
        }

        /// <summary>
        /// Records the friends-at-scene count, the location string and the premium currency gift
        /// amount alongside the shared mediator fields.
        /// </summary>
        public static void PostDetectiveBonusShareButtonPressed(HOSMediator mediator, int friendsAtScene, string currentLocation, int numberOfPremiumCurrencyToGift)
        {
            TelemetryParams parameters = new TelemetryParams();
            AddMediatorParams(mediator, parameters);
            parameters.Add(kReplayDetectiveBonusParam_FriendsAtScene, friendsAtScene.ToString(CultureInfo.InvariantCulture));
            parameters.Add(kReplayDetectiveBonusParam_CurrentLocation, currentLocation);
            parameters.Add(kReplayDetectiveBonusParam_NumberOfPremiumCurrencyToGift, numberOfPremiumCurrencyToGift.ToString(CultureInfo.InvariantCulture));

            TelemetryHelper.LogTelemetryEvent(kTelemetryName_OnDetectiveBonusShareButtonPressed, parameters);
        }
        
        /// <summary>
        /// The target item name is given to the constructor, and the shared mediator fields follow
        /// it.
        /// </summary>
        public static void PostHOSHintSystemClicked(HOSMediator mediator, string targetItemName)
        {
            TelemetryParams parameters = new TelemetryParams(kReplayHintSystemParam_TargetItemName, targetItemName);
            AddMediatorParams(mediator, parameters);
            TelemetryHelper.LogTelemetryEvent(kTelemetryName_HintSystemClicked, parameters);
        }

        /// <summary>
        /// Adds the tracker id and scene name directly but not the game mode or round time. It is
        /// sent through the volume meter, which must be registered because the result of Get is
        /// used without a check.
        /// </summary>
        public static void PostHOSAudioTelemetry(HOSMediator mediator)
        {
            TelemetryParams parameters = new TelemetryParams();
            parameters.Add(kParam_AudioContext, kTelemetryName_HOSAudioCheck);
            parameters.Add(kHOSParam_Tracker, mediator.HosTelemetryTrackerId);
            parameters.Add(kReplayHOSParam_HiddenObjectSceneName, SingletonManager.Get<GameState>().HiddenObjectSceneName);

            HardwareVolumeMeter meter = SingletonManager.Get<HardwareVolumeMeter>();
            meter.SendAudioTelemetry(parameters);
        }

        /// <summary>
        /// Posts the map initialisation event with an empty parameter set; no mediator exists on
        /// the map.
        /// </summary>
        public static void PostMapInitialisationStart()
        {
            TelemetryParams parameters = new TelemetryParams();
            TelemetryHelper.LogTelemetryEvent(kTelemetryName_MapInitialisationStart, parameters);
        }

        /// <summary>
        /// Records which level is being loaded from the map, the energy each level costs and the
        /// current energy.
        /// </summary>
        public static void PostMapHiddenObjectSceneTransition(string levelToLoadName, int energyCostPerLevel, int currentEnergyLevel)
        {
            TelemetryParams parameters = new TelemetryParams();
            parameters.Add(kHiddenObjectScene_LevelToLoadName, levelToLoadName);
            parameters.Add(kHiddenObjectScene_EnergyCost, energyCostPerLevel.ToString(CultureInfo.InvariantCulture));
            parameters.Add(kHiddenObjectScene_EnergyLevel, currentEnergyLevel.ToString(CultureInfo.InvariantCulture));

            TelemetryHelper.LogTelemetryEvent(kTelemetryName_MapHiddenObjectSceneTransition, parameters);
        }

        /// <summary>
        /// Sends only the Map audio context through the volume meter, which must be registered.
        /// </summary>
        public static void PostMapAudioTelemetry()
        {
            TelemetryParams parameters = new TelemetryParams(kParam_AudioContext, kTelemetryName_MapAudioCheck);

            HardwareVolumeMeter meter = SingletonManager.Get<HardwareVolumeMeter>();
            meter.SendAudioTelemetry(parameters);
        }
        
        /// <summary>
        /// Adds the four fields that every hidden object scene event built with it carries: game
        /// mode, current round time, tracker id and scene name. The mediator must be non-null and
        /// GameState registered.
        /// </summary>
        private static void AddMediatorParams(HOSMediator mediator, TelemetryParams parameters)
        {
            string gameModeString = GameModeHelper.GetCurrentGameModeStringForTelemetry();
            parameters.Add(kReplayHOSParam_GameMode, gameModeString);

            // The round time is requested with a null argument and formatted as an invariant
            // float.
            float time = mediator.GetRoundTimeFloat(null);
            parameters.Add(kParam_RoundTime, time.ToString(CultureInfo.InvariantCulture));
            parameters.Add(kHOSParam_Tracker, mediator.HosTelemetryTrackerId);
            parameters.Add(kReplayHOSParam_HiddenObjectSceneName, SingletonManager.Get<GameState>().HiddenObjectSceneName);
        }

        /// <summary>
        /// Sends dialog state, context, scene and line info with the Dialog audio context; when no
        /// volume meter is registered nothing is sent and no error is raised.
        /// </summary>
        public static void PostDialogAudioTelemetry(string internalDialogSceneState, string context, string scene, string lineInfo)
        {
            TelemetryParams parameters = new TelemetryParams(kParam_State, internalDialogSceneState);
            parameters.Add(kParam_Context, context);
            parameters.Add(kParam_AudioContext, kTelemetryName_DialogAudioCheck);
            parameters.Add(kParam_Scene, scene);
            parameters.Add(kParam_LineInfo, lineInfo);

            HardwareVolumeMeter meter = SingletonManager.Get<HardwareVolumeMeter>();
            if (meter != null)
                meter.SendAudioTelemetry(parameters);
        }

        /// <summary>
        /// Here InternalState holds the dialog scene state and State holds the tutorial state. It
        /// logs under the same Tutorial event name with TutorialType Initial as the map and scene
        /// tutorials, and sends nothing when TelemetryManager is absent.
        /// </summary>
        public static void PostDialogTutorialTelemetry(
                string internalDialogSceneState, string context, string scene, string lineInfo,
                string tutorialStateString)
        {
            TelemetryParams parameters = new TelemetryParams(kParam_InternalState, internalDialogSceneState);
            parameters.Add(kParam_State, tutorialStateString);
            parameters.Add(kParam_Context, context);
            parameters.Add(kParam_Scene, scene);
            parameters.Add(kParam_LineInfo, lineInfo);
            parameters.Add(kTelemetryName_TutorialType, "Initial");

            TelemetryManager telemetryManager = SingletonManager.Get<TelemetryManager>();
            if (telemetryManager != null)
                telemetryManager.LogEvent(kTelemetryName_Tutorial, parameters);
        }

        /// <summary>
        /// Logs a Dialog event straight through TelemetryManager, skipping it when none is
        /// registered, rather than going through TelemetryHelper.
        /// </summary>
        public static void PostDialogTelemetry(
                string internalDialogSceneState, string context, string scene, string lineInfo)
        {
            TelemetryParams parameters = new TelemetryParams(kParam_InternalState, internalDialogSceneState);
            parameters.Add(kParam_Context, context);
            parameters.Add(kParam_Scene, scene);
            parameters.Add(kParam_LineInfo, lineInfo);

            TelemetryManager telemetryManager = SingletonManager.Get<TelemetryManager>();
            if (telemetryManager != null)
                telemetryManager.LogEvent("Dialog", parameters);
        }

        /// <summary>
        /// The map tutorial shares the Tutorial event and the Initial type with the scene tutorial
        /// but carries no mediator fields.
        /// </summary>
        public static void PostMapTutorialTelemetry(string tutorialStateString)
        {
            TelemetryParams parameters = new TelemetryParams(kParam_State, tutorialStateString);
            parameters.Add(kTelemetryName_TutorialType, "Initial");
            TelemetryHelper.LogTelemetryEvent(kTelemetryName_Tutorial, parameters);
        }

        /// <summary>
        /// Same Tutorial event and type as the map version, with the shared mediator fields added
        /// after State.
        /// </summary>
        public static void PostHOSTutorialTelemetry(HOSMediator mediator, string tutorialStateString)
        {
            TelemetryParams parameters = new TelemetryParams(kParam_State, tutorialStateString);
            AddMediatorParams(mediator, parameters);
            parameters.Add(kTelemetryName_TutorialType, "Initial");
            TelemetryHelper.LogTelemetryEvent(kTelemetryName_Tutorial, parameters);
        }

        /// <summary>
        /// Unlike the initial tutorial, the selection and cascade mode tutorials each log under
        /// their own event name as well as their own TutorialType value.
        /// </summary>
        public static void PostHOSSelectionModeTutorialTelemetry(HOSMediator mediator, string tutorialStateString)
        {
            TelemetryParams parameters = new TelemetryParams(kParam_State, tutorialStateString);
            AddMediatorParams(mediator, parameters);
            parameters.Add(kTelemetryName_TutorialType, "SelectionMode");
            TelemetryHelper.LogTelemetryEvent("SelectionModeTutorial", parameters);
        }

        public static void PostHOSCascadeModeTutorialTelemetry(HOSMediator mediator, string tutorialStateString)
        {
            TelemetryParams parameters = new TelemetryParams(kParam_State, tutorialStateString);
            AddMediatorParams(mediator, parameters);
            parameters.Add(kTelemetryName_TutorialType, "CascadeMode");
            TelemetryHelper.LogTelemetryEvent("CascadeModeTutorial", parameters);
        }

        /// <summary>
        /// Appends the save-game currency fields, then the minutes until the countdown reward, but
        /// only when both the settings and the save game are non-null.
        /// </summary>
        public static void AddCurrentInGameCurrencyLevels(TelemetryParams parameters, SaveGame saveGame, SettingData settingData)
        {
            AddCurrentInGameCurrencyLevels(parameters, saveGame);
            if (settingData != null && saveGame != null)
            {
                // The reward duration from settings is converted from minutes into a TimeSpan
                // before the save game works out the remaining time.
                TimeSpan timeSpan = saveGame.TimeToNextCountdownReward(TimeSpan.FromMinutes(settingData.CountDownRewardDurationInMinutes));
                float minutes = (float)timeSpan.TotalMinutes;
                // Negative remaining time is clamped, so -2.5 minutes is written as "0" while
                // 12.25 is written as "12.25".
                if (minutes < 0.0f)
                    minutes = 0.0f;
                parameters.Add("MinutesToCountDownReward", minutes.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Appends energy, time to full energy, premium currency, clues and countdown reward state;
        /// a null save game adds nothing.
        /// </summary>
        public static void AddCurrentInGameCurrencyLevels(TelemetryParams parameters, SaveGame saveGame)
        {
            if (saveGame != null)
            {
                parameters.Add("EnergyLevel", saveGame.Energy.ToString(CultureInfo.InvariantCulture));
                TimeSpan? fullEnergyTimeSpan = saveGame.GetTimeToFullEnergy();
                // When no time to full energy is available the value is "0"; otherwise it is the
                // total minutes as an invariant number.
                parameters.Add("MinutesToFullEnergy", !fullEnergyTimeSpan.HasValue ? "0" : fullEnergyTimeSpan.Value.TotalMinutes.ToString(CultureInfo.InvariantCulture));
                parameters.Add("LastEnergyAwardTime", saveGame.LastEnergyAwardTimeString);
                parameters.Add("PremiumCurrency", saveGame.PremiumCurrency.ToString(CultureInfo.InvariantCulture));
                parameters.Add("Clues", saveGame.Clues.ToString(CultureInfo.InvariantCulture));                
                // Written with a custom format that includes milliseconds and the UTC offset,
                // rather than with the invariant culture used elsewhere.
                parameters.Add("LastCountDownRewardTimeUTC", saveGame.LastCountDownRewardParsedTimeUTC.ToString("yyyy/MM/dd HH:mm:ss.fff zzz"));
                parameters.Add("CountdownRewardIndex", saveGame.CurrentCountDownRewardIndex.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
