/*
 * Runs the pre-round phase. Start resets the scene and displays, then opens the first of a chain
 * of popups, and each main-button press in OnPopupMainButtonClicked closes the current popup and
 * opens the next. The chain runs clue-piece challenge intro and target, or border-point challenge
 * target, then power-up intro, then power-up selection or the ready popup. Intro popups appear
 * only when the mediator's flags ask for them. m_internalState records the open popup, so the
 * button handler and Finish know what to close. The game-play callbacks do nothing in this state.
 */
namespace HSecrets
{
	using UnityEngine;


	public class HOSWaitingForRoundStartState : I_HOSMediatorState
	{
		enum InternalState
		{
			ShowingPowerUpIntroPopup,
			ShowingCluePieceChallengeIntroPopup,
			ShowingCluePieceChallengeTargetPopup,
			ShowingBorderPointChallengeTargetPopup,
			ShowingReadyPopup,
			ShowingPowerUpSelectionPopup
		}
		
		/// <summary>
		/// Each Show method sets this before creating its popup, and Finish and
		/// OnPopupMainButtonClicked branch on it.
		/// </summary>
		InternalState m_internalState = InternalState.ShowingReadyPopup;

		
		public HOSWaitingForRoundStartState()
		{
		}

		
		public override void Start(HOSMediator mediator, bool wasRestarted)
		{
			mediator.SendGameEvent(HOSGameEvent.WaitingForRoundStartStarted, this);
			HideAllSprites(mediator);
			mediator.InitialiseDisplays();
			Belviro.Core.SingletonManager.Get<Belviro.Social.SocialManager>().ClearScreenshotForPosting("PassiveHOSPlayedGameShare");
			mediator.ResetScoreDisplay(this);
			mediator.ResetComboBar();
			mediator.ResetRoundTimer(this);
			mediator.ResetItemTimer();

			// A pending clue-piece challenge takes precedence over a border-point challenge, and
			// both lead on to the power-up popups.
			if (ChallengeHelper.IsCluePieceChallengePendingAtCurrentLocation())
			{
				if (mediator.ShouldShowCluePieceChallengeIntro())
				{
					ShowCluePieceChallengeIntroPopup(mediator);
				}
				else
				{
					ShowCluePieceChallengeTargetPopup(mediator);
				}
			}
			else if (ChallengeHelper.IsAttemptingBorderPointChallenge())
			{
				ShowBorderPointChallengeTargetPopup(mediator);
			}
			else
			{
				ShowPowerupIntroOrOtherAppropriatePopup(mediator);
			}
		}

		
		/// <summary>
		/// Its button clears the intro flag and moves on to the target popup.
		/// </summary>
		void ShowCluePieceChallengeIntroPopup(HOSMediator mediator)
		{
			m_internalState = InternalState.ShowingCluePieceChallengeIntroPopup;

			mediator.InstantiateTutorialBoxPopup();
			HOSTutorialBoxPopup tutorialBoxPopup = mediator.GetTutorialBoxPopup();
			tutorialBoxPopup.ShowButton(mediator);
			tutorialBoxPopup.SetButtonTextLocalised("HOS_Tutorial_DialogueButton_2");
			tutorialBoxPopup.SetMessageLocalised("SUB_Tutorial_CluePieceChallenge");
			mediator.SendGameEvent(HOSGameEvent.SUB_Tutorial_CluePieceChallenge);
		}


		void DestroyCluePieceChallengeIntroPopup(HOSMediator mediator)
		{
			mediator.DestroyTutorialBoxPopup();
		}


		void ShowCluePieceChallengeTargetPopup(HOSMediator mediator)
		{
			m_internalState = InternalState.ShowingCluePieceChallengeTargetPopup;
			mediator.InstantiateCluePieceChallengePopup();
			CluePieceChallengePopup popup = mediator.GetCluePieceChallengePopup();
			popup.Initialise(mediator);
			popup.SetTitleLocalised(LocationHelper.GetCurrentLocationDisplayName());
			popup.SetChallengeTitleLocalised("GUI_ClueChallenge_Title");
			popup.SetChallengeMessageLocalised("GUI_ClueChallenge_Intro");
			string challengeDescriptionKey = string.Empty;

			// Picks the description text by challenge type; the challenge target value is
			// substituted into it.
			switch (ChallengeHelper.GetCluePieceChallengeType())
			{
				case SettingData.RegularChallengeType.Items:
					challengeDescriptionKey = "GUI_ClueChallenge_DescriptionItems";
					break;
				case SettingData.RegularChallengeType.Score:
					challengeDescriptionKey = "GUI_ClueChallenge_DescriptionScore";
					break;
				case SettingData.RegularChallengeType.Multiplier:
					challengeDescriptionKey = "GUI_ClueChallenge_DescriptionMultiplier";
					break;
			}

			popup.SetChallengeTargetTextLocalisedWithSubstitution(challengeDescriptionKey, ChallengeHelper.GetCluePieceChallengeTarget());
			popup.SetButtonTextLocalised("HOS_Tutorial_DialogueButton_2");
		}


