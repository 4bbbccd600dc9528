/*
 * Mediator state for the countdown before a round. Start sends the start event, shows the overlay
 * and creates the anticipation popup. It then initialises the popup with the round timer and a
 * callback that moves the mediator to round setup. Finish sends the finish event, hides the
 * overlay and destroys the popup. Every input callback is empty, so clicks are ignored during the
 * countdown.
 */
using UnityEngine;

using Belviro;

namespace HSecrets
{
	public class HOSRoundAnticipationState : I_HOSMediatorState
	{
		#region I_HOSMediatorState methods
		
		public override void Start(HOSMediator mediator, bool wasRestarted)
		{
			mediator.SendGameEvent(HOSGameEvent.RoundAnticipationStarted, this);

            mediator.ShowScreenOverlay();

			mediator.InstantiateRoundAnticipationPopup();

			HOSRoundAnticipationPopup roundAnticipationPopup = mediator.GetRoundAnticipationPopup();

            mediator.GetRoundTimerParticlePosition();

            roundAnticipationPopup.Initialise(mediator.GetRoundTimer(),
            	mediator,
                delegate() 
                {
					mediator.StartRoundSetup(this);
				});
		}

		public override void Finish(HOSMediator mediator)
		{
			mediator.SendGameEvent(HOSGameEvent.RoundAnticipationFinished, this);

            mediator.HideScreenOverlay();
			mediator.DestroyRoundAnticipationPopup();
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
        }

        public override void OnButtonClicked(HOSMediator mediator, HOSMediator.HOSButtonType buttonType)
        {
        }

        #endregion
    }
}
