/*
 * Unlocks the current location with clues. Start first checks that the player holds enough clues,
 * falling back to navigation with an assertion if not, and otherwise asks the mediator to play the
 * unlock sequence. FinishUnlockingLocationWithClues is the follow-up for when that sequence ends,
 * choosing between a dialogue scene, navigation and the tutorial. Other input is ignored, except
 * the back button, which asks for confirmation.
 */
namespace HSecrets
{
    public class MapUnlockingLocationWithCluesState : I_MapMediatorState
    {
        public MapUnlockingLocationWithCluesState()
        {
        }
        public override void Start(MapMediator mediator)
        {
            // Guards against entering this state without enough clues: the assertion reports it,
            // and navigation resumes without the unlock sequence starting.
            if(InGameCurrencyHelper.PlayerHasEnoughCluesToUnlockCurrentLocation() == false)
            {
                DebugUtils.Assert(false, "Somehow ended up trying to UnlockLocationWithClues without enough Clues to unlock the location!");
                mediator.StartNavigation();
                return;
            }
            
            mediator.StartUnlockingLocationWithCluesSequence();
        }
        public override void Finish(MapMediator mediator)
        {
        }
        public override void Update(MapMediator mediator)
        {
        }

        public void FinishUnlockingLocationWithClues(MapMediator mediator)
        {
            // While the tutorial is still running, the tutorial state takes over. After it is
            // finished, a dialogue scene for the current location starts if one is due; otherwise
            // navigation resumes.
            if (TutorialHelper.IsTutorialFinished())
            {
                if (DialogueSceneHelper.ShouldStartNextDialogueSceneAfterUnlockingLocationWithClues())
                {
                    mediator.StartDialogueScene(LocationHelper.GetCurrentLocationName());
                }
                else
                {
                    mediator.StartNavigation();
                }
            }
            else
            {
                mediator.StartTutorialStateFromInsideTutorial();
            }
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
            mediator.ShowBackButtonConfirmationPopup(this);
        }
    }
}
