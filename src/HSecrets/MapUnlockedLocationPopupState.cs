/*
 * Drives the popup for an unlocked map location and the popups that branch from it, tracking the
 * open one in a private enum. From the main popup, the main button opens the energy shop, opens
 * the game mode popup, or starts the location's default mode; button 01 leads into the friend
 * challenge popups. Show and Destroy helpers are used in pairs and send matching info box open and
 * close events. Once a mode is chosen, the main popup is restored and the scene transition starts,
 * after which the finished flag blocks the close and main buttons.
 */
using HSecrets.Shop;
using System;

namespace HSecrets
{
    public class MapUnlockedLocationPopupState : I_MapMediatorState
    {
        /// <summary>
        /// Added to Vector3.zero to place the tutorial arrow, which gives a position of (0.15,
        /// -0.57, 0).
        /// </summary>
        private const float ARROW_POSITION_OFFSET_X = 0.15f;
        private const float ARROW_POSITION_OFFSET_Y = -0.57f;

        /// <summary>
        /// Records which popup is currently open. The close, main and numbered button handlers,
        /// Finish and SelectGameMode all switch on it to decide what a press means.
        /// </summary>
        private enum InternalState
        {
            ShowingMainPopup,
            ShowingGameModePopup,
            ShowingFriendChallengeLockedPopup,
            ShowingFriendChallengeConnectPopup,
            ShowingFriendChallengeInvitePopup,
            ShowingFriendChallengeChoosePopup
        }

        private InternalState m_internalState;

        /// <summary>
        /// Kept for FriendChallengeChoosePopupCloseHandler, a callback that receives no mediator
        /// argument.
        /// </summary>
        private MapMediator m_mapMediator;

        /// <summary>
        /// Set once the scene transition has been requested, and reset by Start. The close and main
        /// button handlers return early while it is true.
        /// </summary>
        private bool m_hasFinished;

        /// <summary>
        /// Last mode passed to SelectGameMode and read back through GetSelectedGameMode. It keeps
        /// its default value until a mode is chosen.
        /// </summary>
        private HOSMediator.GameMode m_selectedGameMode;

        public MapUnlockedLocationPopupState()
        {
        }

        public override void Start(MapMediator mediator)
        {
            m_mapMediator = mediator;
            GameState gameState = Belviro.Core.SingletonManager.Get<GameState>();

            // Power-ups chosen earlier are emptied on every entry into this state.
            gameState.CurrentPowerUps.Clear();
            
            m_hasFinished = false;

            ShowMainPopup(mediator);
        }

        private void ShowFriendChallengeLockedPopup(MapMediator mediator)
        {
            m_internalState = InternalState.ShowingFriendChallengeLockedPopup;
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            mediator.InstantiateFriendChallengeLockedPopup();
        }

        private void DestroyFriendChallengeLockedPopup(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
            mediator.DestroyFriendChallengeLockedPopup();
        }

        private void ShowFriendChallengeConnectPopup(MapMediator mediator)
        {
            m_internalState = InternalState.ShowingFriendChallengeConnectPopup;
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            mediator.InstantiateFriendChallengeConnectPopup();
        }

        private void DestroyFriendChallengeConnectPopup(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
            mediator.DestroyFriendChallengeConnectPopup();
        }

        private void ShowFriendChallengeInvitePopup(MapMediator mediator)
        {
            m_internalState = InternalState.ShowingFriendChallengeInvitePopup;
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            mediator.InstantiateFriendChallengeInvitePopup();
        }

        private void DestroyFriendChallengeInvitePopup(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
            mediator.DestroyFriendChallengeInvitePopup();
        }

        private void ShowFriendChallengeChoosePopup(MapMediator mediator)
        {
            m_internalState = InternalState.ShowingFriendChallengeChoosePopup;
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            // Registers the close handler below as the popup's callback. That handler treats a
            // null profile as no friend being chosen.
            mediator.InstantiateFriendChallengeChoosePopup(FriendChallengeChoosePopupCloseHandler);
        }

        private void DestroyFriendChallengeChoosePopup(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
            mediator.DestroyFriendChallengeChoosePopup();
        }

