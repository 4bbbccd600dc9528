/*
 * Shows the popup that offers to finish a border point at once for premium currency. Start builds
 * the popup and writes the cost from InGameCurrencyHelper into it; Finish sends the close event
 * and destroys it. The main button opens the premium currency shop when the balance is short.
 * Otherwise it logs the purchase, deducts the cost and fully unlocks the location through the
 * mediator. Close and back return to the previous state rather than to navigation.
 */
namespace HSecrets
{
    using HSecrets.Shop;
    using Belviro;
    using Belviro.Core;
    using Belviro.Network.Analytics;

    public class MapBorderPointUnlockNowPopupState : I_MapMediatorState
    {
        public MapBorderPointUnlockNowPopupState()
        {
        }

        public override void Start(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            mediator.InstantiateBorderPointUnlockNowPopup();
            InitialisePopupState(mediator);
        }

        private void InitialisePopupState(MapMediator mediator)
        {
            SetPopupText(mediator);
        }

        private void SetPopupText(MapMediator mediator)
        {
            MapBorderPointUnlockNowPopup popup = mediator.GetBorderPointUnlockNowPopup();
            // The cost uses the default integer format with no thousands grouping, so 1500 shows
            // as "1500".
            popup.SetSkipAmountText(InGameCurrencyHelper.GetPGCNeededToAutoCompleteBorderPoint().ToString());
        }

        public override void Finish(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
            mediator.DestroyBorderPointUnlockNowPopup();
        }

        public override void Update(MapMediator mediator)
        {
        }

        public override void OnLocationClicked(string locationName, MapMediator mediator)
        {
        }

        /// <summary>
        /// GoBackToPreviousState returns to the state that opened this popup, such as the unlocked
        /// border point popup's unlock-now button.
        /// </summary>
        public override void OnPopupCloseButtonClicked(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.DialogCloseButtonPressed);
            mediator.GoBackToPreviousState();
        }

        public override void OnPopupMainButtonClicked(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
            if (InGameCurrencyHelper.PlayerHasEnoughPGCToAutoCompleteBorderPoint() == false)
            {
                mediator.StartShopPopup(ShopSection.PremiumGameCurrency);
            }
            else
            {
                // The cost is read once and used for both the telemetry and the deduction, so the
                // logged amount and the charged amount match.
                int pgcCost = InGameCurrencyHelper.GetPGCNeededToAutoCompleteBorderPoint();
                SaveGame save = SingletonManager.Get<SaveGameBehaviour>().Data;
                TelemetryParams parameters = new TelemetryParams("CurrentLocation", LocationHelper.GetCurrentLocationName());
                parameters.Add("PGCNeeded", pgcCost.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // Logged before DecreasePremiumCurrency runs, so this is the pre-purchase balance:
                // with a balance of 120 and a cost of 30, the log records 120.
                parameters.Add("PGCBalanceBefore", save.PremiumCurrency.ToString(System.Globalization.CultureInfo.InvariantCulture));
                SingletonManager.Get<TelemetryManager>().LogEvent("BuyBorderPointUnlockNow", parameters);

                InGameCurrencyHelper.DecreasePremiumCurrency(pgcCost);
                mediator.FullyUnlockLocationViaBorderPoint();
            }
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

        /// <summary>
        /// Back behaves exactly like the close button.
        /// </summary>
        public override void OnBackButtonClicked(MapMediator mediator)
        {
            OnPopupCloseButtonClicked(mediator);
        }
    }
}
