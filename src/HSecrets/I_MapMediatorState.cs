/*
 * Abstract base for the map mediator's states. Each state receives the MapMediator with every
 * lifecycle and input call, and each concrete state shown overrides every member, leaving unused
 * hooks empty.
 */
namespace HSecrets
{
    public abstract class I_MapMediatorState
    {
        /// <summary>
        /// In the states shown, Start builds the state's popup and Finish destroys it.
        /// </summary>
        public abstract void Start(MapMediator mediator);

        public abstract void Finish(MapMediator mediator);

        public abstract void Update(MapMediator mediator);

        public abstract void OnLocationClicked(string locationName, MapMediator mediator);

        public abstract void OnPopupCloseButtonClicked(MapMediator mediator);

        public abstract void OnPopupMainButtonClicked(MapMediator mediator);

        public abstract void OnPopupButton01Clicked(MapMediator mediator);

        public abstract void OnPopupButton02Clicked(MapMediator mediator);

        public abstract void OnPopupButton03Clicked(MapMediator mediator);

        public abstract void OnPopupButton04Clicked(MapMediator mediator);

        public abstract void OnPremiumCurrencyDisplayClicked(MapMediator mediator);

        public abstract void OnEnergyDisplayClicked(MapMediator mediator);

        public abstract void OnBackButtonClicked(MapMediator mediator);
    }
}
