/*
 * Builds the popup for an unlocked map location. It selects the flag and preview sprite for the
 * location, creates a leaderboard instance under a root object, and shows either a challenge
 * button or a clue-progress panel plus the location's game-mode icon, depending on whether all
 * clues there have been earned. Close clicks reach the mediator only once the tutorial is
 * finished. While the tutorial runs, the leaderboard's close callback rebuilds the leaderboard
 * instead. The setup methods read current-location state from LocationHelper each time they run,
 * so they show whatever that state is at call time.
 */
using UnityEngine;
using Belviro;
using Belviro.Localisation;

namespace HSecrets
{
    public class MapUnlockedLocationPopup : MonoBehaviour
    {
        [SerializeField] private UILabel m_titleLabel = null;        
        [SerializeField] private UILabel m_playButtonAmountLabel = null;
        [SerializeField] private UILabel m_challengeButtonAmountLabel = null;

        /// <summary>
        /// Each entry pairs a location identifier with its flag sprite. SetupFlag toggles every
        /// entry's sprite.
        /// </summary>
        [SerializeField] private FlagMapping[] m_flagMappings = null;
        [SerializeField] private UISprite m_locationPreviewSprite_1 = null;
        /// <summary>
        /// Maps a location identifier to the sprite name shown on m_locationPreviewSprite_1.
        /// </summary>
        [SerializeField] private LocationPreviewMapping[] m_locationPreviewMappings = null;

        [SerializeField] private GameObject m_leaderboardPrefab = null;
        [SerializeField] private GameObject m_leaderboardROOT = null;

        [SerializeField] private GameObject m_cluePanelPrefab = null;
        [SerializeField] private GameObject m_cluePanelROOT = null;

        /// <summary>
        /// Holds the single live leaderboard copy so a rebuild can destroy the previous one first.
        /// </summary>
        private GameObject m_leaderboardInstance = null;

        private MapMediator m_mediator;

        [SerializeField] private GameObject m_closeButton = null;

        [SerializeField] private UISprite m_energyIcon = null;
        [SerializeField] private UISprite m_friendChallengeEnergyIcon = null;

        [SerializeField] private GameObject m_gameModesSingle_ROOT = null;
        [SerializeField] private GameObject m_gameModesAll_ROOT = null;
        
        [SerializeField] private GameObject m_gameMode_Combo = null;
        [SerializeField] private GameObject m_gameMode_Chain = null;
        [SerializeField] private GameObject m_gameMode_Select = null;
        [SerializeField] private GameObject m_gameMode_Cascade = null;
        
        [SerializeField] private GameObject m_challengeButton = null;

        /// <summary>
        /// Kept so OnLeaderboardRefresh can rebuild the leaderboard for the same location without
        /// being given it again.
        /// </summary>
        private string m_location = null;

        [System.Serializable]
        public class FlagMapping
        {
            public string IdentifierName;
            public UISprite Sprite = null;
        }

        [System.Serializable]
        public class LocationPreviewMapping
        {
            public string IdentifierName;
            public string SpriteName;
        }

        public void Initialise(MapMediator mediator)
        {
            m_mediator = mediator;
        }

        public void SetupLeaderboardFor(string location)
        {
            m_location = location;
            CreateAndRevealLeaderboard();
        }        
        
        /// <summary>
        /// Either missing reference logs an error and aborts before anything is created or
        /// destroyed, so an existing leaderboard stays in place.
        /// </summary>
        private void CreateAndRevealLeaderboard()
        {
            if (m_leaderboardPrefab == null)
            {
                Logging.LogError("MapUnlockedLocationPopup: CreateAndRevealLeaderboard: m_leaderboardPrefab == null");
                return;
            }

            if (m_leaderboardROOT == null)
            {
                Logging.LogError("MapUnlockedLocationPopup: CreateAndRevealLeaderboard: m_leaderboardROOT == null");
                return;
            }

            // Destroying the previous copy first means repeated calls, including tutorial
            // refreshes, leave exactly one leaderboard under the root.
            if (m_leaderboardInstance != null)
            {
                Destroy(m_leaderboardInstance);
                m_leaderboardInstance = null;
            }

            m_leaderboardInstance = Instantiate(m_leaderboardPrefab) as GameObject;
            m_leaderboardInstance.SetParentTransformIdentityLocalTransforms(m_leaderboardROOT);
            // The new object and all of its children take the root's layer, so the leaderboard
            // renders with the rest of the popup.
            m_leaderboardInstance.layer = m_leaderboardROOT.layer;
            m_leaderboardInstance.SetLayerInChildren(m_leaderboardROOT.layer);
            m_leaderboardInstance.SetActive(true);

            MapLeaderboardScreen leaderboardScreen = m_leaderboardInstance.GetComponent<MapLeaderboardScreen>();            
            LeaderboardScreen.LeaderboardCloseHandler closeButtonCallback;
            // After the tutorial, the leaderboard's close button closes the popup. During the
            // tutorial, it rebuilds the leaderboard, so the popup cannot be dismissed from there.
            if (TutorialHelper.IsTutorialFinished())
            {
                closeButtonCallback = OnCloseButtonClicked;
            }
            else
            {
                closeButtonCallback = OnLeaderboardRefresh;
            }
            leaderboardScreen.Initialise(m_location, closeButtonCallback);
            leaderboardScreen.Reveal();
        }

        private void SetLocalisedText(UILabel label, string textKey)
        {
            LocalisationBehaviour localisationBehaviour = Belviro.Core.SingletonManager.Get<LocalisationBehaviour>();
            label.text = localisationBehaviour.GetText(textKey);
        }

        public void SetTitleLocalised(string textKey)
        {
            SetLocalisedText(m_titleLabel, textKey);
        }

