/*
 * Runs the map while a dialogue scene is shown. Start picks the scene from the saved tutorial
 * state: a named tutorial scene, or, once the tutorial is finished, the in-game scene for the
 * location stored by SetTriggerLocationName. For that case, SetTriggerLocationName has to be
 * called before Start. OnDialogueSceneFinished reports back through the mediator captured in
 * Start, and the root object handed to RegisterDialogueScene is destroyed when the state finishes.
 * Map input is ignored, apart from the back button, which asks for confirmation.
 */
using UnityEngine;

namespace HSecrets
{
    public class MapDialogueSceneState : I_MapMediatorState
    {
        /// <summary>
        /// Read only in the Finished case of Start, so it must be set before Start for the in-game
        /// scene to match the location.
        /// </summary>
        private string m_triggerLocationName = string.Empty;
		private GameObject m_dialogueSceneRoot;

        /// <summary>
        /// Kept from Start because OnDialogueSceneFinished gets no mediator argument; it is null
        /// until Start has run.
        /// </summary>
        private MapMediator m_mediator;

        public MapDialogueSceneState()
        {
        }
        public void SetTriggerLocationName(string triggerLocationName)
        {
            m_triggerLocationName = triggerLocationName;
        }
        public override void Start(MapMediator mediator)
        {
            m_mediator = mediator;
            SaveGame.TutorialState tutorialState = TutorialHelper.GetTutorialState();
            // Tutorial states without a case here load no scene at all.
            switch (tutorialState)
            {
                case SaveGame.TutorialState.TrainStationCongratulations:
                    mediator.LoadTutorialDialogueScene("Tutorial_TrainStation_SC01", false);
                    break;
                case SaveGame.TutorialState.LetsUnlockTheBank:
                    mediator.LoadTutorialDialogueScene("Tutorial_Map_SC01", true);
                    break;
                // Loads the same scene with the same flag as the case above.
                case SaveGame.TutorialState.LetsUnlockTheBankAuto:
                    mediator.LoadTutorialDialogueScene("Tutorial_Map_SC01", true);
                    break;
                case SaveGame.TutorialState.BankUnlockedWithClues:
                    mediator.LoadTutorialDialogueScene("Tutorial_Map_SC02", true);
                    break;
                case SaveGame.TutorialState.NeedMoreCluesDialogue:
                    mediator.LoadTutorialDialogueScene("Tutorial_Map_SC03", true);
                    break;
                case SaveGame.TutorialState.Finished:
                    mediator.LoadInGameDialogueScene(m_triggerLocationName);
                    break;
                case SaveGame.TutorialState.IntroDialogue:
                    mediator.LoadTutorialDialogueScene("Tutorial_Intro", true);
                    break;
                case SaveGame.TutorialState.BankVaultIntroDialogue:
                    mediator.LoadTutorialDialogueScene("ENG_BankVault_SC01", false);
                    break;
            }
        }
        public void RegisterDialogueScene(GameObject dialogueSceneRoot)
        {
            // Holds the spawned scene root so that Finish can destroy it. A second call replaces
            // the reference without destroying the earlier root.
            m_dialogueSceneRoot = dialogueSceneRoot;
        }
        public void OnDialogueSceneFinished()
        {
            m_mediator.OnDialogueSceneFinished();
        }
        public override void Finish(MapMediator mediator)
        {
            RemoveDialogueScene();
        }
        private void RemoveDialogueScene()
        {
            // The field is cleared afterwards so the state no longer refers to the destroyed
            // object.
            UnityEngine.Object.Destroy(m_dialogueSceneRoot);
            m_dialogueSceneRoot = null;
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
            // Passes this state along with the request.
            mediator.ShowBackButtonConfirmationPopup(this);
        }
    }
}
