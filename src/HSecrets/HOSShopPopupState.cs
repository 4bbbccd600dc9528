/*
 * Mediator state for the time the shop popup is on screen. Start and Finish pair the popup's
 * creation and destruction with started and finished game events. Closing the popup or pressing
 * back sends a button event and hands control back to the mediator's previous state. Every other
 * click, timer and transition event is ignored while this state is active.
 */
using System;
using Belviro;

namespace HSecrets
{
    public class HOSShopPopupState : I_HOSMediatorState
    {
        public HOSShopPopupState()
            : base()
        {
        }

        /// <summary>
        /// wasRestarted is not read, so a restart creates the popup and sends the start event
        /// again, just like a first start.
        /// </summary>
        public override void Start(HSecrets.HOSMediator mediator, bool wasRestarted)
        {
            mediator.SendGameEvent(HOSGameEvent.ShopPopupStarted);
            mediator.InstantiateShopPopup();
        }

        /// <summary>
        /// Finish is where the popup is torn down, so leaving this state by any route removes it.
        /// </summary>
        public override void Finish(HSecrets.HOSMediator mediator)
        {
            mediator.SendGameEvent(HOSGameEvent.ShopPopupFinished);
            mediator.DestroyShopPopup();
        }

        public override void Update(HSecrets.HOSMediator mediator)
        {
            
        }

        public override void OnWrongClick(HSecrets.HOSMediator mediator)
        {
            
        }

        public override void OnItemClicked(HSecrets.HOSMediator mediator, HSecrets.HOSItem item, bool wasAutoClicked)
        {
            
        }

        public override void OnRoundFinished(HSecrets.HOSMediator mediator)
        {
            
        }

        public override void OnItemTimerRanOut(HSecrets.HOSMediator mediator)
        {
            
        }

        public override void OnClickedItemFinishedTransition(HSecrets.HOSMediator mediator, HSecrets.HOSItem item)
        {
            
        }

        public override void OnItemDisplayFinishedTransition(HSecrets.HOSMediator mediator)
        {
            
        }

        public override void OnPopupMainButtonClicked(HSecrets.HOSMediator mediator)
        {
            
        }

        /// <summary>
        /// The button event is sent before going back, because going back may run this state's
        /// Finish and send the finished event.
        /// </summary>
        public override void OnPopupCloseButtonClicked(HSecrets.HOSMediator mediator)
        {
            mediator.SendGameEvent(HOSGameEvent.GenericButtonPressed);
            mediator.GoBackToPreviousState();
        }

        /// <summary>
        /// Back is handled exactly as the close button, including the button event.
        /// </summary>
        public override void OnBackButtonClicked(HSecrets.HOSMediator mediator)
        {
            OnPopupCloseButtonClicked(mediator);
        }

        public override void OnButtonClicked(HSecrets.HOSMediator mediator, HSecrets.HOSMediator.HOSButtonType buttonType)
        {
            
        }
    }
}
