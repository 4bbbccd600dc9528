/*
 * Prepares the items for a round according to the tutorial state, then calls StartPlayingGame at
 * once, so this state lasts only for the duration of Start. Finished and unlisted tutorial states
 * get normal setup: powerups are initialised and the round iteration is incremented. In that path
 * the selection and cascade mode tutorials also advance their own tutorial step and pass false as
 * the first argument to InitialiseItems. Two specific tutorial states instead pin the round
 * iteration and force named items, without initialising powerups.
 */
using UnityEngine;

using Belviro;
using Belviro.Core;

namespace HSecrets
{
	public class HOSRoundSetupState : I_HOSMediatorState
	{
		#region I_HOSMediatorState methods
		
		public override void Start(HOSMediator mediator, bool wasRestarted)
		{
			SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            SaveGame.TutorialState tutorialState = TutorialHelper.GetTutorialState();

            // This counter increases on every round setup, whatever the tutorial branch.
            saveGame.IncrementRoundsPlayedSinceLastShare();

            switch(tutorialState)
            {
				case SaveGame.TutorialState.Finished:
				// Default shares the Finished branch, so any tutorial state not listed below gets
				// normal setup.
				default:
				{
					mediator.InitialisePowerups();

                    if (TutorialHelper.IsInSelectionModeTutorial())
                    {
                        TutorialHelper.SetSelectionModeTutorialState(mediator, SaveGame.SelectionModeTutorialState.RoundSetup);
                        saveGame.IncrementRoundIteration();
                        mediator.InitialiseItems(false, string.Empty, string.Empty, false);
                    }
                    else if (TutorialHelper.IsInCascadeModeTutorial())
                    {
                        TutorialHelper.SetCascadeModeTutorialState(mediator, SaveGame.CascadeModeTutorialState.RoundSetup);
                        saveGame.IncrementRoundIteration();
                        mediator.InitialiseItems(false, string.Empty, string.Empty, false);
                    }
                    else
                    {
						saveGame.IncrementRoundIteration();
                        // The last argument stays true until the save records the blue toad
                        // challenge as completed.
                        mediator.InitialiseItems(true, string.Empty, string.Empty, !saveGame.HasCompletedBlueToadChallenge);
					}
				}
                break;
				case SaveGame.TutorialState.TrainStationHOSStarted:
				{
					// The iteration is set to 3 rather than incremented, and this branch
					// initialises no powerups.
					saveGame.SetRoundIteration(3);
					mediator.InitialiseItems(false, "umbrella", string.Empty, false);
					// The tutorial moves to its find-first-item step only after the umbrella item
					// is set up.
					TutorialHelper.SetTutorialState(mediator, SaveGame.TutorialState.TrainStationHOSFindFirstItem);
				}
				break;
                case SaveGame.TutorialState.BankVaultHOS1_Started:
                {
                    // The iteration is reset to 0 and two named items are forced; the tutorial
                    // state is left unchanged here.
                    saveGame.SetRoundIteration(0);
                    mediator.InitialiseItems(false, "magnifyingglass", "jamjar", false);
                }
				break;
            }

			// This runs after every branch, so setup always moves straight into play.
			mediator.StartPlayingGame(this);
		}

		public override void Finish(HOSMediator mediator)
		{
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