        private void ShowMainPopup(MapMediator mediator)
        {
            m_internalState = InternalState.ShowingMainPopup;
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            mediator.InstantiateUnlockedLocationPopup();

            // Fetched after instantiation, so the setup below is applied to the popup just
            // created.
            MapUnlockedLocationPopup unlockedLocationPopup = mediator.GetUnlockedLocationPopup();
            unlockedLocationPopup.gameObject.SetActive(true);
            unlockedLocationPopup.SetTitleLocalised(LocationHelper.GetCurrentLocationDisplayName());
            // The button text is the current location's energy cost as plain digits; for example,
            // a cost of 5 shows 5.
            unlockedLocationPopup.SetButtonText(LocationHelper.GetEnergyCostForCurrentLocation().ToString());

            unlockedLocationPopup.SetupFlag(LocationHelper.GetCurrentCountryIdentifier());
            unlockedLocationPopup.SetupLocationPreview(LocationHelper.GetCurrentLocationName());
            unlockedLocationPopup.SetupUpgrades();
            unlockedLocationPopup.SetupGameModeIcons();
            unlockedLocationPopup.SetupLeaderboardFor(LocationHelper.GetCurrentLocationName());

            SaveGame.TutorialState tutorialState = TutorialHelper.GetTutorialState();
            switch (tutorialState)
            {
                // In this tutorial step the popup gets a pointing arrow and its close button is
                // hidden. Finish later removes the arrow and advances the tutorial.
                case SaveGame.TutorialState.BankVaultPlayArrow1:
                {
                    mediator.InstantiateTutorialArrowPopup();
                    HOSTutorialArrowPopup tutorialArrowPopup = mediator.GetTutorialArrowPopup();
                    tutorialArrowPopup.SetRotationRight();
                    UnityEngine.Vector3 tutorialArrowPosition = UnityEngine.Vector3.zero;
                    tutorialArrowPosition.x += ARROW_POSITION_OFFSET_X;
                    tutorialArrowPosition.y += ARROW_POSITION_OFFSET_Y;
                    tutorialArrowPopup.SetPosition(tutorialArrowPosition);

                    unlockedLocationPopup.HideCloseButton();
                    break;
                }
            }            
        }

        private void DestroyMainPopup(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
            mediator.DestroyUnlockedLocationPopup();
            
        }

        public override void Finish(MapMediator mediator)
        {
            // Only the main popup is torn down here. SelectGameMode recreates the main popup
            // before starting the scene, so this case is the one hit on the way into the hidden
            // object scene.
            switch (m_internalState)
            {
                case InternalState.ShowingMainPopup:
                    DestroyMainPopup(mediator);
                    break;
                case InternalState.ShowingGameModePopup:
                    DebugUtils.Assert(false, "Wasn't expecting MapUnlockedLocationPopupState to be in ShowingGameModePopup state when Finish was called!");
                    break;
            }

            SaveGame.TutorialState tutorialState = TutorialHelper.GetTutorialState();
            switch (tutorialState)
            {
                case SaveGame.TutorialState.BankVaultPlayArrow1:
                {
                    mediator.DestroyTutorialArrowPopup(); 
                    // Advancing here ties this tutorial step to the state finishing, whichever
                    // handler led to that.
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.BankVaultHOS1_Started);
                    break;
                }
            }            
        }

        public override void Update(MapMediator mediator)
        {
        }

        public override void OnLocationClicked(string locationName, MapMediator mediator)
        {
        }

        public override void OnPopupCloseButtonClicked(MapMediator mediator)
        {
            // Ignored once the scene transition has been requested, so late presses cannot reopen
            // the main popup or restart navigation.
            if(m_hasFinished)
            {
                return;
            }

            mediator.SendGameEvent(MapGameEvent.DialogCloseButtonPressed);

            switch (m_internalState)
            {
                case InternalState.ShowingMainPopup:
                    // This handler does not destroy the main popup; Finish does so in its
                    // ShowingMainPopup case.
                    mediator.StartNavigation();
                    break;
                case InternalState.ShowingGameModePopup:
                    GameState gameState = Belviro.Core.SingletonManager.Get<GameState>();
                    // Clears any friend challenge recorded by the choose popup's handler before
                    // returning to the main popup.
                    gameState.SetHOSChallengeType(GameState.HOSChallengeType.None, null, null);
                    DestroyGameModePopup(mediator);
                    ShowMainPopup(mediator);
                    break;
                case InternalState.ShowingFriendChallengeLockedPopup:
                    // The friend challenge popups send a generic button event as well as the close
                    // event sent above.
                    mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
                    DestroyFriendChallengeLockedPopup(mediator);
                    ShowMainPopup(mediator);
                    break;
                case InternalState.ShowingFriendChallengeConnectPopup:
                    mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
                    DestroyFriendChallengeConnectPopup(mediator);
                    ShowMainPopup(mediator);
                    break;
                case InternalState.ShowingFriendChallengeInvitePopup:
                    mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
                    DestroyFriendChallengeInvitePopup(mediator);
                    ShowMainPopup(mediator);
                    break;
                case InternalState.ShowingFriendChallengeChoosePopup:
                    mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
                    DestroyFriendChallengeChoosePopup(mediator);
                    ShowMainPopup(mediator);
                    break;
            }
        }

