/*
 * Map state for the shop popup. Start sends the started event and creates the popup, and Finish
 * sends the finished event and destroys it. Close or back returns the mediator to its previous
 * state. Every other input is ignored.
 */
namespace HSecrets
{

public class MapShopPopupState : I_MapMediatorState
{
    public MapShopPopupState()
    {
    }

    public override void Start(MapMediator mediator)
    {
        mediator.SendGameEvent(MapGameEvent.MapShopPopupStarted);
        mediator.InstantiateShopPopup();
    }

    public override void Finish(MapMediator mediator)
    {
        mediator.SendGameEvent(MapGameEvent.MapShopPopupFinished);
        mediator.DestroyShopPopup();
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
        mediator.GoBackToPreviousState();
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
    }

    public override void OnEnergyDisplayClicked(MapMediator mediator)
    {
    }

    public override void OnBackButtonClicked(MapMediator mediator)
    {
        // Back behaves exactly like close: it sends the same close event and returns to the
        // previous state.
        OnPopupCloseButtonClicked(mediator);
    }
}

}