		void DestroyCluePieceChallengeTargetPopup(HOSMediator mediator)
		{
			mediator.DestroyCluePieceChallengePopup();
		}
		

		/// <summary>
		/// Reuses the clue-piece challenge popup with border-point texts, which is why it is closed
		/// with DestroyCluePieceChallengePopup. The target line is set as ready-made text rather
		/// than a localisation key.
		/// </summary>
		void ShowBorderPointChallengeTargetPopup(HOSMediator mediator)
		{
			m_internalState = InternalState.ShowingBorderPointChallengeTargetPopup;
			mediator.InstantiateCluePieceChallengePopup();
			CluePieceChallengePopup popup = mediator.GetCluePieceChallengePopup();
			popup.Initialise(mediator);
			popup.SetTitleLocalised(LocationHelper.GetCurrentLocationDisplayName());
			popup.SetChallengeTitleLocalised("GUI_BorderChallenge_Title");
			popup.SetChallengeMessageLocalised("GUI_BorderChallenge_Intro");
			popup.SetChallengeTargetText(BorderPointHelper.GetBorderPointChallengeText());
			popup.SetButtonTextLocalised("HOS_Tutorial_DialogueButton_2");
		}

		
		void DestroyBorderPointChallengeTargetPopup(HOSMediator mediator)
		{
			mediator.DestroyCluePieceChallengePopup();
		}


		void ShowPowerUpIntroPopup(HOSMediator mediator)
		{
			m_internalState = InternalState.ShowingPowerUpIntroPopup;

			mediator.InstantiateTutorialBoxPopup();
			HOSTutorialBoxPopup tutorialBoxPopup = mediator.GetTutorialBoxPopup();
			tutorialBoxPopup.ShowButton(mediator);
			tutorialBoxPopup.SetButtonTextLocalised("HOS_Tutorial_DialogueButton_2");
			tutorialBoxPopup.SetMessageLocalised("SUB_Tutorial_PowerUpIntro");
			mediator.SendGameEvent(HOSGameEvent.SUB_Tutorial_PowerUpIntro);
		}


		void DestroyPowerUpIntroPopup(HOSMediator mediator)
		{
			mediator.DestroyTutorialBoxPopup();
		}


		void AddTutorialBoxWithButton(HOSMediator mediator, string messageKey, string buttonTextKey)
		{
			mediator.InstantiateTutorialBoxPopup();
			HOSTutorialBoxPopup tutorialBoxPopup = mediator.GetTutorialBoxPopup();
			tutorialBoxPopup.ShowButton(mediator);
			tutorialBoxPopup.SetButtonTextLocalised(buttonTextKey);
			tutorialBoxPopup.SetMessageLocalised(messageKey);
			tutorialBoxPopup.ShowCrookshank();
			tutorialBoxPopup.HideFadeBackground();
		}


		/// <summary>
		/// Shows the ready popup over the screen overlay; the playing state's Start hides that
		/// overlay.
		/// </summary>
		void ShowRoundStartPopup(HOSMediator mediator)
		{
			m_internalState = InternalState.ShowingReadyPopup;

			mediator.ShowScreenOverlay();
			mediator.InstantiateRoundStartPopup();
			HOSRoundStartPopup roundStartPopup = mediator.GetRoundStartPopup();
			roundStartPopup.SetTitleLocalised(mediator.GetLocationDisplayName());
			roundStartPopup.SetMessageLocalised("HOS_RoundAnticipation_READY");
			roundStartPopup.SetButtonTextLocalised("HOS_PlayButton");
		}


