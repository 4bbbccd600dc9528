/*
 * Sets up the map screen in two phases. Start builds the currency, energy, clue, location button,
 * marker and bubble displays. It plays the map music only on the first map entry after the game
 * started, then shows the clues and PGC earned from a hidden object scene. ContinueInitialisation
 * then chooses what comes next: a camera move for a story replay, the welcome back popup, the end
 * of a dialogue scene, the tutorial, a highlighted border point or locked location, or plain
 * navigation. Both phases share the just-started value that Start copies into a field, so Start
 * must run first.
 */
using Belviro.Core;
using UnityEngine;

namespace HSecrets
{
    public class MapInitialisationState : I_MapMediatorState
    {
        /// <summary>
        /// Copy of the game-wide just-started flag, taken in Start before that flag is cleared, so
        /// ContinueInitialisation still sees true on the first entry. It stays false if Start has
        /// not run.
        /// </summary>
        private bool m_hasGameJustStarted;

        public MapInitialisationState()
        {
        }
        public override void Start(MapMediator mediator)
        {
            HSecretsTelemetry.PostMapInitialisationStart();
            mediator.InitialisePremiumCurrencyDisplay();
            mediator.InitialiseEnergyDisplay();
            mediator.InitialiseClueDisplay();
            mediator.InitialiseLocationButtons();
            mediator.InitialiseLocationMarkers();
            mediator.InitialiseLocationBubbles();

            m_hasGameJustStarted = SingletonManager.Get<GameState>().HasGameJustStarted;

            if (m_hasGameJustStarted)
            {
                mediator.SendGameEvent(MapGameEvent.StartMapMusic);
                // Cleared right after use so that later entries to the map do not restart the
                // music or take the game-restart tutorial path. The field above keeps the value
                // for this entry.
                SingletonManager.Get<GameState>().HasGameJustStarted = false;
            }

            mediator.SendGameEvent(MapGameEvent.GenericMapStarted);
            mediator.ShowCluesAndPGCEarntFromHiddenObjectScene();
        }

        public void ContinueInitialisation(MapMediator mediator)
        {
            GameState gameState = SingletonManager.Get<GameState>();
            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            
            // Checks run in priority order and the first match wins: story replay, then the
            // welcome back popup, then the remaining branches. The replay and welcome back paths
            // neither mark the welcome screen as shown nor initialise the countdown reward.
            if (gameState.DialogueSceneWasStartedFromReplayStory)
            {
                mediator.SetCameraToLocation(gameState.DialogueSceneReplayLocationToMoveCameraTo, true);
            }
            else if (mediator.ShouldShowWelcomeBackPopup())
            {
                mediator.StartWelcomeBackPopup();
            }
            else
            {
                // Reached only when neither the replay nor the welcome back popup applies.
                mediator.MarkWelcomeScreenDisplayedForThisVersion();

                if (gameState.HasReturnedFromDialogueScene)
                {
                    // The flag is cleared before OnDialogueSceneFinished so the return is handled
                    // once. This path also skips the countdown reward setup.
                    gameState.HasReturnedFromDialogueScene = false;
                    mediator.OnDialogueSceneFinished();
                }
                else if (mediator.ShouldStartTutorialState())
                {
                    // Uses the value captured in Start, because the game state flag has already
                    // been cleared by this point.
                    if (m_hasGameJustStarted)
                    {
                        mediator.StartTutorialStateFromGameRestart();
                    }
                    else
                    {
                        mediator.StartTutorialStateFromInsideTutorial();
                    }

                    // Marking the returned-to-game event as done means a later pass through the
                    // navigation path moves the camera to the current location instead of sending
                    // the event.
                    gameState.HasTriggeredPlayerReturnedToTheGameEvent = true;
                    mediator.InitialiseCountDownReward();
                    return;
                }
                else
                {
                    // The save's countdown reward is switched on only on this non-tutorial path;
                    // the tutorial path leaves the stored value untouched.
                    if (!saveGame.IsCountDownRewardEnabled)
                    {
                        saveGame.IsCountDownRewardEnabled = true;
                    }

                    // The four highlight checks are tried in order, and each returns after its own
                    // highlight. For example, a player at a completed border who also has enough
                    // clues sees only the border point highlighted.
                    if (mediator.PlayerIsAtBorderAndBorderTaskIsComplete())
                    {
                        mediator.HighlightBorderPoint();
                        mediator.InitialiseCountDownReward();
                        return;
                    }

                    if (mediator.PlayerIsAtBorderPointAndJustDoneAChallenge())
                    {
                        mediator.HighlightBorderPoint();
                        mediator.InitialiseCountDownReward();
                        return;
                    }

                    if (LocationHelper.TrainTrackToNextLocationIsComplete())
                    {
                        // Unlike the clue check below, a completed train track also marks the
                        // returned-to-game event as sent, so a later navigation start will not
                        // send it.
                        gameState.HasTriggeredPlayerReturnedToTheGameEvent = true;
                        mediator.HighlightLockedLocation();
                        mediator.InitialiseCountDownReward();
                        return;
                    }

                    if (InGameCurrencyHelper.PlayerHasEnoughCluesToUnlockNextLocation())
                    {
                        mediator.HighlightLockedLocation();
                        mediator.InitialiseCountDownReward();
                        return;
                    }

                    // Reached only when none of the highlight checks applied.
                    mediator.StartNavigation();

                    // On the first pass the narrator event is sent and the camera jumps to the
                    // last unlocked location. After that the flag is true, and the camera goes to
                    // the current location instead.
                    if (!gameState.HasTriggeredPlayerReturnedToTheGameEvent)
                    {
                        mediator.SendGameEvent(NarratorGameEvent.PlayerReturnedToTheGame);
                        gameState.HasTriggeredPlayerReturnedToTheGameEvent = true;
                        mediator.SetCameraToLastUnlockedLocation(true);
                    }
                    else
                    {
                        mediator.SetCameraToCurrentLocation();
                    }

                    mediator.InitialiseCountDownReward();
                    return;
                }
            }
        }
        public override void Finish(MapMediator mediator)
        {
        }
        public override void Update(MapMediator mediator)
        {
        }

        public override void OnLocationClicked(string locationName, MapMediator mediator)
        {
        }
        public override void OnPopupCloseButtonClicked(MapMediator mediator)
        {
        }
        public override void OnPopupMainButtonClicked(MapMediator mediator)
        {
        }
        public override void OnPopupButton01Clicked(MapMediator mediator)
        {
        }
        public override void OnPopupButton02Clicked(MapMediator mediator)
        {
        }
        public override void OnPopupButton03Clicked(MapMediator mediator)
        {
        }
        public override void OnPopupButton04Clicked(MapMediator mediator)
        {
        }
        public override void OnPremiumCurrencyDisplayClicked(MapMediator mediator)
        {
        }
        public override void OnEnergyDisplayClicked(MapMediator mediator)
        {
        }
        public override void OnBackButtonClicked(MapMediator mediator)
        {
        }
    }
}
