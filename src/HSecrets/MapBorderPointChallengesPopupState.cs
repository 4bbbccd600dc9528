/*
 * Runs the border-point challenge popup on the map, which can show one of three popups: the next
 * challenge on offer, a countdown between challenges, or a final unlock. Start picks the internal
 * state from BorderPointHelper and then creates, fills and refreshes the matching popup. The
 * internal state also decides which popup is destroyed, so it must always match the popup on
 * screen. While the countdown is showing, Update checks the state again each call and swaps in the
 * challenge popup once the countdown is over. Once a hidden object scene transition has started, a
 * flag makes all later button input do nothing.
 */
using HSecrets.Shop;
using Belviro.Core;
using UnityEngine;

namespace HSecrets
{
	/// <summary>
	/// Map border point challenge popup state.
	/// </summary>
	public class MapBorderPointChallengesPopupState : I_MapMediatorState
	{
		/// <summary>
		/// Each value matches exactly one popup prefab, and the switches below use it to choose
		/// which popup to create, fill, refresh and destroy.
		/// </summary>
		private enum InternalState
		{
			Unknown,
			ShowingMainChallengePopup, //challenge on offer but not started
			ShowingChallengeTimerPopup, //challenge in progress
			ShowingChallengeCompletePopup, //challenge completed, waiting for user input to finish off the unlock
		};

		private InternalState m_internalState;

		/// <summary>
		/// Set once StartHiddenObjectScene begins the scene transition; the close, back and popup
		/// button handlers then return at once, so the transition cannot be started twice or
		/// undone.
		/// </summary>
		private bool m_hasFinished = false;

		public override void Start(MapMediator mediator)
		{
			m_hasFinished = false;
			mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
			// The internal state must be decided first, because the instantiate, fill and refresh
			// steps all switch on it.
			UpdateInternalState(mediator);
			InstantiatePopup(mediator);
			SetInitialPopupState(mediator);
			UpdatePopupState(mediator);
		}

		/// <summary>
		/// The checks run in priority order and the first match wins. A finished challenge task
		/// beats a running timer, and the timer popup only appears when a challenge has been
		/// completed and it is not the first one. Otherwise the next challenge is offered.
		/// </summary>
		private void UpdateInternalState(MapMediator mediator)
		{
			//1. Are we actually done!?
			if (BorderPointHelper.HasBorderPointChallengesTaskBeenCompleted(null) == true)
			{
				m_internalState = InternalState.ShowingChallengeCompletePopup;
				return;
			}

			//2. Not completely done, but have we just completed another challenge and waiting for the timer?
			if (BorderPointHelper.IsBorderPointChallengeWaitingForTimer() == true &&
				BorderPointHelper.IsOnFirstBorderPointChallenge() == false)
			{
				m_internalState = InternalState.ShowingChallengeTimerPopup;
				return;
			}

			//3. Last but not least - we need to show the next challenge to start unlocking
			m_internalState = InternalState.ShowingMainChallengePopup;
		}

		private void InstantiatePopup(MapMediator mediator)
		{
			switch (m_internalState)
			{
			case InternalState.ShowingMainChallengePopup:
				mediator.InstantiateBorderPointChallengePopup();
				break;

			case InternalState.ShowingChallengeTimerPopup:
				mediator.InstantiateBorderPointChallengeTimerPopup();
				break;

			case InternalState.ShowingChallengeCompletePopup:
				mediator.InstantiateBorderPointChallengeCompletePopup();
				break;
			}
		}

		/// <summary>
		/// Fills the popup once with values that do not change while it is open. It must run after
		/// InstantiatePopup, because each case fetches the popup the mediator has just created.
		/// </summary>
		private void SetInitialPopupState(MapMediator mediator)
		{
			switch (m_internalState)
			{
			case InternalState.ShowingMainChallengePopup:
				{
					MapBorderPointChallengePopup popup = mediator.GetBorderPointChallengePopup();
					popup.SetIntroText(BorderPointHelper.GetBorderPointChallengeIncompleteIntroText());
					popup.SetLocationNameText(BorderPointHelper.GetBorderPointChallengeLocationDisplayText());
					popup.SetChallengeText(BorderPointHelper.GetBorderPointChallengeText());
					popup.SetPlayAmountText(BorderPointHelper.GetBorderPointChallengeEnergyCostText());
					popup.SetSkipAmountText(BorderPointHelper.GetBorderPointSkipAmountText());
					popup.SetupLocks(BorderPointHelper.GetTotalNumberOfBorderPointChallenges(), BorderPointHelper.GetNumberOfCompletedBorderPointChallenges());
					popup.SetupGameModeIcon(BorderPointHelper.GetBorderPointChallengeGameMode());
				}
				break;

			case InternalState.ShowingChallengeTimerPopup:
				{
					MapBorderPointChallengeTimerPopup popup = mediator.GetBorderPointChallengeTimerPopup();
					popup.SetSkipAmountText(BorderPointHelper.GetBorderPointSkipAmountText());
					popup.SetChallengeTimerText(BorderPointHelper.GetBorderPointChallengeTimerText());
					popup.SetupLocks(BorderPointHelper.GetTotalNumberOfBorderPointChallenges(), BorderPointHelper.GetNumberOfCompletedBorderPointChallenges());
				}
				break;

			case InternalState.ShowingChallengeCompletePopup:
				{
					MapBorderPointChallengeCompletePopup popup = mediator.GetBorderPointChallengeCompletePopup();
					// The complete popup receives only the total number of challenges, since every
					// one of them is done.
					popup.SetupLocks(BorderPointHelper.GetTotalNumberOfBorderPointChallenges());
				}
				break;
			}
		}

