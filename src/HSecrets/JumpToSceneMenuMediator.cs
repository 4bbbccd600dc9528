/*
 * Menu that hands off to the other jump menus: each JumpTo method passes a fixed menu scene name
 * to StartScene, which sets it as the override on the main SceneTransition and then triggers it,
 * while the back button triggers a separate transition with no override.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Controls the UI elements within the JumpToSceneMenu Menu scene.
    /// </summary>
    public class JumpToSceneMenuMediator : MonoBehaviour
    {
        #region Method(s) called via Editor
        /// <summary>
        /// Method called via the 'Back' button in the JumpToSceneMenu page.
        /// </summary>
        public void OnBackToMainSettingsButtonPressed()
        {
            m_backToMainSettingsTransition.TransitionToScene();
        }
        #endregion

        #region Private methods, loads the scene
        private void StartScene(string levelToLoadName)
        {
            m_mainSceneTransition.SetSceneToTransitionToOverride(levelToLoadName);

            // Triggered only after the override is set.
            m_mainSceneTransition.TransitionToScene();
        }

        public void JumpToHiddenObjectScene()
        {
            StartScene("JumpToHiddenObjectScene");
        }
        /// <summary>
        /// The dialogue menus are split across four scenes: ENG, FRA with SPA, MOR with EGY, and
        /// ITA.
        /// </summary>
        public void JumpToDialogueENG()
        {
            StartScene("JumpToDialogues_ENG");
        }
        public void JumpToDialogueFRASPA()
        {
            StartScene("JumpToDialogues_FRA_SPA");
        }
        public void JumpToDialogueMOREGY()
        {
            StartScene("JumpToDialogues_MOR_EGY");
        }
        public void JumpToDialogueITA()
        {
            StartScene("JumpToDialogues_ITA");
        }
        #endregion

        #region Inspector fields
        [SerializeField]
        private SceneTransition m_backToMainSettingsTransition;
        [SerializeField]
        private SceneTransition m_mainSceneTransition;
        #endregion
    }
}