        public override void OnPopupMainButtonClicked(MapMediator mediator)
        {
            if (m_hasFinished)
            {
                return;
            }

            mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
            
            switch (m_internalState)
            {
                case InternalState.ShowingMainPopup:
                    GameState gameState = Belviro.Core.SingletonManager.Get<GameState>();
                    // Resets the challenge type so that a plain play from the main popup never
                    // carries a friend challenge left over from an earlier flow.
                    gameState.SetHOSChallengeType(GameState.HOSChallengeType.None, null, null);
                    // Lack of energy opens the energy shop, leaving the main popup open and the
                    // state unchanged. Otherwise the game mode popup replaces the main popup if it
                    // should be shown, or the location's upgrade data picks the mode and play
                    // starts at once.
                    if(!InGameCurrencyHelper.PlayerHasEnoughEnergyToPlayLevel())
                    {
                        mediator.StartShopPopup(ShopSection.Energy);
                    }
                    else if (LocationHelper.ShouldShowGameModePopup())
                    {
                        DestroyMainPopup(mediator);
                        ShowGameModePopup(mediator);
                    }
                    else
                    {
                        SettingData.LocationUpgradeData locationUpgradeData = LocationHelper.GetCurrentLocationUpgradeData();
                        SelectGameMode(mediator, locationUpgradeData.GameMode);
                    }
                    break;
                case InternalState.ShowingGameModePopup:
                    DebugUtils.Assert(false, "Didn't Expect the Main button to be pressed when showing the game mode popup");
                    break;
            }
        }

        private void StartHiddenObjectScene(MapMediator mediator, HOSMediator.GameMode gameMode)
        {
            GameState gameState = Belviro.Core.SingletonManager.Get<GameState>();

            gameState.GameMode = gameMode;
            // The assertion allows a non-clue-piece challenge only when it is a friend challenge
            // being created.
            DebugUtils.Assert(!ChallengeHelper.IsAttemptingNonCluePieceChallenge() || ChallengeHelper.IsCreatingFriendChallenge(), "Unexpected HOS Challenge Type!");

            // The finished flag is set after the transition is requested, and from then on the
            // close and main buttons are ignored.
            mediator.StartHiddenObjectSceneTransition();
            m_hasFinished = true;
        }

        private void ShowGameModePopup(MapMediator mediator)
        {
            m_internalState = InternalState.ShowingGameModePopup;
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            mediator.InstantiateGameModePopup();
        }

        private void DestroyGameModePopup(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
            mediator.DestroyGameModePopup();
        }

        private void SelectGameMode(MapMediator mediator, HOSMediator.GameMode gameMode)
        {
            mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
            m_selectedGameMode = gameMode;

            // Both accepted states share one path. Coming from the game mode popup, the main popup
            // is recreated first, so Finish, which destroys only the main popup, has one to
            // destroy. Other states only store the mode and send the event.
            switch (m_internalState)
            {
                case InternalState.ShowingMainPopup:
                case InternalState.ShowingGameModePopup:
                    if (m_internalState == InternalState.ShowingGameModePopup)
                    {
                        DestroyGameModePopup(mediator);
                        ShowMainPopup(mediator);
                    }
                    StartHiddenObjectScene(mediator, m_selectedGameMode);
                    break;
            }
        }

        public HOSMediator.GameMode GetSelectedGameMode()
        {
            return m_selectedGameMode;
        }

        public override void OnPopupButton01Clicked(MapMediator mediator)
        {
            // Button 01 means friend challenge on the main popup and the Combo mode on the game
            // mode popup. In the friend challenge states it does nothing.
            switch (m_internalState)
            {
                case InternalState.ShowingMainPopup:
                    ShowAppropriateFriendChallengePopup(mediator);
                    break;
                case InternalState.ShowingGameModePopup:
                    SelectGameMode(mediator, HOSMediator.GameMode.Combo);
                    break;
            }
        }

