/*
 * Starts a hidden object scene for a picked location. Each public JumpTo method passes a fixed
 * location key to StartHiddenObjectScene, which reads the location's saved status through
 * SaveGameBehaviour, uses its clue upgrade level to pick upgrade data from SettingData, copies
 * that data's scene name and game mode plus the display name into the GameState singleton, records
 * the key as the current location in the save data, and then triggers a SceneTransition with the
 * scene name set as an additive-load override. The lookup helpers chain, so one start reads the
 * location status twice: once for the upgrade level and once for the display name.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Controls the UI elements within the JumpToHiddenObjectScene Menu scene.
    /// </summary>
    public class JumpToHiddenObjectSceneMediator : MonoBehaviour
    {
        #region Method(s) called via Editor
        /// <summary>
        /// Method called via the 'Back' button in the JumpToSceneMenu page.
        /// </summary>
        public void OnBackToMainSettingsButtonPressed()
        {
            // Triggers a transition separate from the hidden object one, with no override set.
            m_backToMainSettingsTransition.TransitionToScene();
        }
        #endregion

        #region Non-public methods
        /// <summary>
        /// Get all data needed to create a HOS scene
        /// </summary>
        private SaveGame.LocationStatus GetLocationStatus(string locationName)
        {
            // Fetches the save-data singleton on each call and looks the location up by name;
            // callers read fields off the result with no null check.
            return Belviro.Core.SingletonManager.Get<SaveGameBehaviour>().Data.FindLocationStatus(locationName);
        }
        private int GetLocationUpgradeLevel(string locationName)
        {
            return GetLocationStatus(locationName).ClueUpgradeLevel;
        }
        /// <summary>
        /// Determine settings based on upgrade level
        /// </summary>
        private SettingData.LocationUpgradeData GetLocationUpgradeData(string locationName)
        {
            // The level comes from the save data and the entry from SettingData; e.g. a saved
            // ClueUpgradeLevel of 2 for "FRA_vineyard" leads to
            // FindLocationUpgradeData("FRA_vineyard", 2), and that entry's scene name and game
            // mode are the ones used below.
            return Belviro.Core.SingletonManager.Get<SettingData>().FindLocationUpgradeData(locationName, GetLocationUpgradeLevel(locationName));
        }
        /// <summary>
        /// Public, unlike the other lookups; it takes the name from saved status, not from setting
        /// data.
        /// </summary>
        public string GetLocationDisplayName(string locationName)
        {
            return GetLocationStatus(locationName).DisplayName;
        }
        #endregion

        #region Private methods, loads the scene
        private void StartHiddenObjectScene(string locationName)
        {
            SettingData.LocationUpgradeData locationData = GetLocationUpgradeData(locationName);

            // This requires GameState enums to exist in business services logic (HOG_Services)
            GameState gameStateService = Belviro.Core.SingletonManager.Get<GameState>();
            // Stored first because the additive-load override below reads the scene name back from
            // GameState, not from locationData.
            gameStateService.HiddenObjectSceneName = locationData.LevelToLoadName;
            gameStateService.GameMode = locationData.GameMode;
            // DEBUG, just go to main location
            gameStateService.SetHOSChallengeType(GameState.HOSChallengeType.None, null, null);
            gameStateService.CurrentLocationDisplayName = GetLocationDisplayName(locationName);

            // This requires SaveGame to exist in business services logic (HOG_Services)
            Belviro.Core.SingletonManager.Get<SaveGameBehaviour>().Data.CurrentLocationName = locationName;

            Belviro.Logging.LogWarning("Loading scene " + locationData.LevelToLoadName + " in location " + locationName);

            m_hiddenObjectSceneTransition.SetSceneToLoadAdditivelyOverride(gameStateService.HiddenObjectSceneName);
            // Triggered last, after GameState and the save data's current location have been
            // written.
            m_hiddenObjectSceneTransition.TransitionToScene();
        }

        /// <summary>
        /// The keys start with a lowercase place name, e.g. "ENG_trainStation", and some method
        /// names differ from their key: JumpToPrision passes "ENG_towerLondon", JumpToGordonBleu
        /// "FRA_cookerySchool" and JumpToBeach "SPA_beach".
        /// </summary>
        public void JumpToTrainStation()
        {
            StartHiddenObjectScene("ENG_trainStation");
        }
        public void JumpToBankVault()
        {
            StartHiddenObjectScene("ENG_bankVault");
        }
        public void JumpToPrision()
        {
            StartHiddenObjectScene("ENG_towerLondon");
        }

        public void JumpToChateau()
        {
            StartHiddenObjectScene("FRA_chateau");
        }
        public void JumpToGordonBleu()
        {
            StartHiddenObjectScene("FRA_cookerySchool");
        }
        public void JumpToVineyard()
        {
            StartHiddenObjectScene("FRA_vineyard");
        }

        public void JumpToGarden()
        {
            StartHiddenObjectScene("SPA_garden");
        }
        public void JumpToButterflyHouse()
        {
            StartHiddenObjectScene("SPA_butterflyHouse");
        }
        public void JumpToBeach()
        {
            StartHiddenObjectScene("SPA_beach");
        }

        public void JumpToMarket()
        {
            StartHiddenObjectScene("MOR_market");
        }
        public void JumpToOasis()
        {
            StartHiddenObjectScene("MOR_oasis");
        }
        public void JumpToHotel()
        {
            StartHiddenObjectScene("MOR_hotel");
        }

        public void JumpToTent()
        {
            StartHiddenObjectScene("EGY_tent");
        }
        public void JumpToNileBoat()
        {
            StartHiddenObjectScene("EGY_nileBoat");
        }
        public void JumpToMuseum()
        {
            StartHiddenObjectScene("EGY_museum");
        }

        public void JumpToArtistStudio()
        {
            StartHiddenObjectScene("ITA_artistStudio");
        }
        public void JumpToCityVenice()
        {
            StartHiddenObjectScene("ITA_cityVenice");
        }
        public void JumpToGelatoCafe()
        {
            StartHiddenObjectScene("ITA_gelatoCafe");
        }
        #endregion

        #region Inspector fields
        [SerializeField]
        private SceneTransition m_backToMainSettingsTransition;
        [SerializeField]
        private SceneTransition m_hiddenObjectSceneTransition;
        #endregion
    }
}
