/*
 * Hands the player over from the map into a hidden object scene. Start reads the level name and
 * energy cost prepared by the mediator, posts telemetry, charges the energy and starts the scene.
 * All the work happens in Start, and every input handler is empty, so clicks and the back button
 * are ignored during the hand-off.
 */
namespace HSecrets
{
    using Belviro.Core;

    public class MapHiddenObjectSceneTransitionState : I_MapMediatorState
    {
        public MapHiddenObjectSceneTransitionState()
        {
        }
        public override void Start(MapMediator mediator)
        {
            string levelName = mediator.GetHOSTransitionLevelToLoadName();
            int energyCost = mediator.GetHOSTransitionEnergyCostForLocation();
            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            // The energy balance is read before DecreaseEnergy is called, so the telemetry carries
            // the balance the player had before paying this cost.
            HSecretsTelemetry.PostMapHiddenObjectSceneTransition(levelName, energyCost, saveGame.Energy);

            // Energy is charged before StartHiddenObjectSceneFromMap is called.
            InGameCurrencyHelper.DecreaseEnergy(energyCost);
            mediator.StartHiddenObjectSceneFromMap();
        }
        public override void Finish(MapMediator mediator)
        {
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
        }
    }
}