		void ShowPowerUpSelectionPopup(HOSMediator mediator)
		{
			m_internalState = InternalState.ShowingPowerUpSelectionPopup;
			mediator.InstantiatePowerUpSelectionPopup();
		}

		
		/// <summary>
		/// Deactivates every UISprite under the scene root's 'export_objects' child, inactive ones
		/// included. If the child is missing or has no sprites, an error is logged and nothing is
		/// changed.
		/// </summary>
		void HideAllSprites(HOSMediator mediator)
		{
			Transform sceneRootTransform = mediator.GetSceneRoot(this).transform;

			if(sceneRootTransform == null)
			{
				Belviro.Logging.LogError("Failed to get scene root");
				return;
			}

			Transform gameObjectsTransform = sceneRootTransform.GetNamedChildTransform("export_objects");

			if(gameObjectsTransform == null)
			{
				Belviro.Logging.LogError("Failed to find 'export_objects' form scene root called " + sceneRootTransform.name);
				return;
			}

			var sprites = new System.Collections.Generic.List<UISprite>();
			gameObjectsTransform.gameObject.GetComponentsInChildrenIncludeInactive(sprites);

			if(sprites.Count == 0)
			{
				Belviro.Logging.LogError("Failed to find any UISprites");
				return;
			}

			foreach(var sprite in sprites)
			{
				sprite.gameObject.SetActive(false);
			}
		}
		


		
		/// <summary>
		/// Closes whichever popup is still open: the ready popup if it was the last one shown,
		/// otherwise the power-up selection popup.
		/// </summary>
		public override void Finish(HOSMediator mediator)
		{
			mediator.SendGameEvent(HOSGameEvent.WaitingForRoundStartFinished, this);

			if (m_internalState == InternalState.ShowingReadyPopup)
			{
				mediator.DestroyRoundStartPopup();
			}
			else
			{
				mediator.DestroyPowerUpSelectionPopup();
			}
		}

		
		public override void Update(HOSMediator mediator)
		{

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
		/// The power-up intro appears only when the mediator asks for it; otherwise the chain goes
		/// straight to selection or the ready popup.
		/// </summary>
		void ShowPowerupIntroOrOtherAppropriatePopup(HOSMediator mediator)
		{
			if(mediator.ShouldShowPowerUpIntro())
			{
				ShowPowerUpIntroPopup(mediator);
			}
			else
			{
				ShowPowerupSelectionOrRoundStartPopup(mediator);
			}
		}


		/// <summary>
		/// The selection popup replaces the ready popup when power-ups are available; both end the
		/// chain.
		/// </summary>
		void ShowPowerupSelectionOrRoundStartPopup(HOSMediator mediator)
		{
			if(mediator.ArePowerUpsAvailable())
			{
				ShowPowerUpSelectionPopup(mediator);
			}
			else
			{
				ShowRoundStartPopup(mediator);
			}
		}


		public override void OnPopupMainButtonClicked(HOSMediator mediator)
		{
			mediator.SendGameEvent(HOSGameEvent.GenericButtonPressed, this);

			// Advances the popup chain. Each intro case clears its one-shot flag before destroying
			// its popup and showing the next one.
			switch(m_internalState)
			{
				case InternalState.ShowingPowerUpIntroPopup:
					mediator.ClearShowPowerUpIntroFlag();
					DestroyPowerUpIntroPopup(mediator);
					ShowPowerupSelectionOrRoundStartPopup(mediator);
				break;
				
				case InternalState.ShowingCluePieceChallengeIntroPopup:
					mediator.ClearShowCluePieceChallengeIntroFlag();
					DestroyCluePieceChallengeIntroPopup(mediator);
					ShowCluePieceChallengeTargetPopup(mediator);
				break;

				case InternalState.ShowingCluePieceChallengeTargetPopup:
					DestroyCluePieceChallengeTargetPopup(mediator);
					ShowPowerupIntroOrOtherAppropriatePopup(mediator);
				break;

				case InternalState.ShowingBorderPointChallengeTargetPopup:
					DestroyBorderPointChallengeTargetPopup(mediator);
					ShowPowerupIntroOrOtherAppropriatePopup(mediator);
				break;

				// Either final popup starts round anticipation; the popup itself is closed by
				// Finish, not here.
				case InternalState.ShowingReadyPopup:
				case InternalState.ShowingPowerUpSelectionPopup:
					mediator.StartRoundAnticipation();
				break;
			}
		}


		public override void OnPopupCloseButtonClicked(HOSMediator mediator)
		{
		}


		public override void OnBackButtonClicked(HOSMediator mediator)
		{

		}


		public override void OnButtonClicked(HOSMediator mediator, HOSMediator.HOSButtonType buttonType)
		{

		}
	}
}