        /// <summary>
        /// The play and challenge buttons always show the same amount text.
        /// </summary>
        public void SetButtonText(string text)
        {
            m_playButtonAmountLabel.text = text;
            m_challengeButtonAmountLabel.text = text;
        }

        /// <summary>
        /// Only entries whose identifier equals identifierName stay visible, so no match hides
        /// every flag and duplicate identifiers show several. Every mapping must have a Sprite,
        /// because it is dereferenced unconditionally.
        /// </summary>
        public void SetupFlag(string identifierName)
        {
            FlagMapping[] flagMappings = m_flagMappings;
            int flagCount = flagMappings.Length;
            for (int i = 0; i < flagCount; i++)
            {
                FlagMapping flagMapping = flagMappings[i];
                if (flagMapping.IdentifierName == identifierName)
                {
                    flagMapping.Sprite.gameObject.SetActive(true);
                }
                else
                {
                    flagMapping.Sprite.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Stops at the first matching entry. If nothing matches, the preview sprite is left
        /// exactly as it was, neither hidden nor renamed.
        /// </summary>
        public void SetupLocationPreview(string identifierName)
        {
            LocationPreviewMapping[] locationPreviewMappings = m_locationPreviewMappings;
            int mappingCount = locationPreviewMappings.Length;
            for (int i = 0; i < mappingCount; i++)
            {
                LocationPreviewMapping locationPreviewMapping = locationPreviewMappings[i];
                if (locationPreviewMapping.IdentifierName == identifierName)
                {
                    m_locationPreviewSprite_1.gameObject.SetActive(true);
                    m_locationPreviewSprite_1.spriteName = locationPreviewMapping.SpriteName;
                    break;
                }
            }
        }

        /// <summary>
        /// With every clue earned, the challenge button is shown and no clue panel is built.
        /// Otherwise the button is hidden and a new CluePanel is added under m_cluePanelROOT,
        /// initialised with the maximum level, the current level and the clue count (as a float)
        /// for the current location.
        /// </summary>
        public void SetupUpgrades()
        {
            if (LocationHelper.GetCurrentLocationHasEarntAllClues())
            {
                m_challengeButton.SetActive(true);
            }
            else
            {
                m_challengeButton.SetActive(false);
                GameObject cluePanelInstance = NGUITools.AddChild(m_cluePanelROOT, m_cluePanelPrefab);
                CluePanel cluePanel = cluePanelInstance.GetComponent<CluePanel>();

                int maximumUpgradeLevel = LocationHelper.GetMaximumUpgradeLevel();
                int currentUpgradeLevel = LocationHelper.GetCurrentLocationUpgradeLevel();
                float currentUpgradeCluesEarnt = LocationHelper.GetCurrentLocationCluesEarnt();
                cluePanel.Initialise(maximumUpgradeLevel, currentUpgradeLevel, currentUpgradeCluesEarnt);
            }
        }

        /// <summary>
        /// With every clue earned, both icon roots are hidden. Otherwise only the single-mode root
        /// is shown, all four icons are cleared, and the current location's mode turns one back on.
        /// A mode outside the four cases leaves no icon visible.
        /// </summary>
        public void SetupGameModeIcons()
        {
            if (LocationHelper.GetCurrentLocationHasEarntAllClues())
            {
                m_gameModesAll_ROOT.SetActive(false);
                m_gameModesSingle_ROOT.SetActive(false);
            }
            else
            {
                m_gameModesAll_ROOT.SetActive(false);
                m_gameModesSingle_ROOT.SetActive(true);

                HOSMediator.GameMode gameMode = LocationHelper.GetCurrentLocationGameMode();

                m_gameMode_Combo.SetActive(false);
                m_gameMode_Chain.SetActive(false);
                m_gameMode_Select.SetActive(false);
                m_gameMode_Cascade.SetActive(false);

                switch (gameMode)
                {
                    case HOSMediator.GameMode.Combo:
                        m_gameMode_Combo.SetActive(true);
                        break;
                    case HOSMediator.GameMode.ChainReaction:
                        m_gameMode_Chain.SetActive(true);
                        break;
                    case HOSMediator.GameMode.Selection:
                        m_gameMode_Select.SetActive(true);
                        break;
                    case HOSMediator.GameMode.Cascade:
                        m_gameMode_Cascade.SetActive(true);
                        break;
                }
            }
        }

        public void HideCloseButton()
        {
            m_closeButton.SetActive(false);
        }

        /// <summary>
        /// Used as the leaderboard close callback while the tutorial is unfinished. It recreates
        /// the leaderboard from m_location.
        /// </summary>
        public void OnLeaderboardRefresh()
        {
            CreateAndRevealLeaderboard();
        }

        /// <summary>
        /// Ignored until the tutorial is finished, so the popup stays open during it.
        /// </summary>
        public void OnCloseButtonClicked()
        {
            if (TutorialHelper.IsTutorialFinished())
            {
                m_mediator.OnPopupCloseButtonClicked();
            }            
        }

        public void OnMainButtonClicked()
        {
            m_mediator.OnPopupMainButtonClicked();
        }

        /// <summary>
        /// The challenge button is reported to the mediator as button 01.
        /// </summary>
        public void OnChallengeButtonClicked()
        {
            m_mediator.OnPopupButton01Clicked();
        }
        
        /// <summary>
        /// transform.position is in world space, so callers receive world coordinates of the energy
        /// icons.
        /// </summary>
        public Vector3 GetEnergyIconPosition()
        {
            return m_energyIcon.transform.position;
        }
        
        public Vector3 GetFriendChallengeEnergyIconPosition()
        {
            return m_friendChallengeEnergyIcon.transform.position;
        }

    }
}
