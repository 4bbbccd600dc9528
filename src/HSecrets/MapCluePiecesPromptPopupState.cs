/*
 * Shows a prompt that offers two fixed map locations, logging CluePiecePromptShown when it opens.
 * Button 01 moves the camera to ENG_trainStation and button 02 to ENG_bankVault, and each then
 * auto-clicks that location. Back acts as button 02, and the close and main buttons do nothing
 * here.
 */
namespace HSecrets
{
    using HSecrets.Shop;
    using Belviro.Core;
    using Belviro.Network.Analytics;

    public class MapCluePiecesPromptPopupState : I_MapMediatorState
    {
        public MapCluePiecesPromptPopupState()
        {
        }

        public override void Start(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            SingletonManager.Get<TelemetryManager>().LogEvent("CluePiecePromptShown");
            mediator.InstantiateCluePiecesPrompt();
        }

        public override void Finish(MapMediator mediator)
        {
            // The prompt is destroyed before the close event is sent, the reverse of the order
            // used in Start.
            mediator.DestroyCluePiecesPrompt();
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
        }

        public override void OnPopupMainButtonClicked(MapMediator mediator)
        {
        }

        public override void OnPopupButton01Clicked(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
            // The camera move and the auto-click use the same key string, so both must name the
            // same location.
            mediator.SetCameraToLocation("ENG_trainStation", false);
            mediator.AutoClickLocation("ENG_trainStation");
        }

        public override void OnPopupButton02Clicked(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
            mediator.SetCameraToLocation("ENG_bankVault", false);
            mediator.AutoClickLocation("ENG_bankVault");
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

        /// <summary>
        /// Back takes the bank vault path rather than closing the prompt.
        /// </summary>
        public override void OnBackButtonClicked(MapMediator mediator)
        {
            OnPopupButton02Clicked(mediator);
        }
    }
}
