/*
 * Default map state, where the player browses locations. During the tutorial, Start picks a target
 * location for the current tutorial step, moves the camera to it and places an arrow above its
 * button. Each frame, Update keeps the camera and arrow on that target. Clicks then move the
 * tutorial forward only when the clicked location is the target. After the tutorial, clicks open
 * dialogue scenes, the clue-pieces prompt, or an unlocked or locked location popup, and the
 * currency and energy displays open the shop. m_tutorialLocationName is shared by Start, Update,
 * arrow placement and click handling.
 */
using UnityEngine;
using Belviro;
using Belviro.Network.Analytics;
using Belviro.Core;


namespace HSecrets
{
	public class MapNavigationState : I_MapMediatorState
	{

        /// <summary>
        /// Added to the button's GUI-space y so the arrow sits above the button rather than on it.
        /// </summary>
        private const float ARROW_POSITION_OFFSET = 0.1f;

        /// <summary>
        /// Stays empty if Start sees a tutorial state none of its cases list. Tutorial clicks on
        /// named locations then never match it.
        /// </summary>
        private string m_tutorialLocationName = string.Empty;


        private void SetTutorialLocationName(string locationName)
        {
            m_tutorialLocationName = locationName;
        }

        /// <summary>
        /// The name must be set before the camera move and arrow placement, since both read
        /// m_tutorialLocationName.
        /// </summary>
        private void SetTutorialLocationAndAddArrow(MapMediator mediator, string locationName)
        {
            SetTutorialLocationName(locationName);
            mediator.SetCameraToLocation(m_tutorialLocationName, cameraIsInstant: false);
            // UpdateTutorialArrowPosition only moves an arrow it can get back from the mediator,
            // so the arrow is created before the first placement.
            mediator.InstantiateTutorialArrowPopup();
            UpdateTutorialArrowPosition(mediator);
        }

        public override void Start(MapMediator mediator)
        {
            if (TutorialHelper.IsTutorialFinished())
            {
                // Zooming and scrolling are enabled only after the tutorial, so during the
                // tutorial the camera stays where this state puts it.
                mediator.EnableZoomingAndScrolling();
                mediator.CreateCharacterChallengeIfAppropriate(); //Character Challenge
            }

            switch (TutorialHelper.GetTutorialState())
            {
                case (SaveGame.TutorialState.NeedMoreCluesDialogueArrow):
                {
                    SetTutorialLocationAndAddArrow(mediator, "ENG_towerLondon");
                    break;
                }
                // The default enum value, meaning no tutorial progress yet, shares the
                // train-station target with TrainStationCongratulationsArrow.
                case (default(SaveGame.TutorialState)):
                case (SaveGame.TutorialState.TrainStationCongratulationsArrow):
                {
                    SetTutorialLocationAndAddArrow(mediator, "ENG_trainStation");
                    break;
                }
                case (SaveGame.TutorialState.UnlockTheBankArrowOnMapAuto):
                case (SaveGame.TutorialState.BankUnlockedWithCluesArrow):
                case (SaveGame.TutorialState.LetsUnlockTheBankArrow):
                case (SaveGame.TutorialState.TracksToBankFinished):
                case (SaveGame.TutorialState.BankVaultIntroDialogueArrow):
                {
                    SetTutorialLocationAndAddArrow(mediator, "ENG_bankVault");
                    break;
                }
            }
        }

        public override void Finish(MapMediator mediator)
        {
            // Zooming is turned off on every exit. It comes back only when Start runs again with
            // the tutorial finished.
            mediator.DisableZoomingAndScrolling();
        }

        public override void Update(MapMediator mediator)
        {                        
            // Runs every frame during the tutorial, except while tracks to the bank are being
            // built. During that step the camera and arrow are left alone.
            if (!TutorialHelper.IsTutorialFinished() && TutorialHelper.GetTutorialState() != SaveGame.TutorialState.BuildingTracksToBank)
            {
                mediator.SetCameraToLocation(m_tutorialLocationName, false);
                UpdateTutorialArrowPosition(mediator);
            }
        }

        private void UpdateTutorialArrowPosition(MapMediator mediator)
        {
            HOSTutorialArrowPopup arrow = mediator.GetTutorialArrowPopup();
            if (arrow != null)
            {
                arrow.SetRotationDown();
                Vector3 pos = mediator.GetLocationButtonPositionInGUISpace(m_tutorialLocationName);
                // For example, a button at GUI y 0.5 puts the arrow at 0.6.
                pos.y += ARROW_POSITION_OFFSET;
                arrow.SetPosition(pos);
            }
        }

