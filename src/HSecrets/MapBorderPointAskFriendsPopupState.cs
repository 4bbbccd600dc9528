/*
 * Shows the border-point ask-friends popup on the map: Start sends the info-box-opens event and
 * creates the popup, and Finish sends the matching close event and destroys it. The close button
 * and the back button are the only inputs handled; both send the close event and return to the
 * previous map state.
 */
namespace HSecrets
{
	/// <summary>
	/// Map border point ask facebook friends popup state.
	/// </summary>
	public class MapBorderPointAskFriendsPopupState : I_MapMediatorState
	{
		public override void Start(MapMediator mediator)
		{
			mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
			mediator.InstantiateBorderPointAskFriendsPopup();
		}

		public override void Finish(MapMediator mediator)
		{
			mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
			mediator.DestroyBorderPointAskFriendsPopup();
		}

		public override void Update(MapMediator mediator)
		{
		}

		public override void OnLocationClicked(string locationName, MapMediator mediator)
		{
		}

		public override void OnPopupCloseButtonClicked(MapMediator mediator)
		{
			// The close event is sent before the state change, so it goes out while this state is
			// still the current one.
			mediator.SendGameEvent(MapGameEvent.DialogCloseButtonPressed);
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
			// Back shares the close button's path, so it sends the same event and leaves the same
			// way.
			OnPopupCloseButtonClicked(mediator);
		}
	}
}