		/// <summary>
		/// Only the countdown text changes over time, so the timer popup is the only one refreshed
		/// here.
		/// </summary>
		public void UpdatePopupState(MapMediator mediator)
		{
			switch (m_internalState)
			{
			case InternalState.ShowingMainChallengePopup:
				break;

			case InternalState.ShowingChallengeTimerPopup:
				{
					MapBorderPointChallengeTimerPopup popup = mediator.GetBorderPointChallengeTimerPopup();
					popup.SetChallengeTimerText(BorderPointHelper.GetBorderPointChallengeTimerText());
				}
				break;

			case InternalState.ShowingChallengeCompletePopup:
				break;
			}
		}

		public override void Finish(MapMediator mediator)
		{
			mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
			// DestroyPopup switches on the current internal state, so Update must keep that state
			// in step with the popup that is actually on screen.
			DestroyPopup(mediator);
		}

		private void DestroyPopup(MapMediator mediator)
		{
			switch (m_internalState)
			{
			case InternalState.ShowingMainChallengePopup:
				mediator.DestroyBorderPointChallengePopup();
				break;

			case InternalState.ShowingChallengeTimerPopup:
				mediator.DestroyBorderPointChallengeTimerPopup();
				break;

			case InternalState.ShowingChallengeCompletePopup:
				mediator.DestroyBorderPointChallengeCompletePopup();
				break;
			}
		}

		/// <summary>
		/// Update does work only while the countdown is showing, because that is the only state
		/// that can change without player input.
		/// </summary>
		public override void Update(MapMediator mediator)
		{
			//Showing the timer, so we can update it
			if (m_internalState == InternalState.ShowingChallengeTimerPopup)
			{
				//Firstly, check whether to transition to the next state
				UpdateInternalState(mediator);

				//We've moved to a state that needs a different visual!
				if (m_internalState == InternalState.ShowingMainChallengePopup)
				{
					// The timer popup is destroyed explicitly, since the internal state has
					// already moved on and DestroyPopup would now choose the wrong popup.
					mediator.DestroyBorderPointChallengeTimerPopup();
					InstantiatePopup(mediator);
					SetInitialPopupState(mediator);
				}

				//Update the visuals in whatever state we're in
				UpdatePopupState(mediator);
			}
		}

		public override void OnLocationClicked(string locationName, MapMediator mediator)
		{
		}

		public override void OnPopupCloseButtonClicked(MapMediator mediator)
		{
			if (m_hasFinished == true)
			{
				return;
			}

			mediator.SendGameEvent(MapGameEvent.DialogCloseButtonPressed);
			mediator.GoBackToPreviousState();
		}

		public override void OnPopupMainButtonClicked(MapMediator mediator)
		{
		}

		/// <summary>
		/// Tells the shared GameState which game mode and challenge type to use before the scene
		/// transition starts. It then sets the finished flag so that later input is ignored.
		/// </summary>
		private void StartHiddenObjectScene(MapMediator mediator)
		{
			GameState gameState = SingletonManager.Get<GameState>();
			gameState.GameMode = BorderPointHelper.GetBorderPointChallengeGameMode();
			gameState.SetHOSChallengeType(GameState.HOSChallengeType.BorderPointChallenge);

			mediator.StartHiddenObjectSceneTransition();
			m_hasFinished = true;
		}

		public override void OnPopupButton01Clicked(MapMediator mediator)
		{
			if (m_hasFinished == true)
			{
				return;
			}

			mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

			switch (m_internalState)
			{
			case InternalState.ShowingMainChallengePopup:
				{
					// If the player does not have enough energy, the energy section of the shop
					// opens and the challenge does not start.
					if (InGameCurrencyHelper.PlayerHasEnoughEnergyToDoBorderPointChallenge() == false)
					{
						mediator.StartShopPopup(ShopSection.Energy);
						return;
					}

					StartHiddenObjectScene(mediator);
				}
				break;

			case InternalState.ShowingChallengeTimerPopup:
				{
					// While the countdown is running, the main button offers an immediate unlock
					// instead of waiting.
					mediator.StartBorderPointUnlockNowPopup();
				}
				break;

			case InternalState.ShowingChallengeCompletePopup:
				{
					mediator.FullyUnlockLocationViaBorderPoint();
				}
				break;
			}
		}

		public override void OnPopupButton02Clicked(MapMediator mediator)
		{
			if (m_hasFinished == true)
			{
				return;
			}

			// The second button exists only on the main challenge popup. It opens the same
			// unlock-now popup that the timer popup's main button opens.
			DebugUtils.Assert(m_internalState == InternalState.ShowingMainChallengePopup,
				"Was expecting to be in the ShowingMainChallengePopup state!");

			mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
			mediator.StartBorderPointUnlockNowPopup();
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
			OnPopupCloseButtonClicked(mediator);
		}
	}
}
