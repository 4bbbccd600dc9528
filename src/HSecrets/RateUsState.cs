/*
 * Map state for the rate-us popup, run as a two-step flow tracked in m_internalState. Start opens
 * the rate-us popup in the first step. There, button 01 means "don't like" and swaps in a
 * contact-us confirmation popup, and button 02 opens the ratings page. In the contact-us step,
 * button 01 opens an email and button 02 goes back to the rate-us popup. Close, email and ratings
 * each destroy the popup that is showing and then ask the mediator to wait before the post-rate-us
 * dialogue scene.
 */
using UnityEngine;
using Belviro.Network.Analytics;
using Belviro.Core;
using Belviro;


namespace HSecrets
{
    public class RateUsState : I_MapMediatorState
    {
        /// <summary>
        /// Records which popup is on screen, and so what buttons 01, 02 and back mean.
        /// </summary>
        enum InternalState
        {
            WaitingForMainButtonPress,
            ViewingEmailUs
        }

        private InternalState m_internalState;

        public RateUsState()
        {
        }

        public override void Start(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            SingletonManager.Get<TelemetryManager>().LogEvent("RateUsShown");
            mediator.InstantiateRateUsPopup();
            // Reset on every Start, so each showing begins at the rate-us question.
            m_internalState = InternalState.WaitingForMainButtonPress;
        }

        public override void Finish(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
        }

        public override void Update(MapMediator mediator)
        {

        }

        public override void OnLocationClicked(string locationName, MapMediator mediator)
        {
        }

        public override void OnPopupCloseButtonClicked(MapMediator mediator)
        {
            mediator.SendGameEvent( MapGameEvent.DialogCloseButtonPressed );
            // Closing is logged as a Cancel result. The rate-us flag is not cleared on this path.
            var parms = new TelemetryParams("Result", "Cancel");
            SingletonManager.Get<TelemetryManager>().LogEvent("RateUsResult", parms);

            mediator.DestroyRateUsPopup();
            GoToAppropriateState(mediator);
        }

        /// <summary>
        /// The shared exit for close, email and ratings.
        /// </summary>
        void GoToAppropriateState(MapMediator mediator)
        {
            mediator.WaitBeforeTriggeringPostRateUsPopupDialogueScene();
        }

        public override void OnPopupMainButtonClicked(MapMediator mediator)
        {
        }

        private void OnDontLikeButtonPressed(MapMediator mediator)
        {
            // The guard means the swap happens only from the first step. Buttons 1 and 2 of the
            // new popup map to EmailUs and CancelEmailUs through OnPopupButton01Clicked and
            // OnPopupButton02Clicked.
            if (m_internalState == InternalState.WaitingForMainButtonPress)
            {
                m_internalState = InternalState.ViewingEmailUs;

                var parms = new TelemetryParams("Result", "DontLike");
                SingletonManager.Get<TelemetryManager>().LogEvent("RateUsResult", parms);

                mediator.DestroyRateUsPopup();

                mediator.InstantiateConfirmationPopup();
                SettingsMenuConfirmationPopup popup = mediator.GetConfirmationPopup();
                popup.SetTitleLocalised( "SET_ContactUsTitle" );
                popup.SetMessageLocalised( "SET_ExternalWebPageMessage" );
                popup.SetButtonTextLocalised( 1, "SET_ConfirmButton_YES" );
                popup.SetButtonTextLocalised( 2, "SET_ConfirmButton_NO" );
            }
        }

        /// <summary>
        /// Undoes the swap and returns to the first step without logging anything.
        /// </summary>
        private void CancelEmailUs(MapMediator mediator)
        {
            mediator.DestroyConfirmationPopup();

            mediator.InstantiateRateUsPopup();
            m_internalState = InternalState.WaitingForMainButtonPress;
        }

        private void EmailUs(MapMediator mediator)
        {
            mediator.DestroyConfirmationPopup();

            GoToAppropriateState(mediator);
            
            // The rate-us flag is cleared on both the email path and the ratings path.
            SingletonManager.Get<SaveGameBehaviour>().Data.ClearRateUsFlag();
            Application.OpenURL("mailto:support@feedback.example?subject=My%20Feedback%20On%20Enigma%20Express");
        }

        private void OpenRatingsPage(MapMediator mediator)
        {      
            // The popup is destroyed and the exit is requested before the external page opens. The
            // URL comes from application settings and is logged before it is opened.
            mediator.DestroyRateUsPopup();
            
            GoToAppropriateState(mediator);
            
            var parms = new TelemetryParams("Result", "OpenRatingsPage");
            SingletonManager.Get<TelemetryManager>().LogEvent("RateUsResult", parms);

            SingletonManager.Get<SaveGameBehaviour>().Data.ClearRateUsFlag();
            string url = SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings.applicationURL;
            Belviro.Logging.Log("Trying to open ratings page: " + url);
            Application.OpenURL(url);
        }

        public override void OnPopupButton01Clicked(MapMediator mediator)
        {
            mediator.SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

            switch (m_internalState)
            {
                case (InternalState.WaitingForMainButtonPress):
                {
                    OnDontLikeButtonPressed(mediator);
                    break;
                }
                case (InternalState.ViewingEmailUs):
                {
                    EmailUs(mediator);
                    break;
                }
            }
        }

        public override void OnPopupButton02Clicked(MapMediator mediator)
        {
            mediator.SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

            switch (m_internalState)
            {
                case (InternalState.WaitingForMainButtonPress):
                {
                    OpenRatingsPage(mediator);
                    break;
                }
                case (InternalState.ViewingEmailUs):
                {
                    CancelEmailUs(mediator);
                    break;
                }
            }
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
            // In the first step, back counts as a Cancel close. In the contact-us step, it acts as
            // button 02 and returns to the rate-us popup instead of leaving.
            if(m_internalState == InternalState.WaitingForMainButtonPress)
            {
                OnPopupCloseButtonClicked(mediator);    
            }
            else
            {
                OnPopupButton02Clicked(mediator);
            }
        }
    }
}
