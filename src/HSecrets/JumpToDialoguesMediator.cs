/*
 * Turns menu button presses into jumps straight to dialogue scenes. Each public JumpTo_ method
 * hands one fixed scene name string to StartDialogueScene, which sets that name as an override on
 * the Inspector-assigned dialogue SceneTransition and then triggers it. The back button instead
 * triggers a second SceneTransition and sets no override. The only state shared is the dialogue
 * transition, which every JumpTo_ method reuses, and the one order the code needs is that the
 * override is set before the transition is triggered.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Controls the UI elements within the JumpToDialogues Menu scene.
    /// </summary>
    public class JumpToDialoguesMediator : MonoBehaviour
    {
        #region Method(s) called via Editor
        /// <summary>
        /// Method called via the 'Back' button in the JumpToDialogues Menu.
        /// </summary>
        public void OnBackToMainSettingsButtonPressed()
        {
            // No override is set here, and this is a different object from the dialogue
            // transition, so names set by StartDialogueScene are never passed to it.
            m_backToMainSettingsTransition.TransitionToScene();
        }
        #endregion

        #region Private methods, loads the scene with the desired story
        /// <summary>
        /// Shared by every JumpTo_ method below; the name is passed on unchanged, so an empty or
        /// misspelt string is not caught here.
        /// </summary>
        private void StartDialogueScene(string levelToLoadName)
        {
            m_dialogueSceneTransition.SetSceneToTransitionToOverride(levelToLoadName);

            // Triggered only after the override is set; reversing the two calls would start the
            // transition before it had been given the name.
            m_dialogueSceneTransition.TransitionToScene();
        }

        /// <summary>
        /// Each method passes the text after "JumpTo_" in its own name, e.g.
        /// JumpTo_Tutorial_Map_SC02 passes "Tutorial_Map_SC02", so a new entry needs both a new
        /// method and its matching string.
        /// </summary>
        public void JumpTo_Tutorial_Intro()
        {
            StartDialogueScene("Tutorial_Intro");
        }
        public void JumpTo_Tutorial_TrainStation_SC01()
        {
            StartDialogueScene("Tutorial_TrainStation_SC01");
        }
        public void JumpTo_Tutorial_Map_SC01()
        {
            StartDialogueScene("Tutorial_Map_SC01");
        }
        public void JumpTo_Tutorial_Map_SC02()
        {
            StartDialogueScene("Tutorial_Map_SC02");
        }
        public void JumpTo_Tutorial_Map_SC03()
        {
            StartDialogueScene("Tutorial_Map_SC03");
        }

        /// <summary>
        /// Seven English entries: BankVault SC01, SC03 and SC04, TowerLondon SC01 to SC03, and an
        /// outro, with no intro entry.
        /// </summary>
        public void JumpTo_ENG_BankVault_SC01()
        {
            StartDialogueScene("ENG_BankVault_SC01");
        }
        public void JumpTo_ENG_BankVault_SC03()
        {
            StartDialogueScene("ENG_BankVault_SC03");
        }
        public void JumpTo_ENG_BankVault_SC04()
        {
            StartDialogueScene("ENG_BankVault_SC04");
        }
        public void JumpTo_ENG_TowerLondon_SC01()
        {
            StartDialogueScene("ENG_TowerLondon_SC01");
        }
        public void JumpTo_ENG_TowerLondon_SC02()
        {
            StartDialogueScene("ENG_TowerLondon_SC02");
        }
        public void JumpTo_ENG_TowerLondon_SC03()
        {
            StartDialogueScene("ENG_TowerLondon_SC03");
        }
        public void JumpTo_ENG_Outro()
        {
            StartDialogueScene("ENG_Outro");
        }

        /// <summary>
        /// The FRA, SPA, MOR, EGY and ITA groups share one shape of eight entries each: an intro,
        /// two scenes for each of three places, and an outro.
        /// </summary>
        public void JumpTo_FRA_Intro()
        {
            StartDialogueScene("FRA_Intro");
        }
        public void JumpTo_FRA_Chateau_SC01()
        {
            StartDialogueScene("FRA_Chateau_SC01");
        }
        public void JumpTo_FRA_Chateau_SC02()
        {
            StartDialogueScene("FRA_Chateau_SC02");
        }
        public void JumpTo_FRA_CookerySchool_SC01()
        {
            StartDialogueScene("FRA_CookerySchool_SC01");
        }
        public void JumpTo_FRA_CookerySchool_SC02()
        {
            StartDialogueScene("FRA_CookerySchool_SC02");
        }
        public void JumpTo_FRA_Vineyard_SC01()
        {
            StartDialogueScene("FRA_Vineyard_SC01");
        }
        public void JumpTo_FRA_Vineyard_SC02()
        {
            StartDialogueScene("FRA_Vineyard_SC02");
        }
        public void JumpTo_FRA_Outro()
        {
            StartDialogueScene("FRA_Outro");
        }

        public void JumpTo_SPA_Intro()
        {
            StartDialogueScene("SPA_Intro");
        }
        public void JumpTo_SPA_Garden_SC01()
        {
            StartDialogueScene("SPA_Garden_SC01");
        }
        public void JumpTo_SPA_Garden_SC02()
        {
            StartDialogueScene("SPA_Garden_SC02");
        }
        public void JumpTo_SPA_ButterflyHouse_SC01()
        {
            StartDialogueScene("SPA_ButterflyHouse_SC01");
        }
        public void JumpTo_SPA_ButterflyHouse_SC02()
        {
            StartDialogueScene("SPA_ButterflyHouse_SC02");
        }
        public void JumpTo_SPA_Seaside_SC01()
        {
            StartDialogueScene("SPA_Seaside_SC01");
        }
        public void JumpTo_SPA_Seaside_SC02()
        {
            StartDialogueScene("SPA_Seaside_SC02");
        }
        public void JumpTo_SPA_Outro()
        {
            StartDialogueScene("SPA_Outro");
        }

        public void JumpTo_MOR_Intro()
        {
            StartDialogueScene("MOR_Intro");
        }
        public void JumpTo_MOR_Market_SC01()
        {
            StartDialogueScene("MOR_Market_SC01");
        }
        public void JumpTo_MOR_Market_SC02()
        {
            StartDialogueScene("MOR_Market_SC02");
        }
        public void JumpTo_MOR_Oasis_SC01()
        {
            StartDialogueScene("MOR_Oasis_SC01");
        }
        public void JumpTo_MOR_Oasis_SC02()
        {
            StartDialogueScene("MOR_Oasis_SC02");
        }
        public void JumpTo_MOR_Hotel_SC01()
        {
            StartDialogueScene("MOR_Hotel_SC01");
        }
        public void JumpTo_MOR_Hotel_SC02()
        {
            StartDialogueScene("MOR_Hotel_SC02");
        }
        public void JumpTo_MOR_Outro()
        {
            StartDialogueScene("MOR_Outro");
        }

        public void JumpTo_EGY_Intro()
        {
            StartDialogueScene("EGY_Intro");
        }
        public void JumpTo_EGY_Tent_SC01()
        {
            StartDialogueScene("EGY_Tent_SC01");
        }
        public void JumpTo_EGY_Tent_SC02()
        {
            StartDialogueScene("EGY_Tent_SC02");
        }
        public void JumpTo_EGY_NileBoat_SC01()
        {
            StartDialogueScene("EGY_NileBoat_SC01");
        }
        public void JumpTo_EGY_NileBoat_SC02()
        {
            StartDialogueScene("EGY_NileBoat_SC02");
        }
        public void JumpTo_EGY_Museum_SC01()
        {
            StartDialogueScene("EGY_Museum_SC01");
        }
        public void JumpTo_EGY_Museum_SC02()
        {
            StartDialogueScene("EGY_Museum_SC02");
        }
        public void JumpTo_EGY_Outro()
        {
            StartDialogueScene("EGY_Outro");
        }

        public void JumpTo_ITA_Intro()
        {
            StartDialogueScene("ITA_Intro");
        }
        public void JumpTo_ITA_ArtistStudio_SC01()
        {
            StartDialogueScene("ITA_ArtistStudio_SC01");
        }
        public void JumpTo_ITA_ArtistStudio_SC02()
        {
            StartDialogueScene("ITA_ArtistStudio_SC02");
        }
        public void JumpTo_ITA_CityVenice_SC01()
        {
            StartDialogueScene("ITA_CityVenice_SC01");
        }
        public void JumpTo_ITA_CityVenice_SC02()
        {
            StartDialogueScene("ITA_CityVenice_SC02");
        }
        public void JumpTo_ITA_GelatoCafe_SC01()
        {
            StartDialogueScene("ITA_GelatoCafe_SC01");
        }
        public void JumpTo_ITA_GelatoCafe_SC02()
        {
            StartDialogueScene("ITA_GelatoCafe_SC02");
        }
        public void JumpTo_ITA_Outro()
        {
            StartDialogueScene("ITA_Outro");
        }
        #endregion

        #region Inspector fields
        /// <summary>
        /// Assigned in the Inspector and used only by the back button; it is triggered without a
        /// null check.
        /// </summary>
        [SerializeField]
        private SceneTransition m_backToMainSettingsTransition;
        /// <summary>
        /// Assigned in the Inspector and reused by all JumpTo_ methods; each call sets the override
        /// name again before triggering it.
        /// </summary>
        [SerializeField]
        private SceneTransition m_dialogueSceneTransition;
        #endregion
    }
}
