/*
 * Mediator state shown while the player picks a game mode: Start creates the game mode popup and
 * Finish destroys it. Button clicks are mapped in OnButtonClicked. Closing returns the mediator to
 * its previous state. Each of the four mode buttons stores the mode in the shared GameState,
 * spends the location's energy cost, may show an advert and replays the scene. The back button
 * acts as close, and every other input callback does nothing.
 */
using UnityEngine;

using Belviro;
using Belviro.Core;

namespace HSecrets
{
	public class HOSChoosingGameModeState : I_HOSMediatorState
	{
		#region I_HOSMediatorState methods
		
		public override void Start(HOSMediator mediator, bool wasRestarted)
		{
            mediator.InstantiateGameModePopup();
		}

		public override void Finish(HOSMediator mediator)
		{
            mediator.DestroyGameModePopup();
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

        public override void OnPopupMainButtonClicked(HOSMediator mediator)
        {
        }

        public override void OnPopupCloseButtonClicked(HOSMediator mediator)
        {
        }

        public override void OnBackButtonClicked(HOSMediator mediator)
        {
            // Routing back through the same switch makes the hardware back button behave exactly
            // like the popup's close button.
            OnButtonClicked(mediator, HOSMediator.HOSButtonType.ClosePopup);
        }

        public override void OnButtonClicked(HOSMediator mediator, HOSMediator.HOSButtonType buttonType)
        {
            // Any button type not listed is ignored.
            switch (buttonType)
            {
                case HOSMediator.HOSButtonType.ClosePopup:
                    ClosePopup(mediator);
                    break;
                case HOSMediator.HOSButtonType.SelectComboMode:
                    SelectGameMode(mediator, HOSMediator.GameMode.Combo);
                    break;
                case HOSMediator.HOSButtonType.SelectChainReactionMode:
                    SelectGameMode(mediator, HOSMediator.GameMode.ChainReaction);
                    break;
                case HOSMediator.HOSButtonType.SelectSelectionMode:
                    SelectGameMode(mediator, HOSMediator.GameMode.Selection);
                    break;
                case HOSMediator.HOSButtonType.SelectCascadeMode:
                    SelectGameMode(mediator, HOSMediator.GameMode.Cascade);
                    break;
            }
        }

        #endregion

        #region Actions

        private void ClosePopup(HOSMediator mediator)
        {
            mediator.SendGameEvent(HOSGameEvent.GenericButtonPressed);

            // Returns to whichever state was active before the popup, without spending energy.
            mediator.GoBackToPreviousState();
        }

        private void SelectGameMode(HOSMediator mediator, HOSMediator.GameMode gameMode)
        {
            mediator.SendGameEvent(HOSGameEvent.GenericButtonPressed);

            // The mode is written to the shared GameState before ReplayScene is called.
            GameState gameState = SingletonManager.Get<GameState>();
            gameState.GameMode = gameMode;

            // The current location's energy cost is charged on every mode selection.
            InGameCurrencyHelper.DecreaseEnergy(LocationHelper.GetEnergyCostForCurrentLocation());
            AdvertHelper.ShowAdvertIfEligible();
            // The argument here is false, while the replay button in HOSShowingResultsState passes
            // true.
            mediator.ReplayScene(false);
        }

        #endregion
    }
}