        public override void OnLocationClicked(string locationName, MapMediator mediator)
        {
            // After the tutorial, a pending dialogue scene takes priority over the clicked
            // location. Both dialogue checks return before the camera moves.
            if (TutorialHelper.IsTutorialFinished())
            {
                if (DialogueSceneHelper.WasPlayingDialogueSceneButItDidntFinish())
                {
                    mediator.StartDialogueScene(locationName);
                    return;
                }
				
				if (DialogueSceneHelper.ShouldStartNextDialogueSceneAfterEarningClues())
                {
                    mediator.StartDialogueScene(locationName);
                    return;
                }
				
                mediator.SetCameraToLocation(locationName, false);

                if (mediator.ShouldShowCluePiecesPrompt())
                {
                    // The bank prompt appears only at bank upgrade level 3 with the train station
                    // at level 2. Other levels fall through to the normal location popup.
                    if (locationName == "ENG_bankVault")
                    {
                        int bankLockLevel = LocationHelper.GetLocationUpgradeLevel("ENG_bankVault");
                        int trainStationLockLevel = LocationHelper.GetLocationUpgradeLevel("ENG_trainStation");
                        if (bankLockLevel == 3 && trainStationLockLevel == 2)
                        {
                            mediator.StartCluePiecesPrompt();
                            return;
                        }
                    }
                    else if (locationName == "ENG_trainStation")
                    {
                        // Clicking the train station clears the prompt flag and still opens the
                        // usual popup below.
                        mediator.ClearShouldShowCluePiecesPromptFlag();
                    }
                }                

                var state = LocationHelper.GetLocationState(locationName);
                // Only FullyUnlocked opens the unlocked popup. Every other location state opens
                // the locked one.
                if (state == SaveGame.LocationState.FullyUnlocked)
                {
                    mediator.StartUnlockedLocationPopup(locationName);
                }
                else
                {
                    mediator.StartLockedLocationPopup(locationName);
                }
                return;
            }
            else    // doing tutorial
            {
                // Each arrow step advances to its matching step without the arrow. Tutorial states
                // not listed here ignore location clicks.
                switch (TutorialHelper.GetTutorialState())
                {
                    case (SaveGame.TutorialState.NeedMoreCluesDialogueArrow):
                    {
                        MoveToNextTutorialStateIfCorrectLocation(mediator, locationName, SaveGame.TutorialState.NeedMoreCluesDialogue);
                        break;
                    }
                    case (default(SaveGame.TutorialState)):
                    {
                        MoveToNextTutorialStateIfCorrectLocation(mediator, locationName, SaveGame.TutorialState.IntroDialogue);
                        break;
                    }
                    case (SaveGame.TutorialState.LetsUnlockTheBankArrow):
                    {
                        MoveToNextTutorialStateIfCorrectLocation(mediator, locationName, SaveGame.TutorialState.LetsUnlockTheBank);
                        break;
                    }
                    case (SaveGame.TutorialState.UnlockTheBankArrowOnMapAuto):
                    {
                        MoveToNextTutorialStateIfCorrectLocation(mediator, locationName, SaveGame.TutorialState.UnlockTheBankArrowOnDialog);
                        break;
                    }
                    case (SaveGame.TutorialState.BankUnlockedWithCluesArrow):
                    {
                        MoveToNextTutorialStateIfCorrectLocation(mediator, locationName, SaveGame.TutorialState.BankUnlockedWithClues);
                        break;
                    }
                    case (SaveGame.TutorialState.TrainStationCongratulationsArrow):
                    {
                        MoveToNextTutorialStateIfCorrectLocation(mediator, locationName, SaveGame.TutorialState.TrainStationCongratulations);
                        break;
                    }
                    case (SaveGame.TutorialState.TracksToBankFinished):
                    {
                        MoveToNextTutorialStateIfCorrectLocation(mediator, locationName, SaveGame.TutorialState.LetsGoToTheBank);
                        break;
                    }
                    case (SaveGame.TutorialState.BankVaultIntroDialogueArrow):
                    {
                        MoveToNextTutorialStateIfCorrectLocation(mediator, locationName, SaveGame.TutorialState.BankVaultIntroDialogue);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A click on any location other than the arrowed one is ignored, so the player has to
        /// click the target.
        /// </summary>
        private void MoveToNextTutorialStateIfCorrectLocation(MapMediator mediator, string locationName, SaveGame.TutorialState nextTutorialState)
        {
            if (locationName == m_tutorialLocationName)
            {
                MoveToNextTutorialState(mediator, nextTutorialState);
            }
        }

        /// <summary>
        /// The arrow is destroyed and the new tutorial state saved before the mediator is asked to
        /// start the tutorial from the current state.
        /// </summary>
        private void MoveToNextTutorialState(MapMediator mediator, SaveGame.TutorialState nextState)
        {   
            mediator.SetCameraToLocation(m_tutorialLocationName, false);
            mediator.DestroyTutorialArrowPopup();
            TutorialHelper.SetTutorialState(nextState);
            mediator.StartTutorialStateFromInsideTutorial();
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
            // During the tutorial these displays do nothing. Afterwards, the telemetry event is
            // logged before the shop opens at the matching section.
            if (TutorialHelper.IsTutorialFinished())
            {
                SingletonManager.Get<TelemetryManager>().LogEvent("PremiumCurrencyDisplayClicked");
                mediator.StartShopPopup(Shop.ShopSection.PremiumGameCurrency);
            }
        }
        
        public override void OnEnergyDisplayClicked(MapMediator mediator)
        {
            if (TutorialHelper.IsTutorialFinished())
            {
                SingletonManager.Get<TelemetryManager>().LogEvent("EnergyDisplayClicked");
                mediator.StartShopPopup(Shop.ShopSection.Energy);
            }
        }

        public override void OnBackButtonClicked(MapMediator mediator)
        {
            mediator.ShowBackButtonConfirmationPopup(this);
        }
	}
}