        private void ShowAppropriateFriendChallengePopup(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
            
            // Checks run in order: availability, then social login, then the connected flow. So a
            // player who lacks availability sees the locked popup whether or not they are logged
            // in.
            if (!mediator.AreFriendChallengesAvailable())
            {
                DestroyMainPopup(mediator);
                ShowFriendChallengeLockedPopup(mediator);
            }
            else if (!SocialHelper.IsLoggedIntoASocialNetwork())
            {
                DestroyMainPopup(mediator);
                ShowFriendChallengeConnectPopup(mediator);
            }
            else
            {
                // The main popup is not destroyed here; the connected flow decides whether to
                // replace it.
                ShowAppropriateConnectedFriendChallengePopup(mediator);
            }
        }

        private void ShowAppropriateConnectedFriendChallengePopup(MapMediator mediator)
        {
            Belviro.Logging.Log("MapUnlockedLocationPopupState: ShowAppropriateConnectedFriendChallengePopup");
            // Having no friends leads to the invite popup even without enough energy, because the
            // energy check applies only when there is someone to challenge.
            if (mediator.HasNoFriendsToChallenge())
            {
                DestroyMainPopup(mediator);
                ShowFriendChallengeInvitePopup(mediator);
            }
            else if (InGameCurrencyHelper.PlayerHasEnoughEnergyToPlayLevel() == false)
            {
                // The main popup stays open, and the state stays ShowingMainPopup, while the shop
                // is shown.
                mediator.StartShopPopup(ShopSection.Energy);
            }
            else
            {
                DestroyMainPopup(mediator);
                ShowFriendChallengeChoosePopup(mediator);
            }
        }

        public override void OnPopupButton02Clicked(MapMediator mediator)
        {
            // Buttons 02 to 04 do nothing on the main popup. On the game mode popup they pick
            // ChainReaction, Selection and Cascade respectively.
            switch (m_internalState)
            {
                case InternalState.ShowingMainPopup:
                    break;
                case InternalState.ShowingGameModePopup:
                    SelectGameMode(mediator, HOSMediator.GameMode.ChainReaction);
                    break;
            }
        }

        public override void OnPopupButton03Clicked(MapMediator mediator)
        {
            switch (m_internalState)
            {
                case InternalState.ShowingMainPopup:
                    break;
                case InternalState.ShowingGameModePopup:
                    SelectGameMode(mediator, HOSMediator.GameMode.Selection);
                    break;
            }
        }

        public override void OnPopupButton04Clicked(MapMediator mediator)
        {
            switch (m_internalState)
            {
                case InternalState.ShowingMainPopup:
                    break;
                case InternalState.ShowingGameModePopup:
                    SelectGameMode(mediator, HOSMediator.GameMode.Cascade);
                    break;
            }
        }

        public override void OnPremiumCurrencyDisplayClicked(MapMediator mediator)
        {
        }

        public override void OnEnergyDisplayClicked(MapMediator mediator)
        {
        }

        public override void OnBackButtonClicked(MapMediator mediator)
        {
            // Before the tutorial is finished, the back button asks for confirmation instead of
            // closing the popup.
            if (TutorialHelper.IsTutorialFinished())
            {
                // Reuses the close button path, including its finished-flag guard and its handling
                // for each popup state.
                OnPopupCloseButtonClicked(mediator);
            }
            else
            {
                mediator.ShowBackButtonConfirmationPopup(this);
            }
        }

        public void FriendChallengeChoosePopupCloseHandler(Belviro.Social.Data.UserProfile selectedFriendUserProfile)
        {
            // A null profile returns to the main popup. Otherwise the friend challenge is recorded
            // and the game mode popup is shown, where picking a mode starts the challenge through
            // SelectGameMode.
            if (selectedFriendUserProfile == null)
            {
                DestroyFriendChallengeChoosePopup(m_mapMediator);
                ShowMainPopup(m_mapMediator);
            }
            else
            {
                GameState gameState = Belviro.Core.SingletonManager.Get<GameState>();
                // The challenge recorded here is cleared again if the game mode popup is closed
                // instead of a mode being picked.
                gameState.SetHOSChallengeType(GameState.HOSChallengeType.FriendChallengeCreation, selectedFriendUserProfile, null);

                DebugUtils.Assert(LocationHelper.ShouldShowGameModePopup(), "Was expecting the game mode popup to be showable!");
                DestroyFriendChallengeChoosePopup(m_mapMediator);
                ShowGameModePopup(m_mapMediator);
            }
        }
    }
}
