/*
 * Runs one hidden-object round. Start waits each frame for the event router, setting data and the
 * scene's export_objects child, then caches save and mode data, fills effect pools, wires the
 * current mode's GUI and enters the first state. Item, timer and popup callbacks mostly go to the
 * current I_HOSMediatorState, which calls back here to score, move timers, show popups and change
 * state. SetState finishes the old state before starting the new one; a list acts as a stack so
 * the shop and mode-choice states can return. Per-mode tuning comes from switches on the current
 * mode, preferring balancing-helper data when it is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Belviro;
using Belviro.GameEvents;
using HSecrets.Shop;
using HSecrets.Achievements;
using HSecrets.PowerUps;
using Belviro.Core;
using Belviro.FastGUI;
using Belviro.Localisation;
using Belviro.Social;

namespace HSecrets
{
    /// <summary>
    /// Every state object below is created once with the mediator and then reused, so a state
    /// reached again through SetState or GoBackToPreviousState is the same instance with whatever
    /// fields it kept. wasRestarted is true only when GoBackToPreviousState restores a state from
    /// the stack.
    /// </summary>
    public class HOSMediator : MonoBehaviour
    {
        /// <summary>
        /// The per-mode switches further down have cases for Combo, ChainReaction, Selection and
        /// Cascade only. Any other value, Unchanged included, leaves each getter at its starting
        /// default, such as 4 from GetMaxActiveItems or 0 from GetComboScore.
        /// </summary>
        [System.Serializable]
        public enum GameMode
        {
            Combo,
            ChainReaction,
            Selection,
            Cascade,
            /// <summary>
            /// Not a mode to play: it leaves the current mode as it is. Last, so no stored mode
            /// number changes.
            /// </summary>
            Unchanged,
        }

        /// <summary>
        /// OnButtonClicked forwards this value as is to the current state. The mediator does not
        /// branch on it, and it drops the click while a scene switch is running.
        /// </summary>
        public enum HOSButtonType
        {
            ClosePopup,
            SelectComboMode,
            SelectChainReactionMode,
            SelectSelectionMode,
            SelectCascadeMode,
        }

        /// <summary>
        /// The arguments the hidden-object scene was started with. No caller reads a member of it,
        /// so it holds none.
        /// </summary>
        public class SceneArguments
        {
        }

        /// <summary>
        /// One GUI root per game mode. InstantiateScoreUI hides every entry and activates the one
        /// at GameModeHelper.GetCurrentGameModeIndex, which is used unchecked, so the array needs
        /// an entry for each index that helper can return. The score, timer, combo and wheel
        /// components are then looked up under that root.
        /// </summary>
        [SerializeField]
        private GameObject[] m_gameModeGUIs;

        /// <summary>
        /// Shared tuning read through GetGUISettings. It holds pool sizes, the collider scale and
        /// wrong-click height, the particle trail move time and the clicked-position scale-up time.
        /// </summary>
        [SerializeField]
        private HOSGUISettings m_generalGUISettings;

        /// <summary>
        /// Start polls this root every frame until it has a child named export_objects.
        /// FindAllHOSItems later turns every UISprite under that child into a findable item.
        /// </summary>
        [SerializeField]
        private GameObject m_sceneRoot;

        [SerializeField]
        private GameObject m_backgroundItemsSpawnRoot;

        /// <summary>
        /// Parent for the objects of all five pools below, the particle pools included.
        /// </summary>
        [SerializeField]
        private GameObject m_clickedItemsRoot;

        /// <summary>
        /// Each prefab fills the pool of the same kind in InitialiseObjectPools, sized by that
        /// kind's entry in the GUI settings.
        /// </summary>
        [SerializeField]
        private GameObject m_clickedItemPrefab;

        [SerializeField]
        private GameObject m_clickedPositionPrefab;

        [SerializeField]
        private GameObject m_chainedPositionPrefab;

        [SerializeField]
        private GameObject m_particleTrailPrefab;
        [SerializeField]
        private GameObject m_particleRingPrefab;

        /// <summary>
        /// Effects are taken from these pools and handed back by the matching On...Finished
        /// callback. Every caller checks the object it gets for null and skips the effect when none
        /// is handed out.
        /// </summary>
        private HOSGameObjectPool m_clickedItemPool = new HOSGameObjectPool();
        private HOSGameObjectPool m_clickedPositionPool = new HOSGameObjectPool();
        private HOSGameObjectPool m_chainedPositionPool = new HOSGameObjectPool();
        private HOSGameObjectPool m_particleTrailPool = new HOSGameObjectPool();
        private HOSGameObjectPool m_particleRingPool = new HOSGameObjectPool();

        /// <summary>
        /// Camera that renders the scene items. Bounding boxes, automatic-click positions and the
        /// wrong-click collider width are all worked out with it.
        /// </summary>
        [SerializeField]
        private Camera m_backgroundClickCamera;

        /// <summary>
        /// UI camera. Real clicks are read through it, and the two Convert methods pass positions
        /// between it and the background camera by way of screen space.
        /// </summary>
        [SerializeField]
        private Camera m_clickCamera;

        /// <summary>
        /// The enable, disable and reset wrappers further down switch zoom and scroll on and off
        /// through this controller.
        /// </summary>
        [SerializeField]
        private HOSCameraController m_backgroundCameraController;

        /// <summary>
        /// Its pixelSizeAdjustment scales the minimum collider size in MakeSpriteAnItem.
        /// </summary>
        [SerializeField]
        private UIRoot m_uiRoot;

        /// <summary>
        /// AddWrongClickCollider resizes this widget and attaches a trigger BoxCollider plus an
        /// HOSWrongClick to its object. RemoveWrongClickCollider strips both again.
        /// </summary>
        [SerializeField]
        private UIWidget m_scrollCameraInvisibleWidget;

        /// <summary>
        /// Before the current state handles a click, this meter gets the unique name of the clicked
        /// item. It also supplies the hint system position.
        /// </summary>
        [SerializeField]
        private HOSHintMeter m_hintMeter;

        /// <summary>
        /// Passed unchanged, together with the item list atlas, to clicked items and to the item
        /// display panel.
        /// </summary>
        [SerializeField]
        private string m_itemSpriteNameExtension;

        /// <summary>
        /// Three scene exits. The map transition is also used by the back-button confirmation, the
        /// dialogue transition by both dialogue starters, and the replay transition reloads the
        /// hidden-object scene additively.
        /// </summary>
        [SerializeField]
        private SceneTransition m_mapSceneTransition;

        [SerializeField]
        private SceneTransition m_dialogueSceneTransition;

        [SerializeField]
        private SceneTransition m_replaySceneTransition;

        /// <summary>
        /// Returned by GetGameSummaryScreen. The scoring-screen skip and destroy calls are passed
        /// on to it.
        /// </summary>
        [SerializeField]
        private HOSGameSummaryScreen m_hosGameSummaryScreen;

        [SerializeField]
        private GameObject m_screenOverlay;

        /// <summary>
        /// InstantiatePopupPrefab parents every popup it creates here with identity local
        /// transforms. The back-button confirmation and the power-up buttons use roots of their
        /// own.
        /// </summary>
        [SerializeField]
        private GameObject m_popupRoot;

        /// <summary>
        /// Popup prefabs. Each is created on demand, and its instance is kept in the matching field
        /// below.
        /// </summary>
        [SerializeField]
        private GameObject m_roundStartPopupPrefab;
        [SerializeField]
        private GameObject m_roundAnticipationPopupPrefab;
        [SerializeField]
        private GameObject m_roundOverPopupPrefab;
        [SerializeField]
        private GameObject m_tutorialBoxPopupPrefab;
        [SerializeField]
        private GameObject m_tutorialArrowPopupPrefab;
        [SerializeField]
        private GameObject m_cluePieceChallengePopupPrefab;

        /// <summary>
        /// Each instance field is null while that popup is not shown. The Instantiate methods
        /// assert the field is null and then store the new object; the Destroy methods destroy it
        /// and set the field back to null. The field therefore also works as a showing flag:
        /// CheckForTransitionCompletion, for one, waits until m_roundOverPopup is null.
        /// </summary>
        private GameObject m_roundStartPopup;
        private GameObject m_roundAnticipationPopup;
        private GameObject m_roundOverPopup;
        private GameObject m_tutorialBoxPopup;
        private GameObject m_tutorialArrowPopup;
        private GameObject m_cluePieceChallengePopup;

        /// <summary>
        /// Top narrator label. SetTopNarratorLineTo writes its text and scales its parent object,
        /// and ChainReactionSequence fades it out.
        /// </summary>
        [SerializeField]
        private UILabel m_narratorLineTop;

        /// <summary>
        /// Optional. A tuning getter uses this helper's per-mode data instead of the cached setting
        /// data only when the helper is non-null and ShouldUseGameBalancingData returns true.
        /// </summary>
        [SerializeField]
        private GameBalancingHelper m_gameBalancingHelper;

        /// <summary>
        /// Holds the active power-up effects. The round time limit, combo limit, initial combo
        /// value and cascade time items all consult it.
        /// </summary>
        [SerializeField]
        private HOSPowerUps m_powerUps;
        /// <summary>
        /// InitialisePowerups places the button for the i-th current power-up under the i-th
        /// locator. There must be at least as many locators as GameState.CurrentPowerUps holds.
        /// </summary>
        [SerializeField]
        private GameObject[] m_powerUpLocators;
        [SerializeField]
        private GameObject m_powerUpPrefab;

        /// <summary>
        /// Back-button confirmation. While its instance field is non-null, Time.timeScale is 0 and
        /// audio is paused. OnPopupButton01Clicked and OnPopupButton02Clicked check that field
        /// before anything else.
        /// </summary>
        [SerializeField]
        private GameObject m_backButtonConfirmationPopupPrefab;
        [SerializeField]
        private GameObject m_backButtonConfirmationPopupRoot;
        private GameObject m_backButtonConfirmationPopup;

        /// <summary>
        /// Null until StartWaitingForRoundStart runs at the end of Start. Update skips the state
        /// while it is null.
        /// </summary>
        private I_HOSMediatorState m_currentState = null;

        //
        // The states that need to be tracked, shared by all states.
        //
        private HOSWaitingForRoundStartState m_waitingForRoundStartState = new HOSWaitingForRoundStartState();
        private HOSRoundAnticipationState m_roundAnticipationState = new HOSRoundAnticipationState();
        private HOSRoundSetupState m_roundSetupState = new HOSRoundSetupState();
        private HOSPlayingGameState m_playingGameState = new HOSPlayingGameState();
        private HOSShowingResultsState m_showingResultsState = new HOSShowingResultsState();
        /// <summary>
        /// Entered through StartChoosingGameMode, which pushes the current state first so that
        /// GoBackToPreviousState can return to it.
        /// </summary>
        private HOSChoosingGameModeState m_choosingGameModeState = new HOSChoosingGameModeState();
        // State stack used to return to previous states.
        private List<I_HOSMediatorState> m_stateStack = new List<I_HOSMediatorState>();

        //
        // The managers for each displayable thing that needs updating each frame
        //
        private HOSItemDisplayPanel m_itemDisplayPanel;
        /// <summary>
        /// InstantiateScoreUI finds these in the active mode GUI. m_comboBar and m_itemTimer can be
        /// missing from a mode's GUI and are null-checked wherever they are used.
        /// m_chainReactionWheel is only used on chain-reaction paths.
        /// </summary>
        private HOSScoreDisplay m_scoreDisplay;
        private HOSComboBar m_comboBar;
        private HOSRoundTimer m_roundTimer;
        private HOSItemTimer m_itemTimer;
        /// <summary>
        /// Holds the combo multiplier and combo timer apart from the combo bar visuals, which
        /// UpdateComboBarState redraws from it.
        /// </summary>
        private HOSComboBarLogic m_comboBarLogic = new HOSComboBarLogic();
        private HOSChainReactionWheel m_chainReactionWheel;
        /// <summary>
        /// Items gathered for the next chain reaction. StoreItemInChain appends to it,
        /// ChainReactionSequence scores and clears it, and UpdateItemTimerState passes its length
        /// to the item timer display.
        /// </summary>
        private List<ChainedItem> m_itemChain = new List<ChainedItem>();
        /// <summary>
        /// SetupNarratorLines replaces this with the setting data's own list and fills each entry's
        /// LocalisedText in place.
        /// </summary>
        private List<HOSNarratorLine> m_narratorLines = new List<HOSNarratorLine>();

        /// <summary>
        /// Found under the scene root by InitialiseSceneData; it supplies the item list atlas.
        /// </summary>
        private HOSSceneData m_sceneData = null;
        private SceneArguments m_sceneArguments = new SceneArguments();
        /// <summary>
        /// Set from the item display panel in InitialiseItemsToFind. It is the target for a
        /// CleanSweep border point challenge.
        /// </summary>
        private int m_totalItemsInSceneNotIncludingTheToad;

        private SaveGameBehaviour m_cachedSaveGameBehaviour = null;
        /// <summary>
        /// Together with the two flags below, this gates input in chain-reaction mode through
        /// NeedToStopChainReactionFromDoingSomething. It is true only while ChainReactionSequence
        /// runs.
        /// </summary>
        private bool m_chainReactionRunning = false;

        /// <summary>
        /// Set by InitialiseItemsToFind and ActivateNextItem, and cleared by
        /// OnItemDisplayFinishedTransition when the panel finishes bringing an item in.
        /// </summary>
        private bool m_activatingNextItem = false;
        /// <summary>
        /// Set in AddClickedItem when a clicked item starts flying to its target, and cleared by
        /// OnClickedItemFinishedTransition.
        /// </summary>
        private bool m_clickedItemTransitioning = false;

        /// <summary>
        /// A new GUID for each component instance, made in Awake and exposed for telemetry through
        /// HosTelemetryTrackerId.
        /// </summary>
        private string m_hosTelemetryTrackerId;

        /// <summary>
        /// Filled in Start by CacheSettingData. CacheGameModeData fills only the field for the
        /// current game mode and leaves the other three null, so each per-mode getter reads only
        /// the field of the case it is in.
        /// </summary>
        private SettingData m_cachedSettingData = null;
        private SettingData.ComboModeData m_comboModeData = null;
        private SettingData.ChainReactionModeData m_chainReactionModeData = null;
        private SettingData.SelectionModeData m_selectionModeData = null;
        private SettingData.CascadeModeData m_cascadeModeData = null;

        // Dialogues
        private int m_minItemCountForChainReactionNarrator;

        //Interesting Screenshot
        public const float MINI_IMPACT_WAIT_TIME = 0.5f;
        private bool m_isTakingScreenshot = false;

        private bool m_triggeredFirstScreenshot = true;
        /// <summary>
        /// Returned by GetRoundTimeInSecondsStartPulsingAt; the value is in seconds.
        /// </summary>
        public const int RoundTimeInSecondsStartPulsingAt = 20;
        public const float ScreenshotWaitTimeInSeconds = 0.6f;

        [SerializeField]
        private GameObject m_shopPopupPrefab;
        private GameObject m_shopPopup;
        /// <summary>
        /// Entered through StartShopPopup, which pushes the current state so that closing the shop
        /// can return to it.
        /// </summary>
        private HOSShopPopupState m_shopPopupState = new HOSShopPopupState();
        /// <summary>
        /// Stored by StartShopPopup and handed to the shop popup when InstantiateShopPopup creates
        /// it.
        /// </summary>
        private ShopSection m_shopSection;

        [SerializeField]
        private GameObject m_powerUpSelectionPopupPrefab;
        private GameObject m_powerUpSelectionPopup;

        [SerializeField]
        private GameObject m_shareInterestingEventPopupPrefab;
        private GameObject m_shareInterestingEventPopup;

        [SerializeField]
        private GameObject m_friendChallengeSentPopupPrefab;
        private GameObject m_friendChallengeSentPopup;

        [SerializeField]
        private GameObject m_socialRequestFailedPopupPrefab;
        private GameObject m_socialRequestFailedPopup;

        [SerializeField]
        private GameObject m_friendChallengeResultsPopupPrefab;
        private GameObject m_friendChallengeResultsPopup;

        [SerializeField]
        private GameObject m_replayAfterShopPopupPrefab;
        private GameObject m_replayAfterShopPopup;

        [SerializeField]
        private GameObject m_gameModePopupPrefab;
        private GameObject m_gameModePopup;

        /// <summary>
        /// Unity creates the component, and all set-up is left to Awake and Start.
        /// </summary>
        public HOSMediator()
        {
        }

        /// <summary>
        /// False from Awake until Start has built the scene and entered the first state.
        /// </summary>
        public bool IsReady { get; private set; }

        public string HosTelemetryTrackerId { get { return m_hosTelemetryTrackerId; } }

        /// <summary>
        /// Runs before Start, so the tracker id exists even while Start is still waiting on
        /// singletons.
        /// </summary>
        private void Awake()
        {
            m_hosTelemetryTrackerId = NetworkHelper.NewGuid().ToString();
            IsReady = false;
        }

        /// <summary>
        /// Runs as a coroutine. It yields frame by frame until the GameEventRouter and SettingData
        /// singletons are ready and the export_objects child exists. Only then does it do the
        /// one-time set-up, in a fixed order.
        /// </summary>
        private IEnumerator Start()
        {
            while(!SingletonManager.IsReady<GameEventRouter>())
            {
                yield return new WaitForEndOfFrame();
            }

            while(!SingletonManager.IsReady<SettingData>())
            {
                yield return new WaitForEndOfFrame();
            }

            // The lookup is repeated every frame until export_objects appears under the scene
            // root, and no set-up runs before it is found.
            Transform root = m_sceneRoot.transform.GetNamedChildTransform("export_objects");
            while (root == null)
            {
                yield return new WaitForEndOfFrame();
                root = m_sceneRoot.transform.GetNamedChildTransform("export_objects");
            }
            yield return null;

            SingletonManager.Get<GameState>().CurrentGameArea = GameState.GameArea.HiddenObjectScene;

            // The order matters. GetSaveGame reads the behaviour cached first, and
            // CacheSettingData also fills the current mode's data that later getters read.
            // InstantiateScoreUI must activate the mode GUI before InstantiateItemDisplayPanel
            // searches it, because GetComponentInChildren skips inactive objects.
            CacheSaveGameBehaviour();
            CacheSettingData();
            SetupNarratorLines();
            InitialiseSceneData();
            InitialiseObjectPools();
            InstantiateScoreUI();
            InstantiateItemDisplayPanel();

            // should be done after CacheGameModeData
            HSecretsTelemetry.PostHOSAudioTelemetry(this);

            // The stack is cleared and the first state is started before IsReady is set, so
            // IsReady being true means a state is current.
            StartWaitingForRoundStart();
            IsReady = true;

            // The back-button coroutine loops for the life of this component.
            StartCoroutine(HandleBackButtonCoroutine());

            yield return null;
        }

        /// <summary>
        /// Each pool is sized from its own entry in the GUI settings and parents its objects under
        /// m_clickedItemsRoot.
        /// </summary>
        private void InitialiseObjectPools()
        {
            HOSGUISettings settings = GetGUISettings();

            m_clickedItemPool.Initialise(settings.ClickedItemSettings.GetPoolSize(), m_clickedItemPrefab, m_clickedItemsRoot);
            m_clickedPositionPool.Initialise(settings.ClickedPositionSettings.GetPoolSize(), m_clickedPositionPrefab, m_clickedItemsRoot);
            m_chainedPositionPool.Initialise(settings.ChainedPositionSettings.GetPoolSize(), m_chainedPositionPrefab, m_clickedItemsRoot);
            m_particleTrailPool.Initialise(settings.ParticleTrailSettings.PoolSize, m_particleTrailPrefab, m_clickedItemsRoot);
            m_particleRingPool.Initialise(settings.ParticleRingSettings.PoolSize, m_particleRingPrefab, m_clickedItemsRoot);
        }

        private void InitialiseSceneData()
        {
            // GetComponentInChildren returns null when no HOSSceneData is found. GetItemListAtlas
            // then logs an error and returns null, and AddClickedItem stops before anything flies.
            m_sceneData = m_sceneRoot.GetComponentInChildren<HOSSceneData>();
        }

        private void DestroyExtraUIPanel(GameObject gameObject)
        {
            UIPanel panel = gameObject.GetComponentInChildren<UIPanel>();
            if(panel != null)
            {
                Destroy(panel);
                panel = null;
            }
        }

        private void HideAllGameModeGUIs()
        {
            foreach(GameObject gameModeGUI in m_gameModeGUIs)
            {
                gameModeGUI.SetActive(false);
            }
        }

        /// <summary>
        /// The current mode index is used unchecked as the array index.
        /// </summary>
        private GameObject GetGameModeGUI()
        {
            int gameModeIndex = GameModeHelper.GetCurrentGameModeIndex();
            return m_gameModeGUIs[gameModeIndex];
        }

        /// <summary>
        /// Finds the per-mode components under the GUI root it activates; nothing is created here.
        /// Components that a mode's GUI lacks stay null, and the wheel is given this mediator only
        /// when it is found.
        /// </summary>
        private void InstantiateScoreUI()
        {
            HideAllGameModeGUIs();
            GameObject gameModeGUI = GetGameModeGUI();
            gameModeGUI.SetActive(true);

            m_scoreDisplay = gameModeGUI.GetComponentInChildren<HOSScoreDisplay>();
            m_comboBar = gameModeGUI.GetComponentInChildren<HOSComboBar>();
            m_roundTimer = gameModeGUI.GetComponentInChildren<HOSRoundTimer>();
            m_itemTimer = gameModeGUI.GetComponentInChildren<HOSItemTimer>();
            m_chainReactionWheel = gameModeGUI.GetComponentInChildren<HOSChainReactionWheel>();
            if(m_chainReactionWheel != null)
            {
                m_chainReactionWheel.SetMediator(this);
            }
        }

        /// <summary>
        /// Relies on InstantiateScoreUI having activated the GUI root first, since
        /// GetComponentInChildren skips inactive objects.
        /// </summary>
        private void InstantiateItemDisplayPanel()
        {
            m_itemDisplayPanel = GetGameModeGUI().GetComponentInChildren<HOSItemDisplayPanel>();
            m_itemDisplayPanel.InstantiateItemDisplays(this);
        }

        private void CacheSaveGameBehaviour()
        {
            m_cachedSaveGameBehaviour = SingletonManager.Get<SaveGameBehaviour>();
        }

        /// <summary>
        /// Reads Data from the cached behaviour on every call, so it returns whatever save object
        /// the behaviour holds at that moment.
        /// </summary>
        private SaveGame GetSaveGame()
        {
            return m_cachedSaveGameBehaviour.Data;
        }

        /// <summary>
        /// Clears the return stack first, so no state pushed earlier can be returned to once the
        /// round starts over.
        /// </summary>
        public void StartWaitingForRoundStart()
        {
            m_stateStack.Clear();
            SetState(m_waitingForRoundStartState, false);
        }

        public void StartRoundAnticipation()
        {
            SetState(m_roundAnticipationState, false);
        }

        public void StartRoundSetup(I_HOSMediatorState mediatorState)
        {
            SetState(m_roundSetupState, false);
        }

        /// <summary>
        /// Round-start telemetry is posted before the playing state starts.
        /// </summary>
        public void StartPlayingGame(I_HOSMediatorState mediatorState)
        {
            HSecretsTelemetry.PostOnRoundStart(this);
            SetState(m_playingGameState, false);
        }

        /// <summary>
        /// Pushes the current state so that GoBackToPreviousState can return to it when mode
        /// choosing ends.
        /// </summary>
        public void StartChoosingGameMode()
        {
            PushPreviousStateToStack();
            SetState(m_choosingGameModeState, false);
        }

        void OnGUI()
        {
        }

        private void ShowAllBoundingBoxes()
        {
            Transform sceneRootTransform = GetSceneRoot().transform;
            if(sceneRootTransform == null)
            {
                Logging.LogError("Failed to get scene root");
                return;
            }

            Transform exportObjectsTransform = sceneRootTransform.GetNamedChildTransform("export_objects");
            if(exportObjectsTransform == null)
            {
                return;
            }

            List<UISprite> exportObjectsSprites = new List<UISprite>();
            exportObjectsTransform.gameObject.GetComponentsInChildrenIncludeInactive(exportObjectsSprites);
            if(exportObjectsSprites.Count == 0)
            {
                return;
            }

            foreach(UISprite sprite in exportObjectsSprites)
            {
                if(!sprite.gameObject.activeSelf)
                {
                    continue;
                }

                BoxCollider thisBoxCollider = sprite.gameObject.GetComponent<BoxCollider>();
                if(thisBoxCollider != null)
                {
                    bool isEnabled = true;
                    if(!thisBoxCollider.enabled)
                    {
                        isEnabled = false;
                        thisBoxCollider.enabled = true;
                    }

                    Vector3 gameObjectOnScreenBottomLeft = m_backgroundClickCamera.WorldToScreenPoint(thisBoxCollider.bounds.min);
                    Vector3 gameObjectOnScreenTopRight = m_backgroundClickCamera.WorldToScreenPoint(thisBoxCollider.bounds.max);

                    if(!isEnabled)
                    {
                        thisBoxCollider.enabled = false;
                    }

                    gameObjectOnScreenBottomLeft.y = Screen.height - gameObjectOnScreenBottomLeft.y;
                    gameObjectOnScreenTopRight.y = Screen.height - gameObjectOnScreenTopRight.y;

                    GUI.Box(new Rect(gameObjectOnScreenBottomLeft.x,
                                     gameObjectOnScreenBottomLeft.y,
                                     gameObjectOnScreenTopRight.x - gameObjectOnScreenBottomLeft.x,
                                     gameObjectOnScreenTopRight.y - gameObjectOnScreenBottomLeft.y),
                                     string.Empty);
                }
            }
        }

        public void StartShowingResults(I_HOSMediatorState mediatorState)
        {
            SetState(m_showingResultsState, false);
        }

        public void StartMapSceneTransition(I_HOSMediatorState mediatorState)
        {
            m_mapSceneTransition.TransitionToScene();
        }

        public void StartTutorialDialogueScene(string levelToLoadName)
        {
            SingletonManager.Get<GameState>().DialogueSceneWasStartedFromTheMap = true;
            SingletonManager.Get<GameState>().DialogueSceneIsTakingPlaceOnTheMap = false;
            m_dialogueSceneTransition.SetSceneToTransitionToOverride(levelToLoadName);
            m_dialogueSceneTransition.TransitionToScene();
        }

        public void StartDialogueScene()
        {
            SingletonManager.Get<GameState>().DialogueSceneWasStartedFromTheMap = true;
            SingletonManager.Get<GameState>().DialogueSceneIsTakingPlaceOnTheMap = false;

            int lastDialogueScenePlayedIndex = GetSaveGame().LastDialogueScenePlayedIndex;
            SettingData.DialogueSceneConditionData dialogueSceneConditionData = GetSettingData().GetDialogueSceneConditionData(lastDialogueScenePlayedIndex + 1);

            string levelToLoadName = dialogueSceneConditionData.LevelToLoadName;
            GetSaveGame().OnDialogueSceneStarted();

            GameState gameState = SingletonManager.Get<GameState>();
            gameState.DialogueSceneTriggerLocationName = string.Empty;
            gameState.DialogueSceneWasTriggeredByEarningClues = true;

            m_dialogueSceneTransition.SetSceneToTransitionToOverride(levelToLoadName);
            m_dialogueSceneTransition.TransitionToScene();
        }

        /// <summary>
        /// Finishes the outgoing state, when there is one, before starting the incoming one.
        /// Passing the current state again finishes it and then restarts it. wasRestarted is true
        /// only for a state restored from the stack.
        /// </summary>
        private void SetState(I_HOSMediatorState mediatorState, bool wasRestarted)
        {
            if(m_currentState != null)
            {
                m_currentState.Finish(this);
            }

            // Setup the new state
            m_currentState = mediatorState;
            m_currentState.Start(this, wasRestarted);
        }

        /// <summary>
        /// Pushes m_currentState as it stands, which is null if this is called before the first
        /// state starts.
        /// </summary>
        private void PushPreviousStateToStack()
        {
            m_stateStack.Add(m_currentState);
        }

        /// <summary>
        /// Pops the most recently pushed state and restarts it with wasRestarted true. For example,
        /// if StartShopPopup is called during play, it pushes the playing state; going back pops
        /// that state and restarts it. With an empty stack, the round returns to waiting for a
        /// start instead, which also clears the stack.
        /// </summary>
        public void GoBackToPreviousState()
        {
            int stackSize = m_stateStack.Count;
            if(0 == stackSize)
            {
                StartWaitingForRoundStart();
                return;
            }

            // Take last item off stack.
            int newStackSize = stackSize - 1;
            I_HOSMediatorState previousState = m_stateStack[newStackSize];
            m_stateStack.RemoveAt(newStackSize);

            SetState(previousState, true);
        }

        /// <summary>
        /// Skips the state's per-frame update until the GameEventRouter is ready, and whenever no
        /// state is set.
        /// </summary>
        private void Update()
        {
            if(!SingletonManager.IsReady<GameEventRouter>())
            {
                return;
            }

            if(m_currentState != null)
            {
                m_currentState.Update(this);
            }
        }

        /// <summary>
        /// True only in chain-reaction mode, and only while a next item is sliding in, a chain
        /// reaction is running or a clicked item is still flying; clicks are ignored during those
        /// times. In every other mode it returns false, so these flags never block input there.
        /// </summary>
        private bool NeedToStopChainReactionFromDoingSomething()
        {
            return ShouldUseChainReaction() && (m_activatingNextItem || m_chainReactionRunning || m_clickedItemTransitioning);
        }

        /// <summary>
        /// A miss is ignored while two or more touches are down, so a multi-finger gesture never
        /// counts as one. It is also ignored while chain-reaction animations are in progress.
        /// </summary>
        private void OnWrongClick()
        {
            if(Input.touchCount >= 2)
            {
                return;
            }

            if(NeedToStopChainReactionFromDoingSomething())
            {
                return;
            }

            m_currentState.OnWrongClick(this);
        }

        /// <summary>
        /// Entry point for the HOSWrongClick component that AddWrongClickCollider attaches.
        /// </summary>
        public void OnWrongClick(HOSWrongClick wrongClick)
        {
            OnWrongClick();
        }

        /// <summary>
        /// Dropped during chain-reaction animations. Otherwise the hint meter hears of the click
        /// before the current state handles it.
        /// </summary>
        public void OnItemClicked(HOSItem item, bool wasAutoClicked)
        {
            if(NeedToStopChainReactionFromDoingSomething())
            {
                return;
            }

            m_hintMeter.OnItemClicked(item.GetUniqueName());
            m_currentState.OnItemClicked(this, item, wasAutoClicked);
        }

        /// <summary>
        /// Sends the time-out event first, then ends the round as timed out.
        /// </summary>
        public void OnRoundTimerRanOut(HOSRoundTimer roundTimer)
        {
            SendGameEvent(HOSGameEvent.RoundTimedOut);
            OnRoundFinished(true);
        }

        /// <summary>
        /// Chain-reaction mode sends its own timeout event and the other modes send the generic
        /// item time-out. The state is told in either case.
        /// </summary>
        public void OnItemTimerRanOut(HOSItemTimer itemTimer)
        {
            if(ShouldUseChainReaction())
            {
                SendGameEvent(ChainReactionEvent.Timeout);
            }
            else
            {
                SendGameEvent(HOSGameEvent.ItemTimedOut);
            }

            m_currentState.OnItemTimerRanOut(this);
        }

        /// <summary>
        /// Finding every item ends the round as a clean sweep rather than a time-out.
        /// </summary>
        public void OnAllItemsFound(HOSItemDisplayPanel itemDisplayPanel)
        {
            OnRoundFinished(false);
        }

        /// <summary>
        /// The round-over popup and its events are created only when no such popup is showing. A
        /// second finish call while the popup is up skips them but still reaches the state. A clean
        /// sweep is also recorded in the save game. The popup's completion callback destroys the
        /// popup, which clears m_roundOverPopup for CheckForTransitionCompletion.
        /// </summary>
        private void OnRoundFinished(bool isTimeUp)
        {
            if(m_roundOverPopup == null)
            {
                InstantiateRoundOverPopup();
                GetRoundOverPopup().Initialise(isTimeUp, this, delegate() { RoundOverPopupFinished(); });

                if(isTimeUp)
                {
                    SendGameEvent(HOSNarratorLineEvent.TimeUp);
                }
                else
                {
                    SendGameEvent(HOSNarratorLineEvent.CleanSweep);
                    GetSaveGame().SetHasAchievedCleanSweep();
                }
            }
            m_currentState.OnRoundFinished(this);
        }

        public void RoundOverPopupFinished()
        {
            DestroyRoundOverPopup();
        }

        public int GetRoundTimeInSecondsStartPulsingAt()
        {
            return RoundTimeInSecondsStartPulsingAt;
        }

        /// <summary>
        /// Logs an error and returns null when no scene data was found.
        /// </summary>
        private UIAtlas GetItemListAtlas()
        {
            if(m_sceneData == null)
            {
                Logging.LogError("m_sceneData == null");
                return null;
            }

            return m_sceneData.GetItemListAtlas();
        }

        private string GetItemSpriteNameExtension()
        {
            return m_itemSpriteNameExtension;
        }

        /// <summary>
        /// Bumps the found counter for every item except the toad logo, then flies a pooled
        /// clicked-item object from the click point. With no pooled object or no atlas, nothing
        /// flies and m_clickedItemTransitioning is left as it was. The toad flies to its own start
        /// point; any other item flies to its slot in the item display panel.
        /// </summary>
        public void AddClickedItem(HOSItem item, I_HOSMediatorState mediatorState, bool wasAutoClicked)
        {
            if(!item.IsToadLogo)
            {
                m_scoreDisplay.IncreaseItemsFound();
            }

            GameObject clickedItemObject = m_clickedItemPool.GetObjectFromPool();
            if(clickedItemObject != null)
            {
                HOSClickedItem clickedItem = clickedItemObject.GetComponent<HOSClickedItem>();

                UIAtlas itemListAtlas = GetItemListAtlas();
                if(itemListAtlas == null)
                {
                    return;
                }

                m_clickedItemTransitioning = true;
                Vector3 worldMousePosition = GetWorldMousePositionForeground(item, wasAutoClicked);

                if(item.IsToadLogo)
                {
                    // Move Toad to the same position, but it is scaled down so really he will move into the center of the screen.
                    clickedItem.Initialise(item, worldMousePosition, worldMousePosition, itemListAtlas, GetItemSpriteNameExtension(), GetGUISettings(), this);
                }
                else
                {
                    clickedItem.Initialise(item, worldMousePosition, GetTargetItemDisplayPosition(item), itemListAtlas, GetItemSpriteNameExtension(), GetGUISettings(), this);
                }
            }

            if(!m_triggeredFirstScreenshot)
            {
                m_triggeredFirstScreenshot = true;
            }
        }

        /// <summary>
        /// Clears the flying flag and returns the object to its pool before telling the state, so
        /// the pooled object is free again by the time the state reacts.
        /// </summary>
        public void OnClickedItemFinishedTransition(HOSClickedItem clickedItem, HOSItem item)
        {
            m_clickedItemTransitioning = false;
            clickedItem.Shutdown();
            m_clickedItemPool.ReturnToPool(clickedItem.gameObject);

            m_currentState.OnClickedItemFinishedTransition(this, item);
        }

        /// <summary>
        /// Places the click marker where the user tapped, or over the item when the click was
        /// automatic.
        /// </summary>
        public void AddClickedPosition(I_HOSMediatorState mediatorState, HOSItem item, bool wasAutoClicked)
        {
            AddClickedPosition(item, GetWorldMousePositionForeground(item, wasAutoClicked));
        }

        /// <summary>
        /// A null from the pool skips the marker.
        /// </summary>
        private void AddClickedPosition(HOSItem item, Vector3 position)
        {
            GameObject clickedPositionObject = m_clickedPositionPool.GetObjectFromPool();
            if(clickedPositionObject != null)
            {
                clickedPositionObject.GetComponent<HOSClickedPosition>().Initialise(item, position, GetGUISettings(), this);
            }
        }

        /// <summary>
        /// Shuts the marker down before returning it to the pool.
        /// </summary>
        public void OnClickedPositionFinished(HOSClickedPosition clickedPosition)
        {
            clickedPosition.Shutdown();
            m_clickedPositionPool.ReturnToPool(clickedPosition.gameObject);
        }

        /// <summary>
        /// Passes a null item. GetWorldMousePositionForeground reads the item only for automatic
        /// clicks, so the mouse position is used here.
        /// </summary>
        public void AddWrongClickPosition(I_HOSMediatorState mediatorState)
        {
            Vector3 worldMousePosition = GetWorldMousePositionForeground(null, false);
            AddParticleRing(HOSParticleRing.RingType.WrongClick, worldMousePosition);
        }

        /// <summary>
        /// Plays a ring at the click point, then places a chained marker at a squeezed copy of that
        /// point: x is halved, and y is scaled by 0.2 and moved down 0.6. A click at (1.0, 0.5)
        /// gives (0.5, -0.5). The bonus message sits at a fixed (0, -0.7, 0). Returns null when the
        /// pool hands out no object.
        /// </summary>
        public HOSChainedPosition AddChainedPosition(I_HOSMediatorState mediatorState, HOSItem item, bool wasAutoClicked)
        {
            AddParticleRing(item, GetWorldMousePositionForeground(item, wasAutoClicked));

            GameObject chainedPositionObject = m_chainedPositionPool.GetObjectFromPool();
            if(chainedPositionObject != null)
            {
                HOSChainedPosition chainedPosition = chainedPositionObject.GetComponent<HOSChainedPosition>();
                Vector3 worldMousePosition = GetWorldMousePositionForeground(item, wasAutoClicked);

                worldMousePosition.x = worldMousePosition.x * 0.5f;
                worldMousePosition.y = (worldMousePosition.y * 0.2f) - 0.6f;
                Vector3 bonusMessagePosition = new Vector3(0.0f, -0.7f, 0.0f);

                chainedPosition.Initialise(item, worldMousePosition, bonusMessagePosition, GetGUISettings(), this);
                return chainedPosition;
            }

            return null;
        }

        /// <summary>
        /// Sends a blue trail to the given target, starting at the round timer for a time bonus and
        /// at the score display otherwise. The trail has no impact effects and no scaling.
        /// </summary>
        public void TriggerScoreScreenParticleTrail(bool isTimeBonus, Vector3 targetPosition, float moveTime)
        {
            HOSParticleTrail.TrailType particleTrailType = HOSParticleTrail.TrailType.BlueTrail;
            if(isTimeBonus)
            {
                TriggerParticleTrail(m_roundTimer.GetParticleTargetPosition(), targetPosition, particleTrailType, moveTime, false, false, false);
            }
            else
            {
                TriggerParticleTrail(m_scoreDisplay.GetParticleTargetPosition(), targetPosition, particleTrailType, moveTime, false, false, false);
            }
        }

        /// <summary>
        /// The gold variant between two given points, again with no impacts or scaling.
        /// </summary>
        public void TriggerScoreScreenClueParticleTrail(Vector3 startPosition, Vector3 targetPosition, float moveTime)
        {
            TriggerParticleTrail(startPosition, targetPosition, HOSParticleTrail.TrailType.GoldTrail, moveTime, false, false, false);
        }

        public Vector3 GetRoundTimerParticlePosition()
        {
            return m_roundTimer.GetParticleTargetPosition();
        }

        /// <summary>
        /// Chooses a trail by item kind, checked in this order. Premium currency items get none.
        /// The toad logo stays in place with a super-score trail that scales in and out over half
        /// the usual move time, so 1.2 s becomes 0.6 s. Super-score, score, combo and time items
        /// fly to the score display, score display, combo bar and round timer. An item matching
        /// none of these is logged and still gets a Score trail towards Vector3.zero.
        /// </summary>
        private void AddParticleTrail(HOSItem item, Vector3 startPosition)
        {
            if(item.IsPremiumCurrencyItem())
            {
                return;
            }

            Vector3 endPosition = Vector3.zero;
            HOSParticleTrail.TrailType particleTrailType = HOSParticleTrail.TrailType.Score;

            bool scaleInOut = false;
            float moveTime = GetGUISettings().ParticleTrailSettings.MoveTime;

            if(item.IsToadLogo)
            {
                endPosition = startPosition;
                particleTrailType = HOSParticleTrail.TrailType.SuperScoreTrail;
                scaleInOut = true;

                moveTime = moveTime * 0.5f;
            }
            else if(item.IsSuperScoreItem())
            {
                endPosition = m_scoreDisplay.GetParticleTargetPosition();
                particleTrailType = HOSParticleTrail.TrailType.SuperScoreTrail;

                SendGameEvent(HOSGameEvent.SuperScoreItemFound);
            }
            else if(item.IsScoreItem())
            {
                endPosition = m_scoreDisplay.GetParticleTargetPosition();
                particleTrailType = HOSParticleTrail.TrailType.Score;
            }
            else if(item.IsComboBoostItem())
            {
                endPosition = m_comboBar.GetParticleTargetPosition();
                particleTrailType = HOSParticleTrail.TrailType.Combo;
            }
            else if(item.IsTimeBoostItem())
            {
                endPosition = m_roundTimer.GetParticleTargetPosition();
                particleTrailType = HOSParticleTrail.TrailType.Time;

                SendGameEvent(HOSGameEvent.TimeItemFound);
            }
            else
            {
                Logging.LogError(string.Format("Couldn't work out item type! - Base Score {0} - Combo Boost {1} - Time Boost {2}", item.GetBaseScore(), item.GetComboBoost(), item.GetTimeBoost()));
            }

            // Every trail started from an item has an impact at its end only.
            TriggerParticleTrail(startPosition, endPosition, particleTrailType, moveTime, false, true, scaleInOut);
        }

        /// <summary>
        /// Skips the trail when the pool hands out no object.
        /// </summary>
        private void TriggerParticleTrail(Vector3 startPosition, Vector3 endPosition, HOSParticleTrail.TrailType trailType, float moveTime, bool impactAtStart, bool impactAtEnd, bool scaleInOut)
        {
            GameObject particleTrailObject = m_particleTrailPool.GetObjectFromPool();
            if(particleTrailObject != null)
            {
                particleTrailObject.GetComponent<HOSParticleTrail>().Initialise(startPosition, endPosition, trailType, moveTime, this, impactAtStart, impactAtEnd, scaleInOut);
            }
        }

        /// <summary>
        /// The trail is stopped at once but kept out of the pool for about one more second by the
        /// coroutine below.
        /// </summary>
        public void OnParticleTrailFinished(HOSParticleTrail particleTrail)
        {
            StartCoroutine(OnParticleTrailFinishedWithWait(particleTrail));
        }

        /// <summary>
        /// Pulses the display the trail reached: the score display, combo bar or round timer.
        /// Super-score, blue and gold trails pulse nothing. WaitForSeconds uses scaled time, so the
        /// wait does not advance while the back-button confirmation holds timeScale at 0. Shutdown
        /// happens one frame before the object goes back to the pool.
        /// </summary>
        private IEnumerator OnParticleTrailFinishedWithWait(HOSParticleTrail particleTrail)
        {
            particleTrail.Stop(false);

            if(particleTrail.ParticleTrailType == HOSParticleTrail.TrailType.Score)
            {
                m_scoreDisplay.StartCoroutine(m_scoreDisplay.PulseNow());
            }
            else if(particleTrail.ParticleTrailType == HOSParticleTrail.TrailType.Combo)
            {
                m_comboBar.StartCoroutine(m_comboBar.PulseNow());
            }
            else if(particleTrail.ParticleTrailType == HOSParticleTrail.TrailType.Time)
            {
                m_roundTimer.StartCoroutine(m_roundTimer.PulseNow());
            }
            yield return new WaitForSeconds(1.0f);

            particleTrail.Shutdown();
            yield return new WaitForEndOfFrame();
            m_particleTrailPool.ReturnToPool(particleTrail.gameObject);
        }

        /// <summary>
        /// The toad logo is tested first and gets a Score ring, and premium currency is tested
        /// before score. An item matching no kind is logged and falls back to the Score ring.
        /// </summary>
        private void AddParticleRing(HOSItem item, Vector3 position)
        {
            HOSParticleRing.RingType ringType = HOSParticleRing.RingType.Score;

            if(item.IsToadLogo)
            {
                ringType = HOSParticleRing.RingType.Score;
            }
            else if(item.IsPremiumCurrencyItem())
            {
                ringType = HOSParticleRing.RingType.PremiumCurrency;
            }
            else if(item.IsScoreItem())
            {
                ringType = HOSParticleRing.RingType.Score;
            }
            else if(item.IsComboBoostItem())
            {
                ringType = HOSParticleRing.RingType.Combo;
            }
            else if(item.IsTimeBoostItem())
            {
                ringType = HOSParticleRing.RingType.Time;
            }
            else
            {
                Logging.LogError(string.Format("Couldn't work out item type! - Base Score {0} - Combo Boost {1} - Time Boost {2}", item.GetBaseScore(), item.GetComboBoost(), item.GetTimeBoost()));
            }

            AddParticleRing(ringType, position);
        }

        /// <summary>
        /// Skipped when the pool hands out no object.
        /// </summary>
        private void AddParticleRing(HOSParticleRing.RingType ringType, Vector3 position)
        {
            GameObject particleRingObject = m_particleRingPool.GetObjectFromPool();
            if(particleRingObject != null)
            {
                particleRingObject.GetComponent<HOSParticleRing>().Initialise(position, ringType, GetGUISettings(), this);
            }
        }

        public void OnParticleRingFinished(HOSParticleRing particleRing)
        {
            StartCoroutine(OnParticleRingFinishedWithWait(particleRing));
        }

        /// <summary>
        /// Stops the ring, waits one second of scaled time and shuts the ring down, then returns it
        /// to the pool a frame later.
        /// </summary>
        private IEnumerator OnParticleRingFinishedWithWait(HOSParticleRing particleRing)
        {
            particleRing.Stop();
            yield return new WaitForSeconds(1.0f);

            particleRing.Shutdown();
            yield return new WaitForEndOfFrame();
            m_particleRingPool.ReturnToPool(particleRing.gameObject);
        }

        /// <summary>
        /// A real click maps the mouse position through the UI camera. An automatic click has no
        /// pointer, so the item's own position is carried from the background camera into UI space.
        /// </summary>
        private Vector3 GetWorldMousePositionForeground(HOSItem item, bool wasAutoClicked)
        {
            if(!wasAutoClicked)
            {
                return m_clickCamera.ScreenToWorldPoint(Input.mousePosition);
            }
            else
            {
                return ConvertPositionFromBackgroundCameraToUICamera(item.transform.position);
            }
        }

        public int GetComboMultiplier()
        {
            return m_comboBarLogic.GetComboMultiplier();
        }

        /// <summary>
        /// Popup buttons are ignored while the scene manager is switching scenes; otherwise the
        /// current state handles them.
        /// </summary>
        public void OnPopupMainButtonClicked()
        {
            if(SingletonManager.Get<SceneManager>().IsSwitching())
            {
                return;
            }

            m_currentState.OnPopupMainButtonClicked(this);
        }

        public void OnPopupCloseButtonClicked()
        {
            if(SingletonManager.Get<SceneManager>().IsSwitching())
            {
                return;
            }

            m_currentState.OnPopupCloseButtonClicked(this);
        }

        /// <summary>
        /// Every popup created through here sits under m_popupRoot with identity local transforms.
        /// </summary>
        private GameObject InstantiatePopupPrefab(GameObject prefab)
        {
            GameObject newObject = Object.Instantiate(prefab) as GameObject;
            newObject.SetParentTransformIdentityLocalTransforms(m_popupRoot.transform);
            return newObject;
        }

        /// <summary>
        /// DebugUtils.Assert only reports, so the popup is created and stored either way. The new
        /// popup is initialised with this mediator.
        /// </summary>
        public void InstantiateRoundStartPopup()
        {
            if(m_roundStartPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate round start popup when there still is one!");
            }

            m_roundStartPopup = InstantiatePopupPrefab(m_roundStartPopupPrefab);
            m_roundStartPopup.GetComponent<HOSRoundStartPopup>().Initialise(this);
        }

        /// <summary>
        /// Destroys the popup and clears the field, so a later Instantiate passes its check.
        /// </summary>
        public void DestroyRoundStartPopup()
        {
            if(m_roundStartPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy round start popup when there isn't one!");
            }

            Destroy(m_roundStartPopup);
            m_roundStartPopup = null;
        }

        /// <summary>
        /// Returns null after the assert when no popup is showing, and callers must handle that.
        /// </summary>
        public HOSRoundStartPopup GetRoundStartPopup()
        {
            if(m_roundStartPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to get round start popup when there isn't one!");
                return null;
            }

            return m_roundStartPopup.GetComponent<HOSRoundStartPopup>();
        }

        /// <summary>
        /// Unlike the round start popup, this one gets no Initialise call here.
        /// </summary>
        public void InstantiateRoundAnticipationPopup()
        {
            if(m_roundAnticipationPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate round anticipation popup when there still is one!");
            }

            m_roundAnticipationPopup = InstantiatePopupPrefab(m_roundAnticipationPopupPrefab);
        }

        public void DestroyRoundAnticipationPopup()
        {
            if(m_roundAnticipationPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy round anticipation popup when there isn't one!");
            }

            Destroy(m_roundAnticipationPopup);
            m_roundAnticipationPopup = null;
        }

        public HOSRoundAnticipationPopup GetRoundAnticipationPopup()
        {
            if(m_roundAnticipationPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to get round anticipation popup when there isn't one!");
                return null;
            }

            return m_roundAnticipationPopup.GetComponent<HOSRoundAnticipationPopup>();
        }

        /// <summary>
        /// OnRoundFinished creates this popup and initialises it with the time-up flag and a
        /// callback that destroys it.
        /// </summary>
        public void InstantiateRoundOverPopup()
        {
            if(m_roundOverPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate round over popup when there still is one!");
            }

            m_roundOverPopup = InstantiatePopupPrefab(m_roundOverPopupPrefab);
        }

        public void DestroyRoundOverPopup()
        {
            if(m_roundOverPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy round over popup when there isn't one!");
            }

            Destroy(m_roundOverPopup);
            m_roundOverPopup = null;
        }

        /// <summary>
        /// Private, so only OnRoundFinished reaches the component.
        /// </summary>
        private HOSRoundOverPopup GetRoundOverPopup()
        {
            if(m_roundOverPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to get round over popup when there isn't one!");
                return null;
            }

            return m_roundOverPopup.GetComponent<HOSRoundOverPopup>();
        }

        public void ShowScreenOverlay()
        {
            m_screenOverlay.SetActive(true);
        }

        public void HideScreenOverlay()
        {
            m_screenOverlay.SetActive(false);
        }

        public HOSGameSummaryScreen GetGameSummaryScreen()
        {
            return m_hosGameSummaryScreen;
        }

        public HOSScoreDisplay GetScoreDisplay()
        {
            return m_scoreDisplay;
        }

        public HOSGUISettings GetGUISettings()
        {
            return m_generalGUISettings;
        }

        /// <summary>
        /// Hands the visible scene items and selection rules to the item display panel, then caches
        /// the panel's item count without the toad. m_activatingNextItem is set so that
        /// chain-reaction clicks are ignored until OnItemDisplayFinishedTransition clears it. In
        /// chain-reaction mode the new-item event also fires and the wheel glows.
        /// </summary>
        public void InitialiseItemsToFind(List<HOSItem> visibleItemsInScene, int totalItemsToFind, bool shouldShuffle,
                                          string itemToForceToFirst, string itemToForceToSecond)
        {
            m_itemDisplayPanel.InitialiseItemsToFind(this, totalItemsToFind, shouldShuffle, itemToForceToFirst, itemToForceToSecond,
                                                     visibleItemsInScene, GetItemListAtlas(), GetItemSpriteNameExtension(), GetGUISettings());
            m_totalItemsInSceneNotIncludingTheToad = m_itemDisplayPanel.GetTotalItemsInSceneNotIncludingTheToad();
            m_activatingNextItem = true;

            if(ShouldUseChainReaction())
            {
                SendGameEvent(ChainReactionEvent.NewItemAppears);
                m_chainReactionWheel.PlayGlowAnimation();
            }
        }

        public string GetLocationDisplayName()
        {
            return SingletonManager.Get<GameState>().CurrentLocationDisplayName;
        }

        public GameObject GetSceneRoot(I_HOSMediatorState mediatorState)
        {
            return GetSceneRoot();
        }

        private GameObject GetSceneRoot()
        {
            return m_sceneRoot;
        }

        public void ResetCluesSinceLastDialogueSceneCounter()
        {
            GetSaveGame().ResetCluesSinceLastDialogueSceneCounter();
        }

        /// <summary>
        /// Returns the chain length after appending, so the third item stored gets 3.
        /// </summary>
        public int StoreItemInChain(HOSItem item, HOSChainedPosition chainedPosition, I_HOSMediatorState mediatorState)
        {
            ChainedItem chainedItem = new ChainedItem
            {
                item = item,
                chainedPosition = chainedPosition,
            };

            m_itemChain.Add(chainedItem);
            return m_itemChain.Count;
        }

        /// <summary>
        /// Starts the chain reaction coroutine. In chain-reaction mode, input stays blocked until
        /// that coroutine clears m_chainReactionRunning.
        /// </summary>
        public void TriggerChainReaction(I_HOSMediatorState mediatorState)
        {
            StartCoroutine(ChainReactionSequence());
        }

        /// <summary>
        /// Scores the stored chain at one item every 0.2 s, then pads to at least 1 s in total
        /// before finishing. Three items take 0.6 s in the loop plus 0.4 s of padding; eight items
        /// take 1.6 s and get no padding. A narrator line is picked only when the chain is at least
        /// the configured minimum, and it fades out over 0.5 s only if one was actually shown.
        /// </summary>
        private IEnumerator ChainReactionSequence()
        {
            m_chainReactionRunning = true;

            HOSNarratorLine narratorLine = null;
            // With combineLowerLines true, lines for this chain length and for any smaller length
            // are all candidates.
            if(m_minItemCountForChainReactionNarrator <= m_itemChain.Count)
            {
                narratorLine = GetNarratorLineFor(m_itemChain.Count, true);
            }

            bool isShowingNarratorLine = SetTopNarratorLineTo(narratorLine);

            // The wheel spins backwards for the whole scoring run and stops before the flags are
            // cleared.
            m_chainReactionWheel.StartSpinningBackwards();

            float minimumWaitTime = 1.0f;
            float perItemWaitTime = 0.2f;

            float actualWaitTime = m_itemChain.Count * perItemWaitTime;
            foreach(ChainedItem chainedItem in m_itemChain)
            {
                chainedItem.chainedPosition.Shutdown();
                m_chainedPositionPool.ReturnToPool(chainedItem.chainedPosition.gameObject);

                AwardItemScore(chainedItem.item, chainedItem.chainedPosition.GetPosition()); // Pass in the chained position here.

                // Magic Increment: Timing
                yield return new WaitForSeconds(perItemWaitTime);
            }

            // Wait until the minimum wait time is reached so that the player can see the result and appeciate it.
            if(actualWaitTime < minimumWaitTime)
            {
                yield return new WaitForSeconds(minimumWaitTime - actualWaitTime);
            }

            if(isShowingNarratorLine)
            {
                TweenAlpha.Begin(m_narratorLineTop.gameObject, 0.5f, 0.0f);
            }

            m_chainReactionWheel.StopSpinningBackwards();

            // The chain and the running flag are cleared before the playing state is told, so
            // anything that callback starts sees an empty chain and open input.
            m_itemChain.Clear();
            m_chainReactionRunning = false;

            m_playingGameState.OnChainReactionFinished(this);
        }

        /// <summary>
        /// The assert checks that this is called in the playing state; the waiting itself runs in a
        /// coroutine.
        /// </summary>
        public void WaitForAllTransitionsToComplete()
        {
            DebugUtils.Assert(m_currentState == m_playingGameState, "WaitingForAllTransitionsToComplete when not in PlayingGameState");
            StartCoroutine(CheckForTransitionCompletion());
        }

        /// <summary>
        /// Waits in order for the chain-reaction gates to clear, for the end-of-round chain
        /// reaction to finish, for the round-over popup to close, and then one more second. The
        /// state is checked again before each call into it, so the playing state is not told if the
        /// state changed while waiting.
        /// </summary>
        private IEnumerator CheckForTransitionCompletion()
        {
            while(NeedToStopChainReactionFromDoingSomething())
            {
                yield return null;
            }

            if(m_currentState == m_playingGameState)
            {
                m_playingGameState.TriggerEndOfRoundChainReaction(this);
            }

            // Wait until chain reaction is finished.
            while(m_chainReactionRunning)
            {
                yield return null;
            }

            // Wait until the popup closes.
            while(m_roundOverPopup != null)
            {
                yield return null;
            }

            yield return new WaitForSeconds(1.0f);

            // Let the state know when transitions are complete.
            if(m_currentState == m_playingGameState)
            {
                m_playingGameState.OnRoundTotallyFinished(this);
            }
        }

        /// <summary>
        /// Scores at the tap point, or at the item for an automatic click.
        /// </summary>
        public void AwardItemScore(I_HOSMediatorState mediatorState, HOSItem item, bool wasAutoClicked)
        {
            AwardItemScore(item, GetWorldMousePositionForeground(item, wasAutoClicked));
        }

        /// <summary>
        /// Adds the click marker, ring and trail, then updates the round score. The trail step may
        /// also send a super-score or time event.
        /// </summary>
        private void AwardItemScore(HOSItem item, Vector3 position)
        {
            AddClickedPosition(item, position);
            AddParticleRing(item, position);
            AddParticleTrail(item, position);

            UpdateRoundScore(item);
        }

        /// <summary>
        /// The combo bar is optional. The round timer is reset and its time label hidden.
        /// </summary>
        public void InitialiseDisplays()
        {
            m_scoreDisplay.Initialise(this);
            if(m_comboBar != null)
            {
                m_comboBar.Initialise(this);
            }
            m_roundTimer.Initialise(this);

            m_roundTimer.Reset(this);
            m_roundTimer.ShowTimeLabel(false);
        }

        /// <summary>
        /// Resets the score display, then redraws it.
        /// </summary>
        public void ResetScoreDisplay(I_HOSMediatorState mediatorState)
        {
            m_scoreDisplay.Reset(this);
            UpdateScoreDisplayState(mediatorState);
        }

        public void UpdateScoreDisplayState(I_HOSMediatorState mediatorState)
        {
            m_scoreDisplay.UpdateVisualState(this);
        }

        public void UpdateRoundScore(I_HOSMediatorState mediatorState, HOSItem item)
        {
            UpdateRoundScore(item);
        }

        /// <summary>
        /// Each score update carries the current combo multiplier and the mode's combo score, which
        /// is 0 in Cascade.
        /// </summary>
        private void UpdateRoundScore(HOSItem item)
        {
            m_scoreDisplay.UpdateRoundScore(this, item, GetComboMultiplier(), GetComboScore());
        }

        /// <summary>
        /// Multiplies the seconds passed in by the mode's bonus per second, so 12 seconds at 50 per
        /// second gives 600. Modes without a case give 0.
        /// </summary>
        public int GetTimeBonus(int increase, I_HOSMediatorState mediatorState)
        {
            return increase * GetTimeRemainingBonusPerSecond();
        }

        public void IncreaseTimeBonus(int increase, I_HOSMediatorState mediatorState)
        {
            m_scoreDisplay.IncreaseTimeBonus(this, increase);
        }

        public void GiveListCompletionReward(HOSItemDisplay itemDisplay, int listCompletionReward)
        {
            m_scoreDisplay.GiveListCompletionReward(this, listCompletionReward);
        }
        #region Round Timer implementation

        /// <summary>
        /// Resets the round timer, then redraws it.
        /// </summary>
        public void ResetRoundTimer(I_HOSMediatorState mediatorState)
        {
            m_roundTimer.Reset(this);
            UpdateRoundTimerState(mediatorState);
        }

        public void UpdateRoundTimerState(I_HOSMediatorState mediatorState)
        {
            m_roundTimer.UpdateVisualState(this);
        }

        public HOSRoundTimer GetRoundTimer()
        {
            return m_roundTimer;
        }

        /// <summary>
        /// The whole-second and fractional reads below both come from the same round timer.
        /// </summary>
        public int GetRoundTimeInt(I_HOSMediatorState mediatorState)
        {
            return m_roundTimer.GetRoundTimeInt(this);
        }

        public float GetRoundTimeFloat(I_HOSMediatorState mediatorState)
        {
            return m_roundTimer.GetRoundTimeFloat(this);
        }

        public void IncreaseRoundTime(I_HOSMediatorState mediatorState, HOSItem item)
        {
            m_roundTimer.IncreaseRoundTime(this, item);
        }

        public void DecreaseRoundTime(I_HOSMediatorState mediatorState, int decrease)
        {
            m_roundTimer.DecreaseRoundTime(this, decrease);
        }

        #endregion

        #region Combo Bar Implementation

        public void IncreaseComboMultiplier(I_HOSMediatorState mediatorState, HOSItem item)
        {
            m_comboBarLogic.IncreaseComboMultiplier(this, item);
        }

        public void DecreaseComboMultiplier(I_HOSMediatorState mediatorState, int decrease)
        {
            m_comboBarLogic.DecreaseComboMultiplier(this, decrease);
        }

        /// <summary>
        /// Redraws the combo bar from the combo logic and the mode's combo time. Skipped when the
        /// mode GUI has no combo bar.
        /// </summary>
        public void UpdateComboBarState()
        {
            if(m_comboBar != null)
            {
                m_comboBar.UpdateVisualState(this, GetComboTimeSeconds(), m_comboBarLogic);
            }
        }

        /// <summary>
        /// Resets the combo logic, then redraws the bar.
        /// </summary>
        public void ResetComboBar()
        {
            m_comboBarLogic.Reset(this);
            UpdateComboBarState();
        }

        #endregion

        #region Item Timer Implementation

        /// <summary>
        /// The item timer calls below do nothing when the mode GUI has no item timer.
        /// </summary>
        public void StartItemTimer(I_HOSMediatorState mediatorState, float timeAmount)
        {
            if(m_itemTimer != null)
            {
                m_itemTimer.StartItemTimer(this, timeAmount);
            }
        }

        public void PauseItemTimer(I_HOSMediatorState mediatorState)
        {
            if(m_itemTimer != null)
            {
                m_itemTimer.PauseItemTimer(this);
            }
        }

        /// <summary>
        /// The display also receives the current chain length.
        /// </summary>
        public void UpdateItemTimerState()
        {
            if(m_itemTimer != null)
            {
                m_itemTimer.UpdateVisualState(this, m_itemChain.Count);
            }
        }

        public void ResetItemTimer()
        {
            if(m_itemTimer != null)
            {
                m_itemTimer.ResetItemTimer(this);
                UpdateItemTimerState();
            }
        }

        #endregion

        /// <summary>
        /// No timer moves during the selection and cascade tutorials or the BankVaultHOS1_Started
        /// tutorial step. In the TrainStation tutorial steps listed below, the round and combo
        /// timers are held, but the item timer still runs when there is one.
        /// </summary>
        public void UpdateTimers(I_HOSMediatorState mediatorState)
        {
            if(TutorialHelper.IsInSelectionModeTutorial() || TutorialHelper.IsInCascadeModeTutorial() || TutorialHelper.GetTutorialState() == SaveGame.TutorialState.BankVaultHOS1_Started)
            {
                return;
            }

            bool updateRoundTimeAlways = true;
            SaveGame.TutorialState tutorialState = TutorialHelper.GetTutorialState();
            if(!(tutorialState == SaveGame.TutorialState.TrainStationHOSFindFirstItem ||
                 tutorialState == SaveGame.TutorialState.TrainStationHOSHintSystem ||
                 tutorialState == SaveGame.TutorialState.TrainStationHOSFindRemainingItemsInfoBox ||
                 (!updateRoundTimeAlways && tutorialState == SaveGame.TutorialState.TrainStationHOSFindRemainingItems)))
            {
                m_roundTimer.UpdateRoundTimer(this);
                m_comboBarLogic.UpdateComboTimer(this);
            }

            if(m_itemTimer != null)
            {
                m_itemTimer.UpdateItemTimer(this);
            }
        }

        public void UpdateHintMeter()
        {
            m_hintMeter.UpdateHintMeter();
        }

        public void EnableZoomAndScroll()
        {
            m_backgroundCameraController.EnableUserInput();
        }

        public void DisableZoomAndScroll()
        {
            m_backgroundCameraController.DisableUserInput();
        }

        public void ResetZoomAndScroll()
        {
            m_backgroundCameraController.ResetZoomingAndScrolling();
        }

        /// <summary>
        /// UI Root's pixel size adjustment, used to scale the minimum collider size.
        /// </summary>
        private float GetPixelScaleMultiplier()
        {
            return m_uiRoot.pixelSizeAdjustment;
        }

        public void ActivateHintSystem()
        {
            m_hintMeter.Activate(this);
        }

        public GameObject GetBackgroundItemsSpawnRoot()
        {
            return m_backgroundItemsSpawnRoot;
        }

        public Vector3 GetHintSystemPosition()
        {
            return m_hintMeter.GetPosition();
        }

        public string GetHintTargetItemName()
        {
            return m_itemDisplayPanel.GetHintTargetItemName();
        }

        public HOSItem GetActiveItemForAutoPlayer()
        {
            return m_itemDisplayPanel.GetActiveItemForAutoPlayer();
        }

        public bool IsInPlayingGameState()
        {
            return m_currentState == m_playingGameState;
        }

        public bool IsInWaitingForRoundStartState()
        {
            return m_currentState == m_waitingForRoundStartState;
        }

        public bool IsInShowingResultsState()
        {
            return m_currentState == m_showingResultsState;
        }

        public void AutoSkipScoringScreen()
        {
            GetGameSummaryScreen().AutoSkipScoringScreen();
        }

        public void DestroyScoringScreen()
        {
            GetGameSummaryScreen().DestroyScoringScreen();
        }

        /// <summary>
        /// Maps a UI-camera world point to the background camera through screen space. The screen
        /// point's z, its depth from the first camera, is reused as the depth for the second
        /// camera.
        /// </summary>
        public Vector3 ConvertPositionFromUICameraToBackgroundCamera(Vector3 position)
        {
            Vector3 wp = m_clickCamera.WorldToScreenPoint(position);
            Vector3 pos = m_backgroundClickCamera.ScreenToWorldPoint(wp);
            return pos;
        }

        /// <summary>
        /// The reverse mapping. Automatic clicks use it because they start from an item in the
        /// background scene.
        /// </summary>
        public Vector3 ConvertPositionFromBackgroundCameraToUICamera(Vector3 position)
        {
            Vector3 wp = m_backgroundClickCamera.WorldToScreenPoint(position);
            Vector3 pos = m_clickCamera.ScreenToWorldPoint(wp);
            return pos;
        }

        /// <summary>
        /// Covers the screen with a trigger that catches misses. The width is 1536 scaled by the
        /// background camera's aspect, so 16:9 gives about 2730.7, stored as 2730 on the widget and
        /// kept fractional on the collider. The centre sits half the height below the widget
        /// origin, so the collider spans from the origin down by its full height, at z 1.
        /// </summary>
        public void AddWrongClickCollider(I_HOSMediatorState mediatorState)
        {
            float currentAspectRatio = m_backgroundClickCamera.aspect;
            float wrongClickWidth = 1536.0f;
            wrongClickWidth = wrongClickWidth * currentAspectRatio;

            float wrongClickHeight = GetGUISettings().ColliderSettings.GetWrongClickColliderHeight();

            m_scrollCameraInvisibleWidget.width = (int)wrongClickWidth;
            m_scrollCameraInvisibleWidget.height = (int)wrongClickHeight;

            BoxCollider boxCollider = m_scrollCameraInvisibleWidget.gameObject.AddComponent<BoxCollider>();
            boxCollider.size = new Vector3(wrongClickWidth, wrongClickHeight, 0.0f); // 0 in the z to ensure no physical 3d world interaction
            boxCollider.center = new Vector3(0.0f, -0.5f * wrongClickHeight, 1.0f);
            boxCollider.isTrigger = true;

            HOSWrongClick wrongClick = m_scrollCameraInvisibleWidget.gameObject.AddComponent<HOSWrongClick>();
            wrongClick.SetMediator(this);
        }

        /// <summary>
        /// Returns the first BoxCollider found on the widget's object.
        /// </summary>
        private BoxCollider FindWrondClickCollider()
        {
            return m_scrollCameraInvisibleWidget.gameObject.GetComponent<BoxCollider>();
        }

        /// <summary>
        /// Removes both components that AddWrongClickCollider added, skipping any that is already
        /// gone.
        /// </summary>
        public void RemoveWrongClickCollider(I_HOSMediatorState mediatorState)
        {
            BoxCollider boxCollider = FindWrondClickCollider();
            if(boxCollider != null)
            {
                Destroy(boxCollider);
                boxCollider = null;
            }

            HOSWrongClick wrongClick = m_scrollCameraInvisibleWidget.gameObject.GetComponent<HOSWrongClick>();
            if(wrongClick != null)
            {
                Destroy(wrongClick);
                wrongClick = null;
            }
        }

        /// <summary>
        /// These overloads ignore their second argument and send the bare event.
        /// </summary>
        public void SendGameEvent(System.Enum eventType, I_HOSMediatorState mediatorState)
        {
            SendGameEvent(eventType);
        }

        public void SendGameEvent(System.Enum eventType, HOSComboBar comboBar)
        {
            SendGameEvent(eventType);
        }

        public void SendGameEvent(System.Enum eventType, HOSRoundTimer roundTimer)
        {
            SendGameEvent(eventType);
        }

        /// <summary>
        /// Sends the event with this component's game object as sender and the value attached.
        /// Before the router is ready, the event is dropped and an error is logged.
        /// </summary>
        public void SendGameEvent(System.Enum eventType, int intParameter)
        {
            if(SingletonManager.IsReady<GameEventRouter>())
            {
                SingletonManager.Get<GameEventRouter>().SendEvent(eventType, this.gameObject, intParameter);
            }
            else
            {
                Logging.LogError(string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
            }
        }

        public void SendGameEvent(System.Enum eventType, float floatParameter)
        {
            if(SingletonManager.IsReady<GameEventRouter>())
            {
                SingletonManager.Get<GameEventRouter>().SendEvent(eventType, this.gameObject, floatParameter);
            }
            else
            {
                Logging.LogError(string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
            }
        }

        /// <summary>
        /// Same readiness rule as above, without a value.
        /// </summary>
        public void SendGameEvent(System.Enum eventType)
        {
            if(SingletonManager.IsReady<GameEventRouter>())
            {
                SingletonManager.Get<GameEventRouter>().SendEvent(eventType, this.gameObject);
            }
            else
            {
                Logging.LogError(string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
            }
        }

        /// <summary>
        /// Sets the sliding flag before asking the panel for the next item, so chain-reaction
        /// clicks wait for it. In chain-reaction mode, a new item fires the new-item event and
        /// turns the wheel by the current combo multiplier. When the panel activates nothing, the
        /// wheel's glows are removed instead.
        /// </summary>
        public void ActivateNextItem(I_HOSMediatorState mediatorState, HOSItem item)
        {
            m_activatingNextItem = true;
            bool doingChainReaction = ShouldUseChainReaction();
            bool wasActivated = m_itemDisplayPanel.ActivateNextItem(this, item, GetGUISettings());

            if(doingChainReaction)
            {
                if(wasActivated)
                {
                    SendGameEvent(ChainReactionEvent.NewItemAppears);
                    m_chainReactionWheel.RotateForward(GetComboMultiplier());
                }
                else
                {
                    m_chainReactionWheel.RemoveGlows();
                }
            }
        }

        private Vector3 GetTargetItemDisplayPosition(HOSItem item)
        {
            return m_itemDisplayPanel.GetTargetItemDisplayPosition(this, item);
        }

        /// <summary>
        /// Reopens chain-reaction input and lets the state react to the finished slide.
        /// </summary>
        public void OnItemDisplayFinishedTransition()
        {
            m_activatingNextItem = false;
            m_currentState.OnItemDisplayFinishedTransition(this);
        }

        /// <summary>
        /// Of the found items, only the toad logo leaves a mark in the save game here.
        /// </summary>
        public void TrackThatItemHasBeenFound(HOSItem item)
        {
            var saveGame = GetSaveGame();

            if(item.IsToadLogo)
            {
                saveGame.SetHasCompletedBlueToadChallenge();
            }
        }

        /// <summary>
        /// Looks up only the current mode's data, using the fixed key "ENG" whatever the active
        /// language is. The other mode fields stay as they were.
        /// </summary>
        private void CacheGameModeData()
        {
            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            string activeLanguageTLA = "ENG";

            switch(currentGameMode)
            {
                case GameMode.Combo:
                    m_comboModeData = m_cachedSettingData.FindComboModeData(activeLanguageTLA);
                    break;

                case GameMode.ChainReaction:
                    m_chainReactionModeData = m_cachedSettingData.FindChainReactionModeData(activeLanguageTLA);
                    break;

                case GameMode.Selection:
                    m_selectionModeData = m_cachedSettingData.FindSelectionModeData(activeLanguageTLA);
                    break;

                case GameMode.Cascade:
                    m_cascadeModeData = m_cachedSettingData.FindCascadeModeData(activeLanguageTLA);
                    break;
            }
        }

        public int GetMaximumUpgradeLevel()
        {
            return GetSettingData().MaximumUpgradeLevel;
        }

        /// <summary>
        /// Places one button for each entry in GameState.CurrentPowerUps, the i-th under
        /// m_powerUpLocators[i], then resets the combo bar.
        /// </summary>
        public void InitialisePowerups()
        {
            GameState gameState = SingletonManager.Get<GameState>();
            for(int i = 0; i < gameState.CurrentPowerUps.Count; ++i)
            {
                HOSPowerUpButton powerUpButton = InstantiatePrefabAtRoot(m_powerUpPrefab, m_powerUpLocators[i]).GetComponent<HOSPowerUpButton>();
                powerUpButton.Initialise(this, gameState.CurrentPowerUps[i].PowerUpType);
            }

            ResetComboBar();
        }

        /// <summary>
        /// Passes -1 as the item count on to the item display panel unchanged.
        /// </summary>
        public void InitialiseItems(bool shouldShuffle, string itemToForceToFirst, string itemToForceToSecond, bool showToadLogo)
        {
            int numberOfItemsToFind = -1;
            InitialiseItems(numberOfItemsToFind, shouldShuffle, itemToForceToFirst, itemToForceToSecond, showToadLogo);
        }

        /// <summary>
        /// Groups every export sprite by unique name, shows one copy per group, logs the visible
        /// count and hands the visible items to the display panel.
        /// </summary>
        private void InitialiseItems(int numberOfItemsToFind, bool shouldShuffle, string itemToForceToFirst, string itemToForceToSecond, bool showToadLogo)
        {
            Dictionary<string, List<HOSItem>> allItemsIncludingDuplicates = new Dictionary<string, List<HOSItem>>();
            FindAllHOSItems(allItemsIncludingDuplicates);

            List<HOSItem> visibleItemsInScene = new List<HOSItem>();
            bool foundToadLogo = false;
            ChooseItemsFromDuplicates(allItemsIncludingDuplicates, visibleItemsInScene, showToadLogo, ref foundToadLogo);

            Logging.LogWarning("HOSMediator: Number of visible items : " + visibleItemsInScene.Count + ", showToadLogo = " + showToadLogo + ", foundToadLogo=" + foundToadLogo);

            InitialiseItemsToFind(visibleItemsInScene, numberOfItemsToFind, shouldShuffle, itemToForceToFirst, itemToForceToSecond);
        }

        /// <summary>
        /// Inactive sprites are included, so hidden duplicates are still grouped and
        /// ChooseItemsFromDuplicates can show them. A missing root or an empty sprite list is
        /// logged and leaves the dictionary as it was.
        /// </summary>
        private void FindAllHOSItems(Dictionary<string, List<HOSItem>> allItemsIncludingDuplicates)
        {
            Transform sceneRootTransform = GetSceneRoot().transform;
            if(sceneRootTransform == null)
            {
                Logging.LogError("Failed to get scene root");
                return;
            }

            Transform exportObjectsTransform = sceneRootTransform.GetNamedChildTransform("export_objects");
            if(exportObjectsTransform == null)
            {
                Logging.LogError("Failed to find 'export_objects' form scene root called " + sceneRootTransform.name);
                return;
            }

            List<UISprite> exportObjectsSprites = new List<UISprite>();
            exportObjectsTransform.gameObject.GetComponentsInChildrenIncludeInactive(exportObjectsSprites);
            if(exportObjectsSprites.Count == 0)
            {
                Logging.LogError("Failed to find any UISprites");
                return;
            }

            foreach(UISprite sprite in exportObjectsSprites)
            {
                MakeSpriteAnItem(sprite);
                AddUniqueItemToDictionary(sprite, allItemsIncludingDuplicates);
            }
        }

        /// <summary>
        /// Adds an HOSItem when the sprite has none and points it at this mediator. A collider is
        /// built only when the sprite has none, so a collider that already exists is kept as it is.
        /// </summary>
        private void MakeSpriteAnItem(UISprite sprite)
        {
            HOSItem hosItem = sprite.gameObject.GetComponent<HOSItem>();
            if(hosItem == null)
            {
                hosItem = sprite.gameObject.AddComponent<HOSItem>();
            }

            hosItem.SetMediator(this);

            // Setup dimensions for collisions.
            float dpi = Screen.dpi;
            // Screen.dpi is 0 when the platform cannot report it, and 96 is used in that case.
            if(dpi == 0)
            {
                dpi = 96.0f;
            }

            // The minimum collider side is one centimetre of pixels times UI Root's adjustment. At
            // 326 dpi that is 326 / 2.54 = 128.3, or about 64.2 with an adjustment of 0.5.
            float pixelsInCentimetre = dpi / 2.54f;
            float collisionResolution = pixelsInCentimetre;

            BoxCollider boxCollider = sprite.gameObject.GetComponent<BoxCollider>();
            if(boxCollider == null)
            {
                HOSGUISettings generalGUISettings = GetGUISettings();

                boxCollider = sprite.gameObject.AddComponent<BoxCollider>();
                float width = sprite.width;
                float height = sprite.height;

                // When export data is present, it replaces the sprite's size and sets the collider
                // centre.
                FastGUISpriteExportData spriteExportData = sprite.gameObject.GetComponent<FastGUISpriteExportData>();
                if(spriteExportData != null)
                {
                    boxCollider.center = new Vector3(spriteExportData.BoxColliderCenterX, spriteExportData.BoxColliderCenterY, 0.0f);
                    width = spriteExportData.BoxColliderWidth;
                    height = spriteExportData.BoxColliderHeight;
                }

                float colliderMultiplier = generalGUISettings.ColliderSettings.GetColliderScaleMultiplier();
                float padding = collisionResolution * GetPixelScaleMultiplier(); // Items should be at least the size of one centimeter. UI Root produces 4 pixels per unit for retina res devices.
                width = width * colliderMultiplier;
                height = height * colliderMultiplier;

                // Each side is scaled by the collider multiplier but is never allowed below the
                // minimum. A 40 by 30 sprite with multiplier 1.2 becomes 48 by 36, and a 64.2
                // minimum lifts that to 64.2 by 64.2. The z size is 0 and the collider is a
                // trigger.
                boxCollider.size = new Vector3(Mathf.Max(padding, width), Mathf.Max(padding, height));
                boxCollider.isTrigger = true;
            }
        }

        /// <summary>
        /// Groups items by GetUniqueName and creates each list on first use; the same component is
        /// never added to a list twice.
        /// </summary>
        private void AddUniqueItemToDictionary(UISprite sprite, Dictionary<string, List<HOSItem>> allItemsIncludingDuplicates)
        {
            // Associate all potential sprites with their name
            HOSItem hosItem = sprite.GetComponent<HOSItem>();
            string uniqueName = hosItem.GetUniqueName();

            List<HOSItem> items = null;
            if(allItemsIncludingDuplicates.ContainsKey(uniqueName))
            {
                items = allItemsIncludingDuplicates[uniqueName];
            }

            if(items == null)
            {
                items = new List<HOSItem>();
                allItemsIncludingDuplicates[uniqueName] = items;
            }

            if(!items.Contains(hosItem))
            {
                items.Add(hosItem);
            }
        }

        /// <summary>
        /// A group of exactly one item named toadlogo, in any letter case, is the toad: it is shown
        /// when showToadLogo is set, hidden otherwise, and reported through foundToadLogo. Every
        /// other group shows one copy chosen from the save game's RoundIteration. With iteration 7
        /// and three copies, 7 % 3 = 1, so copies whose name contains "2" are shown and the rest
        /// are hidden.
        /// </summary>
        private void ChooseItemsFromDuplicates(Dictionary<string, List<HOSItem>> allItemsIncludingDuplicates,
            List<HOSItem> visibleItemsInScene, bool showToadLogo, ref bool foundToadLogo)
        {
            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;

            int roundIteration = saveGame.RoundIteration;
            foreach(KeyValuePair<string, List<HOSItem>> keyValuePair in allItemsIncludingDuplicates)
            {
                List<HOSItem> itemsListForUniqueName = keyValuePair.Value;
                int numberOfDuplicateItems = itemsListForUniqueName.Count;

                if(numberOfDuplicateItems == 1)
                {
                    HOSItem item = itemsListForUniqueName[0];
                    if(string.Compare(item.name, "toadlogo", true) == 0)
                    {
                        item.IsToadLogo = true;
                        foundToadLogo = true;

                        if(showToadLogo)
                        {
                            item.SetState(HOSItem.State.ShownButInactive);
                            visibleItemsInScene.Add(item);
                        }
                        else
                        {
                            item.SetState(HOSItem.State.HiddenAndUnused);
                        }

                        continue;
                    }
                }

                int visibleItemIndex = IndexOfVisibleItem(roundIteration, numberOfDuplicateItems);
                string visibleItemIndexString = (visibleItemIndex + 1).ToString();

                for(int itemIndex = 0; itemIndex < numberOfDuplicateItems; ++itemIndex)
                {
                    // The match is a plain substring test on the GameObject name, so every copy
                    // whose name contains the digit string is shown. A lone non-toad item is shown
                    // only if its name contains 1.
                    if(itemsListForUniqueName[itemIndex].name.Contains(visibleItemIndexString))
                    {
                        itemsListForUniqueName[itemIndex].SetState(HOSItem.State.ShownButInactive);
                        visibleItemsInScene.Add(itemsListForUniqueName[itemIndex]);
                    }
                    else
                    {
                        itemsListForUniqueName[itemIndex].SetState(HOSItem.State.HiddenAndUnused);
                    }
                }
            }
        }

        /// <summary>
        /// The remainder cycles through the copies as RoundIteration grows. The count is at least
        /// one, because a list is only created when an item is added to it.
        /// </summary>
        private int IndexOfVisibleItem(int roundIteration, int numberOfDuplicateItems)
        {
            int visibleItem = roundIteration % numberOfDuplicateItems;
            return visibleItem;
        }

        public void InstantiateTutorialBoxPopup()
        {
            if(m_tutorialBoxPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate tutorial box popup when there still is one!");
            }

            m_tutorialBoxPopup = InstantiatePopupPrefab(m_tutorialBoxPopupPrefab);
        }

        public void DestroyTutorialBoxPopup()
        {
            if(m_tutorialBoxPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy tutorial box popup when there isn't one!");
            }

            Destroy(m_tutorialBoxPopup);
            m_tutorialBoxPopup = null;
        }

        public HOSTutorialBoxPopup GetTutorialBoxPopup()
        {
            if(m_tutorialBoxPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to get tutorial box popup when there isn't one!");
                return null;
            }

            return m_tutorialBoxPopup.GetComponent<HOSTutorialBoxPopup>();
        }

        /// <summary>
        /// Creating the arrow also sends GreenArrowAppeared.
        /// </summary>
        public void InstantiateTutorialArrowPopup()
        {
            if(m_tutorialArrowPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate tutorial arrow popup when there still is one!");
            }

            m_tutorialArrowPopup = InstantiatePopupPrefab(m_tutorialArrowPopupPrefab);
            SendGameEvent(TutorialGameEvent.GreenArrowAppeared);
        }

        public void DestroyTutorialArrowPopup()
        {
            if(m_tutorialArrowPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy tutorial arrow popup when there isn't one!");
            }

            Destroy(m_tutorialArrowPopup);
            m_tutorialArrowPopup = null;
        }

        public HOSTutorialArrowPopup GetTutorialArrowPopup()
        {
            if(m_tutorialArrowPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to get tutorial arrow popup when there isn't one!");
                return null;
            }

            return m_tutorialArrowPopup.GetComponent<HOSTutorialArrowPopup>();
        }

        public Vector3 GetItemPosition(string itemName)
        {
            return m_itemDisplayPanel.GetItemPosition(itemName);
        }

        /// <summary>
        /// Hint clicks reach only the playing state.
        /// </summary>
        public void OnHintSystemClicked()
        {
            if(m_currentState == m_playingGameState)
            {
                m_playingGameState.OnHintSystemClicked(this);
            }
        }

        private SettingData GetSettingData()
        {
            return m_cachedSettingData;
        }

        /// <summary>
        /// Also fills the current mode's data, which is why Start runs it early.
        /// </summary>
        private void CacheSettingData()
        {
            m_cachedSettingData = SingletonManager.Get<SettingData>();
            CacheGameModeData();
        }

        #region Game mode specific parameters
        /// <summary>
        /// Picks a base limit by mode. In Combo, the train station tutorial limit wins during
        /// TrainStationHOSStarted unless the value is for the anticipation popup. Next come
        /// balancing data when active, then mode data at the maximum upgrade level for friend or
        /// character challenges, and otherwise mode data at the location's upgrade level. A border
        /// point challenge then replaces the base, and active extra time adds on top: 60 s plus 15
        /// s gives 75.
        /// </summary>
        public float GetRoundTimeLimitSeconds(bool isRoundAnticipationPopup, bool isTelemetryCall, bool challengeWasPassed)
        {
            SaveGame.TutorialState tutorialState = TutorialHelper.GetTutorialState();

            int roundTimeLimitSeconds = 0;
            bool isChallengeRound = ChallengeHelper.IsAttemptingFriendChallenge() || ChallengeHelper.IsAttemptingCharacterChallenge();

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.Combo:
                    if(tutorialState == SaveGame.TutorialState.TrainStationHOSStarted && !isRoundAnticipationPopup)
                    {
                        roundTimeLimitSeconds = GetSettingData().GetTrainStationTutorialTimeLimit();
                    }
                    else if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        roundTimeLimitSeconds = m_gameBalancingHelper.ComboBalancingHelperData.RoundTimeLimitSeconds5;
                    }
                    else if(isChallengeRound)
                    {
                        roundTimeLimitSeconds = m_comboModeData.GetRoundTimeLimitSeconds(GetMaximumUpgradeLevel());
                    }
                    else
                    {
                        roundTimeLimitSeconds = m_comboModeData.GetRoundTimeLimitSeconds(LocationHelper.GetCurrentLocationUpgradeLevel());
                    }
                    break;
                case GameMode.ChainReaction:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        roundTimeLimitSeconds = m_gameBalancingHelper.ChainReactionBalancingHelperData.RoundTimeLimitSeconds5;
                    }
                    else if(isChallengeRound)
                    {
                        roundTimeLimitSeconds = m_chainReactionModeData.GetRoundTimeLimitSeconds(GetMaximumUpgradeLevel());
                    }
                    else
                    {
                        roundTimeLimitSeconds = m_chainReactionModeData.GetRoundTimeLimitSeconds(LocationHelper.GetCurrentLocationUpgradeLevel());
                    }
                    break;
                case GameMode.Selection:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        roundTimeLimitSeconds = m_gameBalancingHelper.SelectionBalancingHelperData.RoundTimeLimitSeconds5;
                    }
                    else if(isChallengeRound)
                    {
                        roundTimeLimitSeconds = m_selectionModeData.GetRoundTimeLimitSeconds(GetMaximumUpgradeLevel());
                    }
                    else
                    {
                        roundTimeLimitSeconds = m_selectionModeData.GetRoundTimeLimitSeconds(LocationHelper.GetCurrentLocationUpgradeLevel());
                    }
                    break;
                case GameMode.Cascade:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        roundTimeLimitSeconds = m_gameBalancingHelper.CascadeBalancingHelperData.RoundTimeLimitSeconds5;
                    }
                    else if(isChallengeRound)
                    {
                        roundTimeLimitSeconds = m_cascadeModeData.GetRoundTimeLimitSeconds(GetMaximumUpgradeLevel());
                    }
                    else
                    {
                        roundTimeLimitSeconds = m_cascadeModeData.GetRoundTimeLimitSeconds(LocationHelper.GetCurrentLocationUpgradeLevel());
                    }
                    break;
            }

            // This override replaces every earlier choice, the tutorial limit included, and is
            // applied before the extra time.
            if(ChallengeHelper.IsAttemptingBorderPointChallenge())
            {
                roundTimeLimitSeconds = BorderPointHelper.GetBorderPointChallengeTimeLimit(isTelemetryCall, challengeWasPassed);
            }

            if(m_powerUps.IsExtraTimeActive())
            {
                roundTimeLimitSeconds += m_powerUps.GetExtraTimeInSeconds();
            }

            return roundTimeLimitSeconds;
        }

        /// <summary>
        /// The toad logo, when given, scores nothing and has combo boost 1. Combo and ChainReaction
        /// give each item the mode's base score and combo boost 1. Selection and Cascade hand off
        /// to their own assigners.
        /// </summary>
        public void InitialiseItemScores(List<HOSItem> items, HOSItem toadLogoItem)
        {
            if(toadLogoItem != null)
            {
                toadLogoItem.SetBaseScore(0, HOSItem.ScoreType.Score);
                toadLogoItem.SetComboBoost(1);
                toadLogoItem.SetTimeBoost(0);
            }

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.Combo:
                    foreach(HOSItem item in items)
                    {
                        if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                        {
                            item.SetBaseScore(m_gameBalancingHelper.ComboBalancingHelperData.BaseScore, HOSItem.ScoreType.Score);
                        }
                        else
                        {
                            item.SetBaseScore(m_comboModeData.BaseScore, HOSItem.ScoreType.Score);
                        }
                        item.SetComboBoost(1);
                        item.SetTimeBoost(0);
                    }
                    return;
                case GameMode.ChainReaction:
                    foreach(HOSItem item in items)
                    {
                        if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                        {
                            item.SetBaseScore(m_gameBalancingHelper.ChainReactionBalancingHelperData.BaseScore, HOSItem.ScoreType.Score);
                        }
                        else
                        {
                            item.SetBaseScore(m_chainReactionModeData.BaseScore, HOSItem.ScoreType.Score);
                        }
                        item.SetComboBoost(1);
                        item.SetTimeBoost(0);
                    }
                    return;
                case GameMode.Selection:
                    InitialiseItemScoresForSelectionMode(items);
                    return;
                case GameMode.Cascade:
                    InitialiseItemScoresForCascadeMode(items);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// One stored chain link: the item, and the marker shown where it was chained.
        /// </summary>
        private class ChainedItem
        {
            public HOSItem item;
            public HOSChainedPosition chainedPosition;
        }

        /// <summary>
        /// Gives each string a random GUID the first time it is compared and orders strings by
        /// those GUIDs. Sorting with one instance therefore yields a random but consistent order.
        /// Equal strings share one key, which is why ShuffleItemStrings makes them unique first.
        /// </summary>
        class RandomShuffleString : IComparer<string>
        {
            private readonly Dictionary<string, System.Guid> m_tempKeys = new Dictionary<string, System.Guid>();

            public int Compare(string left, string right)
            {
                if(!m_tempKeys.ContainsKey(left))
                {
                    m_tempKeys.Add(left, NetworkHelper.NewGuid());
                }

                System.Guid leftKey = m_tempKeys[left];

                if(!m_tempKeys.ContainsKey(right))
                {
                    m_tempKeys.Add(right, NetworkHelper.NewGuid());
                }

                System.Guid rightKey = m_tempKeys[right];

                return leftKey.CompareTo(rightKey);
            }
        }

        /// <summary>
        /// Appends each entry's index so every string is distinct for RandomShuffleString, sorts,
        /// then strips the suffix by matching type names. Big Score and Super Score are checked
        /// before Score because both contain it, so "Big Score4" turns back into "Big Score", not
        /// "Score". An entry that matches no name keeps its suffix.
        /// </summary>
        private void ShuffleItemStrings(ref List<string> randomItemList)
        {
            int totalRandomItems = randomItemList.Count;

            for(int i = 0; i < totalRandomItems; ++i)
            {
                randomItemList[i] = randomItemList[i] + i;
            }

            RandomShuffleString randomShuffleString = new RandomShuffleString();
            randomItemList.Sort(randomShuffleString);

            for(int i = 0; i < totalRandomItems; ++i)
            {
                if(randomItemList[i].Contains("Big Score"))
                {
                    randomItemList[i] = "Big Score";
                }
                else if(randomItemList[i].Contains("Super Score"))
                {
                    randomItemList[i] = "Super Score";
                }
                else if(randomItemList[i].Contains("Multiplier"))
                {
                    randomItemList[i] = "Multiplier";
                }
                else if(randomItemList[i].Contains("Premium Currency"))
                {
                    randomItemList[i] = "Premium Currency";
                }
                else if(randomItemList[i].Contains("Score"))
                {
                    randomItemList[i] = "Score";
                }
                else if(randomItemList[i].Contains("Time"))
                {
                    randomItemList[i] = "Time";
                }
            }
        }

        /// <summary>
        /// Builds cumulative bounds in the order Score, Multiplier, Big Score, Time, divides them
        /// by the total, and fills the list in blocks before shuffling. With weights 5, 2, 2, 1 and
        /// 10 items, the bounds 0.5, 0.7, 0.9 give thresholds 5, 7 and 9: five Score, two
        /// Multiplier, two Big Score and one Time. Truncation to int puts any rounding remainder
        /// into Time.
        /// </summary>
        private List<string> InitialiseRandomItemListForSelectionMode(int totalRandomItems)
        {
            float scoreProbability = m_selectionModeData.ScoreProbability;
            float comboProbability = scoreProbability + m_selectionModeData.ComboProbability;
            float bigScoreProbability = comboProbability + m_selectionModeData.BigScoreProbability;
            float timeProbability = bigScoreProbability + m_selectionModeData.TimeProbability;

            // When balancing data is active, it replaces every weight.
            if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
            {
                scoreProbability = m_gameBalancingHelper.SelectionBalancingHelperData.ScoreProbability;
                comboProbability = scoreProbability + m_gameBalancingHelper.SelectionBalancingHelperData.ComboProbability;
                bigScoreProbability = comboProbability + m_gameBalancingHelper.SelectionBalancingHelperData.BigScoreProbability;
                timeProbability = bigScoreProbability + m_gameBalancingHelper.SelectionBalancingHelperData.TimeProbability;
            }

            scoreProbability = scoreProbability / timeProbability;
            comboProbability = comboProbability / timeProbability;
            bigScoreProbability = bigScoreProbability / timeProbability;
            timeProbability = timeProbability / timeProbability;

            DebugUtils.Assert(Mathf.Abs(timeProbability - 1.0f) < 0.01f, "Selection Mode thresholds don't add up to 100%");
            int scoreThreshold = (int)(totalRandomItems * scoreProbability);
            int comboThreshold = (int)(totalRandomItems * comboProbability);
            int bigScoreThreshold = (int)(totalRandomItems * bigScoreProbability);

            List<string> randomItemList = new List<string>();

            for(int i = 0; i < totalRandomItems; ++i)
            {
                if(i < scoreThreshold)
                {
                    randomItemList.Add("Score");
                }
                else if(i < comboThreshold)
                {
                    randomItemList.Add("Multiplier");
                }
                else if(i < bigScoreThreshold)
                {
                    randomItemList.Add("Big Score");
                }
                else
                {
                    randomItemList.Add("Time");
                }
            }

            ShuffleItemStrings(ref randomItemList);

            return randomItemList;
        }

        /// <summary>
        /// The first four items get the four fixed types from mode data. Every later item takes the
        /// shuffled list entry at its index minus four, so with 10 items the list holds six entries
        /// for items 4 to 9.
        /// </summary>
        private void InitialiseItemScoresForSelectionMode(List<HOSItem> items)
        {
            int totalItems = items.Count;
            DebugUtils.Assert(totalItems >= 4, "Expecting there to be at least 4 items in selection mode!");
            int totalRandomItems = totalItems - 4; //4 because 1 for each specific in the ini, and the rest random

            // Convert to string so that we can shuffle and then convert back to actual item types
            // This is a fairly format way of cloning the behaviour of HOSItem
            List<string> randomItemList = InitialiseRandomItemListForSelectionMode(totalRandomItems);

            int itemCounter = 0;
            foreach(HOSItem item in items)
            {
                switch(itemCounter)
                {
                    case 0:
                        InitialiseItemForSelectionMode(item, m_selectionModeData.ItemTypeToFind1);
                        break;
                    case 1:
                        InitialiseItemForSelectionMode(item, m_selectionModeData.ItemTypeToFind2);
                        break;
                    case 2:
                        InitialiseItemForSelectionMode(item, m_selectionModeData.ItemTypeToFind3);
                        break;
                    case 3:
                        InitialiseItemForSelectionMode(item, m_selectionModeData.ItemTypeToFind4);
                        break;
                    default:
                        InitialiseItemForSelectionMode(item, randomItemList[itemCounter - 4]);
                        break;
                }
                ++itemCounter;
            }
        }

        /// <summary>
        /// Score and Big Score use balancing data when it is active and set their ScoreType.
        /// Multiplier gives only combo boost 1, and Time gives only the awarded seconds. Any other
        /// string, such as one still carrying an index suffix, falls through to a random pick.
        /// </summary>
        public void InitialiseItemForSelectionMode(HOSItem item, string itemType)
        {
            switch(itemType)
            {
                case "Multiplier":
                    item.SetBaseScore(0, HOSItem.ScoreType.NotScoreItem);
                    item.SetComboBoost(1);
                    item.SetTimeBoost(0);
                    break;
                case "Big Score":
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        item.SetBaseScore(m_gameBalancingHelper.SelectionBalancingHelperData.BigScore, HOSItem.ScoreType.BigScore);
                    }
                    else
                    {
                        item.SetBaseScore(m_selectionModeData.BigScore, HOSItem.ScoreType.BigScore);
                    }
                    item.SetComboBoost(0);
                    item.SetTimeBoost(0);
                    break;
                case "Score":
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        item.SetBaseScore(m_gameBalancingHelper.SelectionBalancingHelperData.BaseScore, HOSItem.ScoreType.Score);
                    }
                    else
                    {
                        item.SetBaseScore(m_selectionModeData.BaseScore, HOSItem.ScoreType.Score);
                    }
                    item.SetComboBoost(0);
                    item.SetTimeBoost(0);
                    break;
                case "Time":
                    item.SetBaseScore(0, HOSItem.ScoreType.NotScoreItem);
                    item.SetComboBoost(0);
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        item.SetTimeBoost(m_gameBalancingHelper.SelectionBalancingHelperData.TimeItemAwardedSeconds);
                    }
                    else
                    {
                        item.SetTimeBoost(m_selectionModeData.TimeItemAwardedSeconds);
                    }
                    break;
                default:
                    InitialiseItemForSelectionModeRandomly(item);
                    break;
            }
        }

        /// <summary>
        /// Unlike the list builder, this uses the order Score, Big Score, Time, Multiplier. With
        /// weights of 5 score, 2 big, 1 time and 2 combo, the bounds are 0.5, 0.7, 0.8 and 1.0, so
        /// a draw of 0.75 gives Time and any draw from 0.8 up gives Multiplier.
        /// </summary>
        private void InitialiseItemForSelectionModeRandomly(HOSItem item)
        {
            float scoreProbability = m_selectionModeData.ScoreProbability;
            float bigScoreProbability = scoreProbability + m_selectionModeData.BigScoreProbability;
            float timeProbability = bigScoreProbability + m_selectionModeData.TimeProbability;
            float comboProbability = timeProbability + m_selectionModeData.ComboProbability;

            if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
            {
                scoreProbability = m_gameBalancingHelper.SelectionBalancingHelperData.ScoreProbability;
                bigScoreProbability = scoreProbability + m_gameBalancingHelper.SelectionBalancingHelperData.BigScoreProbability;
                timeProbability = bigScoreProbability + m_gameBalancingHelper.SelectionBalancingHelperData.TimeProbability;
                comboProbability = timeProbability + m_gameBalancingHelper.SelectionBalancingHelperData.ComboProbability;
            }

            scoreProbability = scoreProbability / comboProbability;
            bigScoreProbability = bigScoreProbability / comboProbability;
            timeProbability = timeProbability / comboProbability;
            comboProbability = comboProbability / comboProbability;

            DebugUtils.Assert(Mathf.Abs(comboProbability - 1.0f) < 0.01f, "Selection Mode thresholds don't add up to 100%");
            
            // Unity's float Random.Range includes both ends, so a draw of exactly 1.0 lands in the
            // last case.
            float randomValue = Random.Range(0.0f, 1.0f);
            if(randomValue < scoreProbability)
            {
                InitialiseItemForSelectionMode(item, "Score");
            }
            else if(randomValue < bigScoreProbability)
            {
                InitialiseItemForSelectionMode(item, "Big Score");
            }
            else if(randomValue < timeProbability)
            {
                InitialiseItemForSelectionMode(item, "Time");
            }
            else
            {
                InitialiseItemForSelectionMode(item, "Multiplier");
            }
        }

        /// <summary>
        /// Uses the same block-and-shuffle scheme with five kinds, in the order Score, Big Score,
        /// Time, Super Score, Premium Currency. The truncation remainder goes to Premium Currency.
        /// While the time-for-score power-up is active, the Time block is filled with the
        /// power-up's replacement type instead.
        /// </summary>
        private List<string> InitialiseRandomItemListForCascadeMode(int totalRandomItems)
        {
            float scoreProbability = m_cascadeModeData.ScoreProbability;
            float bigScoreProbability = scoreProbability + m_cascadeModeData.BigScoreProbability;
            float timeProbability = bigScoreProbability + m_cascadeModeData.TimeProbability;
            float superScoreProbability = timeProbability + m_cascadeModeData.SuperScoreProbability;
            float premiumCurrencyProbability = superScoreProbability + m_cascadeModeData.PremiumCurrencyProbability;

            if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
            {
                scoreProbability = m_gameBalancingHelper.CascadeBalancingHelperData.ScoreProbability;
                bigScoreProbability = scoreProbability + m_gameBalancingHelper.CascadeBalancingHelperData.BigScoreProbability;
                timeProbability = bigScoreProbability + m_gameBalancingHelper.CascadeBalancingHelperData.TimeProbability;
                superScoreProbability = timeProbability + m_gameBalancingHelper.CascadeBalancingHelperData.SuperScoreProbability;
                premiumCurrencyProbability = superScoreProbability + m_gameBalancingHelper.CascadeBalancingHelperData.PremiumCurrencyProbability;
            }

            scoreProbability = scoreProbability / premiumCurrencyProbability;
            bigScoreProbability = bigScoreProbability / premiumCurrencyProbability;
            timeProbability = timeProbability / premiumCurrencyProbability;
            superScoreProbability = superScoreProbability / premiumCurrencyProbability;
            premiumCurrencyProbability = premiumCurrencyProbability / premiumCurrencyProbability;

            DebugUtils.Assert(Mathf.Abs(premiumCurrencyProbability - 1.0f) < 0.01f, "Cascade Mode thresholds don't add up to 100%");
            int scoreThreshold = (int)(totalRandomItems * scoreProbability);
            int bigScoreThreshold = (int)(totalRandomItems * bigScoreProbability);
            int timeThreshold = (int)(totalRandomItems * timeProbability);
            int superScoreThreshold = (int)(totalRandomItems * superScoreProbability);

            List<string> randomItemList = new List<string>();

            for(int i = 0; i < totalRandomItems; ++i)
            {
                if(i < scoreThreshold)
                {
                    randomItemList.Add("Score");
                }
                else if(i < bigScoreThreshold)
                {
                    randomItemList.Add("Big Score");
                }
                else if(i < timeThreshold)
                {
                    if(m_powerUps.IsTimeForScoreActive())
                    {
                        randomItemList.Add(m_powerUps.GetReplacementType());
                    }
                    else
                    {
                        randomItemList.Add("Time");
                    }
                }
                else if(i < superScoreThreshold)
                {
                    randomItemList.Add("Super Score");
                }
                else
                {
                    randomItemList.Add("Premium Currency");
                }
            }

            ShuffleItemStrings(ref randomItemList);

            return randomItemList;
        }

        /// <summary>
        /// Items come in groups of three that cycle Score, Big Score, then random. With 18 items,
        /// totalHiddenObjects is (18 / 9) * 3 = 6: items 0-2 are Score, 3-5 Big Score, 6-8 random,
        /// 9-11 Score, 12-14 Big Score and 15-17 random. That uses all six random entries, which
        /// the final assert checks.
        /// </summary>
        private void InitialiseItemScoresForCascadeMode(List<HOSItem> items)
        {
            int totalItems = items.Count;
            DebugUtils.Assert(totalItems >= 3, "Expecting there to be at least 3 items in cascade mode!");

            int totalHiddenObjects = (totalItems / 9) * 3; // Based upon the 3x3 grid of a single list, and there are 3 list displayed, meaning 9 items, find out how many objects can have random values
            List<string> randomItemList = InitialiseRandomItemListForCascadeMode(totalHiddenObjects);
            int randomItemCounter = 0;

            int itemCounter = 0;
            int positionInList = 0;
            int specificCascadeItem = 0;

            foreach(HOSItem item in items)
            {
                if(specificCascadeItem == 0)
                {
                    InitialiseItemForCascadeMode(item, "Score");
                }
                else if(specificCascadeItem == 1)
                {
                    InitialiseItemForCascadeMode(item, "Big Score");
                }
                else
                {
                    InitialiseItemForCascadeMode(item, randomItemList[randomItemCounter]);
                    ++randomItemCounter;
                }

                ++positionInList;
                if(positionInList == 3)
                {
                    positionInList = 0;
                    ++specificCascadeItem;

                    if(specificCascadeItem == 3)
                    {
                        specificCascadeItem = 0;
                    }
                }

                ++itemCounter;
            }

            DebugUtils.Assert(randomItemCounter == totalHiddenObjects, "There was a miscalculation on the number of random items needed in Cascade mode!");
        }

        /// <summary>
        /// Premium currency takes its amount from mode data only, while Super Score, Big Score,
        /// Score and Time follow balancing data when it is active. None of these kinds boosts the
        /// combo. Unknown strings fall through to a random pick.
        /// </summary>
        public void InitialiseItemForCascadeMode(HOSItem item, string itemType)
        {
            switch(itemType)
            {
                case "Premium Currency":
                    item.SetBaseScore(m_cascadeModeData.PremiumCurrencyAmountAwarded, HOSItem.ScoreType.PremiumCurrency);
                    item.SetComboBoost(0);
                    item.SetTimeBoost(0);
                    break;
                case "Super Score":
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        item.SetBaseScore(m_gameBalancingHelper.CascadeBalancingHelperData.SuperScore, HOSItem.ScoreType.SuperScore);
                    }
                    else
                    {
                        item.SetBaseScore(m_cascadeModeData.SuperScore, HOSItem.ScoreType.SuperScore);
                    }
                    item.SetComboBoost(0);
                    item.SetTimeBoost(0);
                    break;
                case "Big Score":
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        item.SetBaseScore(m_gameBalancingHelper.CascadeBalancingHelperData.BigScore, HOSItem.ScoreType.BigScore);
                    }
                    else
                    {
                        item.SetBaseScore(m_cascadeModeData.BigScore, HOSItem.ScoreType.BigScore);
                    }
                    item.SetComboBoost(0);
                    item.SetTimeBoost(0);
                    break;
                case "Score":
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        item.SetBaseScore(m_gameBalancingHelper.CascadeBalancingHelperData.BaseScore, HOSItem.ScoreType.Score);
                    }
                    else
                    {
                        item.SetBaseScore(m_cascadeModeData.BaseScore, HOSItem.ScoreType.Score);
                    }
                    item.SetComboBoost(0);
                    item.SetTimeBoost(0);
                    break;
                case "Time":
                    item.SetBaseScore(0, HOSItem.ScoreType.NotScoreItem);
                    item.SetComboBoost(0);
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        item.SetTimeBoost(m_gameBalancingHelper.CascadeBalancingHelperData.TimeItemAwardedSeconds);
                    }
                    else
                    {
                        item.SetTimeBoost(m_cascadeModeData.TimeItemAwardedSeconds);
                    }
                    break;
                default:
                    InitialiseItemForCascadeModeRandomly(item);
                    break;
            }
        }

        /// <summary>
        /// Draws once against the same five cumulative bounds as the list builder. A Time draw
        /// becomes the power-up's replacement type while time-for-score is active.
        /// </summary>
        private void InitialiseItemForCascadeModeRandomly(HOSItem item)
        {
            float scoreProbability = m_cascadeModeData.ScoreProbability;
            float bigScoreProbability = scoreProbability + m_cascadeModeData.BigScoreProbability;
            float timeProbability = bigScoreProbability + m_cascadeModeData.TimeProbability;
            float superScoreProbability = timeProbability + m_cascadeModeData.SuperScoreProbability;
            float premiumCurrencyProbability = superScoreProbability + m_cascadeModeData.PremiumCurrencyProbability;

            if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
            {
                scoreProbability = m_gameBalancingHelper.CascadeBalancingHelperData.ScoreProbability;
                bigScoreProbability = scoreProbability + m_gameBalancingHelper.CascadeBalancingHelperData.BigScoreProbability;
                timeProbability = bigScoreProbability + m_gameBalancingHelper.CascadeBalancingHelperData.TimeProbability;
                superScoreProbability = timeProbability + m_gameBalancingHelper.CascadeBalancingHelperData.SuperScoreProbability;
                premiumCurrencyProbability = superScoreProbability + m_gameBalancingHelper.CascadeBalancingHelperData.PremiumCurrencyProbability;
            }

            scoreProbability = scoreProbability / premiumCurrencyProbability;
            bigScoreProbability = bigScoreProbability / premiumCurrencyProbability;
            timeProbability = timeProbability / premiumCurrencyProbability;
            superScoreProbability = superScoreProbability / premiumCurrencyProbability;
            premiumCurrencyProbability = premiumCurrencyProbability / premiumCurrencyProbability;

            DebugUtils.Assert(Mathf.Abs(premiumCurrencyProbability - 1.0f) < 0.01f, "Cascade Mode thresholds don't add up to 100%");

            float randomValue = Random.Range(0.0f, 1.0f);
            if(randomValue < scoreProbability)
            {
                InitialiseItemForCascadeMode(item, "Score");
            }
            else if(randomValue < bigScoreProbability)
            {
                InitialiseItemForCascadeMode(item, "Big Score");
            }
            else if(randomValue < timeProbability)
            {
                if(m_powerUps.IsTimeForScoreActive())
                {
                    InitialiseItemForCascadeMode(item, m_powerUps.GetReplacementType());
                }
                else
                {
                    InitialiseItemForCascadeMode(item, "Time");
                }
            }
            else if(randomValue < superScoreProbability)
            {
                InitialiseItemForCascadeMode(item, "Super Score");
            }
            else
            {
                InitialiseItemForCascadeMode(item, "Premium Currency");
            }
        }

        /// <summary>
        /// The combo score passed with each score update; Cascade has none.
        /// </summary>
        public int GetComboScore()
        {
            int comboScore = 0;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.Combo:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        comboScore = m_gameBalancingHelper.ComboBalancingHelperData.ComboScore;
                    }
                    else
                    {
                        comboScore = m_comboModeData.ComboScore;
                    }
                    break;
                case GameMode.ChainReaction:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        comboScore = m_gameBalancingHelper.ChainReactionBalancingHelperData.ComboScore;
                    }
                    else
                    {
                        comboScore = m_chainReactionModeData.ComboScore;
                    }
                    break;
                case GameMode.Selection:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        comboScore = m_gameBalancingHelper.SelectionBalancingHelperData.ComboScore;
                    }
                    else
                    {
                        comboScore = m_selectionModeData.ComboScore;
                    }
                    break;
                case GameMode.Cascade:
                    comboScore = 0;
                    break;
            }

            return comboScore;
        }

        /// <summary>
        /// In Combo, an active boost power-up returns its limit at once; otherwise balancing or
        /// mode data is used. ChainReaction and Selection use 9999, and Cascade 0.
        /// </summary>
        public int GetComboLimit()
        {
            int comboLimit = 0;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.Combo:
                    if(m_powerUps.IsBoostedActive())
                    {
                        return m_powerUps.GetBoostedComboLimit();
                    }
                    else if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        comboLimit = m_gameBalancingHelper.ComboBalancingHelperData.ComboLimit;
                    }
                    else
                    {
                        comboLimit = m_comboModeData.ComboLimit;
                    }
                    break;
                case GameMode.ChainReaction:
                    comboLimit = 9999;
                    break;
                case GameMode.Selection:
                    comboLimit = 9999;
                    break;
                case GameMode.Cascade:
                    comboLimit = 0;
                    break;
            }

            return comboLimit;
        }

        /// <summary>
        /// Only Combo runs the combo timer.
        /// </summary>
        public bool ShouldUseComboTimer()
        {
            bool shouldUseComboTimer = false;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.Combo:
                    shouldUseComboTimer = true;
                    break;
            }

            return shouldUseComboTimer;
        }

        /// <summary>
        /// Read from data as whole seconds and returned as a float; 0 outside Combo.
        /// </summary>
        public float GetComboTimeSeconds()
        {
            int comboTimeSeconds = 0;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.Combo:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        comboTimeSeconds = m_gameBalancingHelper.ComboBalancingHelperData.ComboTimeSeconds;
                    }
                    else
                    {
                        comboTimeSeconds = m_comboModeData.ComboTimeSeconds;
                    }
                    break;
            }

            return comboTimeSeconds;
        }

        /// <summary>
        /// Only ChainReaction has an item timer.
        /// </summary>
        public bool ShouldUseItemTimer()
        {
            bool shouldUseItemTimer = false;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.ChainReaction:
                    shouldUseItemTimer = true;
                    break;
            }

            return shouldUseItemTimer;
        }

        /// <summary>
        /// Time for the first item in ChainReaction; 0 in every other mode.
        /// </summary>
        public int GetFirstItemTimeSeconds()
        {
            int firstItemTimeSeconds = 0;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.ChainReaction:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        firstItemTimeSeconds = m_gameBalancingHelper.ChainReactionBalancingHelperData.FirstItemTimeSeconds;
                    }
                    else
                    {
                        firstItemTimeSeconds = m_chainReactionModeData.FirstItemTimeSeconds;
                    }
                    break;
            }

            return firstItemTimeSeconds;
        }

        /// <summary>
        /// The item time drop in seconds for ChainReaction; 0 in every other mode.
        /// </summary>
        public float GetItemTimeDropSeconds()
        {
            float itemTimeDropSeconds = 0.0f;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.ChainReaction:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        itemTimeDropSeconds = m_gameBalancingHelper.ChainReactionBalancingHelperData.ItemTimeDropSeconds;
                    }
                    else
                    {
                        itemTimeDropSeconds = m_chainReactionModeData.ItemTimeDropSeconds;
                    }
                    break;
            }

            return itemTimeDropSeconds;
        }

        /// <summary>
        /// A fixed value of 2 seconds, whatever the mode.
        /// </summary>
        public float GetMinimumItemTime()
        {
            return 2.0f;
        }

        public bool ShouldUseChainReaction()
        {
            bool shouldUseChainReaction = false;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.ChainReaction:
                    shouldUseChainReaction = true;
                    break;
            }

            return shouldUseChainReaction;
        }

        /// <summary>
        /// The per-mode bonus per remaining second used by GetTimeBonus. Unlike the wrong-click
        /// penalty below, balancing data can override it.
        /// </summary>
        private int GetTimeRemainingBonusPerSecond()
        {
            int timeRemainingBonusPerSecond = 0;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.Combo:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        timeRemainingBonusPerSecond = m_gameBalancingHelper.ComboBalancingHelperData.TimeRemainingBonusPerSecond;
                    }
                    else
                    {
                        timeRemainingBonusPerSecond = m_comboModeData.TimeRemainingBonusPerSecond;
                    }
                    break;
                case GameMode.ChainReaction:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        timeRemainingBonusPerSecond = m_gameBalancingHelper.ChainReactionBalancingHelperData.TimeRemainingBonusPerSecond;
                    }
                    else
                    {
                        timeRemainingBonusPerSecond = m_chainReactionModeData.TimeRemainingBonusPerSecond;
                    }
                    break;
                case GameMode.Selection:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        timeRemainingBonusPerSecond = m_gameBalancingHelper.SelectionBalancingHelperData.TimeRemainingBonusPerSecond;
                    }
                    else
                    {
                        timeRemainingBonusPerSecond = m_selectionModeData.TimeRemainingBonusPerSecond;
                    }
                    break;
                case GameMode.Cascade:
                    if(m_gameBalancingHelper != null && m_gameBalancingHelper.ShouldUseGameBalancingData())
                    {
                        timeRemainingBonusPerSecond = m_gameBalancingHelper.CascadeBalancingHelperData.TimeRemainingBonusPerSecond;
                    }
                    else
                    {
                        timeRemainingBonusPerSecond = m_cascadeModeData.TimeRemainingBonusPerSecond;
                    }
                    break;
            }

            return timeRemainingBonusPerSecond;
        }

        /// <summary>
        /// Combo and Selection keep the default of 4; ChainReaction has 1 and Cascade 3.
        /// </summary>
        public int GetMaxActiveItems()
        {
            int maxActiveItems = 4;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.ChainReaction:
                    maxActiveItems = 1;
                    break;
                case GameMode.Cascade:
                    maxActiveItems = 3;
                    break;
            }

            return maxActiveItems;
        }

        /// <summary>
        /// Read from mode data only, without the balancing override.
        /// </summary>
        public int GetWrongClickTimeDecrease()
        {
            int wrongClickTimeDecrease = 0;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.Combo:
                    wrongClickTimeDecrease = m_comboModeData.TimeTapPenalty;
                    break;
                case GameMode.ChainReaction:
                    wrongClickTimeDecrease = m_chainReactionModeData.TimeTapPenalty;
                    break;
                case GameMode.Selection:
                    wrongClickTimeDecrease = m_selectionModeData.TimeTapPenalty;
                    break;
                case GameMode.Cascade:
                    wrongClickTimeDecrease = m_cascadeModeData.TimeTapPenalty;
                    break;
            }

            return wrongClickTimeDecrease;
        }

        /// <summary>
        /// Starts at 1. ChainReaction starts at 0, and Selection starts at the head-start value
        /// while that power-up is active.
        /// </summary>
        public int GetInitialComboValue()
        {
            int initialComboValue = 1;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.ChainReaction:
                    initialComboValue = 0;
                    break;
                case GameMode.Selection:
                    if(m_powerUps.IsHeadStartActive())
                    {
                        initialComboValue = m_powerUps.GetHeadStartInitialComboValue();
                    }
                    break;
            }

            return initialComboValue;
        }

        /// <summary>
        /// Only Combo loses its combo on a miss.
        /// </summary>
        public bool ShouldWrongClickResetCombo()
        {
            bool shouldResetCombo = false;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.Combo:
                    shouldResetCombo = true;
                    break;
            }

            return shouldResetCombo;
        }

        /// <summary>
        /// True only in Cascade.
        /// </summary>
        public bool UsesListPerItemSlot()
        {
            bool usesListPerItemSlot = false;

            HOSMediator.GameMode currentGameMode = GameModeHelper.GetCurrentGameMode();
            switch(currentGameMode)
            {
                case GameMode.Cascade:
                    usesListPerItemSlot = true;
                    break;
            }

            return usesListPerItemSlot;
        }

        #endregion

        #region Narrator Lines

        /// <summary>
        /// Takes the narrator line list and the minimum chain count from setting data, then fills
        /// LocalisedText for each line and for the toad line when there is one. The list is the
        /// setting data's own, so the localised text is written into it. The label is hidden at the
        /// end.
        /// </summary>
        private void SetupNarratorLines()
        {
            SettingData settingData = SingletonManager.Get<SettingData>();
            m_narratorLines = settingData.HOSNarratorLines;
            m_minItemCountForChainReactionNarrator = settingData.HOSNarratorMinItemCountForChainReaction;

            LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            foreach(HOSNarratorLine narratorLine in m_narratorLines)
            {
                narratorLine.LocalisedText = localisationBehaviour.GetText(narratorLine.NamedText);
            }

            HOSNarratorLine toadItemNarratorLine = settingData.ToadItemNarratorLine;
            if(toadItemNarratorLine != null)
            {
                toadItemNarratorLine.LocalisedText = localisationBehaviour.GetText(toadItemNarratorLine.NamedText);
            }

            // Hide the narrator line.
            SetTopNarratorLineTo(null);
        }

        /// <summary>
        /// Returns null for an item number of 0 or less, or when nothing matches. Candidates are
        /// the lines equal to itemNumber and, with combineLowerLines, every line below it. For
        /// lines numbered 3, 5, 5 and 8, asking for 5 gives 3, 5, 5 when combined and 5, 5 when
        /// not. One of several candidates is chosen with NGUITools.RandomRange.
        /// </summary>
        public HOSNarratorLine GetNarratorLineFor(int itemNumber, bool combineLowerLines)
        {
            HOSNarratorLine foundNarratorLine = null;

            if(itemNumber > 0)
            {
                List<HOSNarratorLine> potentialMatches = new List<HOSNarratorLine>();
                foreach(HOSNarratorLine narratorLine in m_narratorLines)
                {
                    if((combineLowerLines) && (narratorLine.ItemNumber < itemNumber))
                    {
                        potentialMatches.Add(narratorLine);
                    }
                    else if(narratorLine.ItemNumber == itemNumber)
                    {
                        potentialMatches.Add(narratorLine);
                    }
                }

                if(potentialMatches.Count == 1)
                {
                    foundNarratorLine = potentialMatches[0];
                }
                else if(potentialMatches.Count > 1)
                {
                    // Get a random line from the list.
                    int index = NGUITools.RandomRange(0, potentialMatches.Count - 1);
                    foundNarratorLine = potentialMatches[index];
                }
            }

            return foundNarratorLine;
        }

        /// <summary>
        /// Shows the line only when it exists and has localised text, sending its event first. The
        /// label is set fully opaque at once and its parent jumps to 0.2 scale, then iTween grows
        /// it to 1.2 over the clicked-position scale-up time. Otherwise the label is hidden. The
        /// return value tells callers whether to fade it later.
        /// </summary>
        public bool SetTopNarratorLineTo(HOSNarratorLine narratorLine)
        {
            bool shouldShowNarratorLine = (null != narratorLine) && (false == string.IsNullOrEmpty(narratorLine.LocalisedText));
            if(shouldShowNarratorLine)
            {
                SendGameEvent(narratorLine.GameEvent);

                m_narratorLineTop.text = narratorLine.LocalisedText;
                m_narratorLineTop.gameObject.SetActive(true);

                HOSGUISettings generalGUISettings = GetGUISettings();
                GameObject gameObject = m_narratorLineTop.transform.parent.gameObject; // The outer root
                gameObject.transform.localScale = Vector3.one * 0.2f;
                TweenAlpha.Begin(m_narratorLineTop.gameObject, 0.0f, 1.0f);

                float popUpTime = generalGUISettings.ClickedPositionSettings.GetScaleUpTime();
                float scaleSize = 1.2f;
                iTween.ScaleTo(gameObject, Vector3.one * scaleSize, popUpTime);
            }
            else
            {
                m_narratorLineTop.gameObject.SetActive(false);
            }

            return shouldShowNarratorLine;
        }

        #endregion

        #region Shop

        /// <summary>
        /// The section is stored before the state switch, so it is already set when the shop popup
        /// is created.
        /// </summary>
        public void StartShopPopup(ShopSection shopSection)
        {
            m_shopSection = shopSection;
            PushPreviousStateToStack();
            SetState(m_shopPopupState, false);
        }

        /// <summary>
        /// Unlike most popups, creation stops here if a shop popup already exists or the prefab is
        /// missing. The close callback routes through OnPopupCloseButtonClicked, so the current
        /// state handles closing.
        /// </summary>
        public void InstantiateShopPopup()
        {
            if(m_shopPopup != null)
            {
                DebugUtils.Assert(false, "HOSMediator: Attempting to instantiate shop popup when there still is one!");
                return;
            }

            if(m_shopPopupPrefab == null)
            {
                Logging.LogError("HOSMediator: m_shopPopupPrefab == null");
                return;
            }

            m_shopPopup = InstantiatePopupPrefab(m_shopPopupPrefab);
            m_shopPopup.GetComponent<ShopPopup>().Initialise(m_shopSection, false, delegate { OnPopupCloseButtonClicked(); });
        }

        /// <summary>
        /// Does nothing when no shop popup exists.
        /// </summary>
        public void DestroyShopPopup()
        {
            if(m_shopPopup == null)
            {
                return;
            }

            Destroy(m_shopPopup);
            m_shopPopup = null;
        }

        #endregion

        #region Handle Back Button

        /// <summary>
        /// Checks for Escape once a frame. yield return null resumes on the next frame regardless
        /// of time scale, so this keeps working while the confirmation popup holds timeScale at 0.
        /// Networking, the social manager and the social helper get the press first, in that order,
        /// and the first to handle it ends the chain.
        /// </summary>
        private IEnumerator HandleBackButtonCoroutine()
        {
            while(true)
            {
                yield return null;

                if(Input.GetKeyDown(KeyCode.Escape))
                {
                    SceneManager sceneManager = SingletonManager.Get<SceneManager>();
                    if(!sceneManager.IsSwitching())
                    {
                        bool backButtonWasHandledBySomethingElse = false;

                        SetupNetworking setupNetworking = SingletonManager.Get<SetupNetworking>();
                        backButtonWasHandledBySomethingElse = setupNetworking.HandleBackButton();

                        if(!backButtonWasHandledBySomethingElse)
                        {
                            SocialManager socialManager = SingletonManager.Get<SocialManager>();
                            backButtonWasHandledBySomethingElse = socialManager.HandleBackButton();
                        }

                        if(!backButtonWasHandledBySomethingElse)
                        {
                            backButtonWasHandledBySomethingElse = SocialHelper.HandleBackButton();
                        }

                        // A press none of them claimed acts as the confirmation's cancel when the
                        // confirmation is open. In the shop or mode-choice state the state handles
                        // it, and anywhere else it opens the confirmation.
                        if(!backButtonWasHandledBySomethingElse)
                        {
                            if(m_backButtonConfirmationPopup != null)
                            {
                                OnPopupButton02Clicked(); // Pretend the user has clicked 'Cancel' on the confirmation popup
                            }
                            else if(m_currentState == m_shopPopupState)
                            {
                                m_currentState.OnBackButtonClicked(this);
                            }
                            else if(m_currentState == m_choosingGameModeState)
                            {
                                m_currentState.OnBackButtonClicked(this);
                            }
                            else
                            {
                                ShowBackButtonConfirmationPopup();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like InstantiatePopupPrefab, but with a parent chosen by the caller.
        /// </summary>
        private GameObject InstantiatePrefabAtRoot(GameObject prefab, GameObject root)
        {
            GameObject newObject = Object.Instantiate(prefab) as GameObject;
            newObject.SetParentTransformIdentityLocalTransforms(root.transform);
            return newObject;
        }

        private void PauseAudio()
        {
            SendGameEvent(SettingsGameEvents.PauseAllAudio);
        }

        private void ResumeAudio()
        {
            SendGameEvent(SettingsGameEvents.UnpauseAllAudio);
        }

        /// <summary>
        /// Freezes scaled time and pauses audio before showing the popup;
        /// HideBackButtonConfirmationPopup undoes both.
        /// </summary>
        private void ShowBackButtonConfirmationPopup()
        {
            if(m_backButtonConfirmationPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate confirmation popup when there still is one!");
            }

            Time.timeScale = 0.0f;
            PauseAudio();

            m_backButtonConfirmationPopup = InstantiatePrefabAtRoot(m_backButtonConfirmationPopupPrefab, m_backButtonConfirmationPopupRoot);
            m_backButtonConfirmationPopup.GetComponent<SettingsMenuConfirmationPopup>().Initialise(this);
        }

        /// <summary>
        /// With the confirmation open, the first button restores time and audio and then leaves for
        /// the map. Otherwise, in the results state, it acts as the error dialog's try-again.
        /// </summary>
        public void OnPopupButton01Clicked()
        {
            if(SingletonManager.Get<SceneManager>().IsSwitching())
            {
                return;
            }

            if(m_backButtonConfirmationPopup != null)
            {
                HideBackButtonConfirmationPopup();
                m_mapSceneTransition.TransitionToScene();
            }
            else if(m_currentState == m_showingResultsState)
            {
                m_showingResultsState.OnErrorDialogTryAgainPressed(this);
            }
        }

        /// <summary>
        /// With the confirmation open, the second button cancels it; otherwise, in the results
        /// state, it acts as the error dialog's cancel. The back-button handler calls this method
        /// as well.
        /// </summary>
        public void OnPopupButton02Clicked()
        {
            if(SingletonManager.Get<SceneManager>().IsSwitching())
            {
                return;
            }

            if(m_backButtonConfirmationPopup != null)
            {
                HideBackButtonConfirmationPopup();
            }
            else if(m_currentState == m_showingResultsState)
            {
                m_showingResultsState.OnErrorDialogCancelPressed(this);
            }
        }

        public void OnButtonClicked(HOSMediator.HOSButtonType buttonType)
        {
            if(SingletonManager.Get<SceneManager>().IsSwitching())
            {
                return;
            }

            m_currentState.OnButtonClicked(this, buttonType);
        }

        /// <summary>
        /// Sets timeScale back to 1, not to any earlier value, resumes audio and destroys the
        /// popup.
        /// </summary>
        private void HideBackButtonConfirmationPopup()
        {
            if(m_backButtonConfirmationPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy confirmation popup when there isn't one!");
            }

            Time.timeScale = 1.0f;
            ResumeAudio();

            Destroy(m_backButtonConfirmationPopup);
            m_backButtonConfirmationPopup = null;
        }

        #endregion

        #region Power Ups

        /// <summary>
        /// These queries pass straight through to the power-up component.
        /// </summary>
        public bool IsTimeFreezeActive()
        {
            return m_powerUps.IsTimeFreezeActive();
        }

        public bool IsHyperWatsonActive()
        {
            return m_powerUps.IsHyperWatsonActive();
        }

        public int GetHyperWatsonChargeTimeInSeconds()
        {
            return m_powerUps.GetHyperWatsonChargeTimeInSeconds();
        }

        public float GetHyperWatsonTimeBetweenPrints()
        {
            return m_powerUps.GetHyperWatsonTimeBetweenPrints();
        }

        public bool IsCleanerSweepActive()
        {
            return m_powerUps.IsCleanerSweepActive();
        }

        public float GetCleanerSweepMultiplier()
        {
            return m_powerUps.GetCleanerSweepMultiplier();
        }

        public SettingData.PowerUpData GetPowerUpData()
        {
            SettingData settingsData = GetSettingData();
            return settingsData.GetPowerUpData();
        }

        public bool ShouldAutoActivatePowerUp(PowerUps.PowerUpType powerUpType)
        {
            return m_powerUps.ShouldAutoActivatePowerUp(powerUpType);
        }

        /// <summary>
        /// Removes one of that power-up from the save game.
        /// </summary>
        public void DecreasePowerUp(PowerUps.PowerUpType powerUpType)
        {
            GetSaveGame().DecreasePowerups(powerUpType, 1);
        }

        /// <summary>
        /// Marks every current usage entry of that type as used. TimeFreeze also freezes the round
        /// timer.
        /// </summary>
        public void ActivatePowerUp(PowerUps.PowerUpType powerUpType)
        {
            m_powerUps.ActivatePowerUp(powerUpType);

            GameState gameState = SingletonManager.Get<GameState>();
            foreach(GameState.PowerUpUsage powerUpUsage in gameState.CurrentPowerUps)
            {
                if(powerUpUsage.PowerUpType == powerUpType)
                {
                    powerUpUsage.WasUsed = true;
                }
            }

            switch(powerUpType)
            {
                case PowerUps.PowerUpType.TimeFreeze:
                    GetRoundTimer().ActivateTimeFreeze();
                    break;
            }
        }

        /// <summary>
        /// Only TimeFreeze has an effect to undo here.
        /// </summary>
        public void DeactivatePowerUp(PowerUps.PowerUpType powerUpType)
        {
            switch(powerUpType)
            {
                case PowerUps.PowerUpType.TimeFreeze:
                    GetRoundTimer().DeactivateTimeFreeze();
                    break;
            }
        }

        public bool IsPowerUpActive(PowerUps.PowerUpType powerUpType)
        {
            return m_powerUps.IsPowerUpActive(powerUpType);
        }

        public bool ShouldShowCluePieceChallengeIntro()
        {
            return GetSaveGame().ShouldShowCluePieceChallengeIntro;
        }

        public void ClearShowCluePieceChallengeIntroFlag()
        {
            GetSaveGame().ClearShowCluePieceChallengeIntroFlag();
        }

        public void InstantiateCluePieceChallengePopup()
        {
            if(m_cluePieceChallengePopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate clue piece challenge popup when there still is one!");
            }

            m_cluePieceChallengePopup = InstantiatePopupPrefab(m_cluePieceChallengePopupPrefab);
        }

        public void DestroyCluePieceChallengePopup()
        {
            if(m_cluePieceChallengePopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy clue piece challenge popup when there isn't one!");
            }

            Destroy(m_cluePieceChallengePopup);
            m_cluePieceChallengePopup = null;
        }

        public CluePieceChallengePopup GetCluePieceChallengePopup()
        {
            if(m_cluePieceChallengePopup == null)
            {
                DebugUtils.Assert(false, "Attempting to get clue piece challenge popup when there isn't one!");
                return null;
            }

            return m_cluePieceChallengePopup.GetComponent<CluePieceChallengePopup>();
        }

        /// <summary>
        /// What the player achieved for the location's regular challenge, chosen by challenge type:
        /// items found, total score or highest combo multiplier. Other types count as 0.
        /// </summary>
        public int GetCluePieceChallengeGot()
        {
            SettingData.LocationUpgradeData locationUpgradeData = LocationHelper.GetCurrentLocationUpgradeData();

            switch(locationUpgradeData.ChallengeType)
            {
                case SettingData.RegularChallengeType.Items:
                    int itemsFound = GetScoreDisplay().GetItemsFound();
                    return itemsFound;

                case SettingData.RegularChallengeType.Score:
                    int totalScore = GetScoreDisplay().GetTotalScore();
                    return totalScore;

                case SettingData.RegularChallengeType.Multiplier:
                    int highestCombo = m_comboBarLogic.GetHighestComboMultiplier();
                    return highestCombo;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the total score when challengeData.A is 0, and items found otherwise.
        /// </summary>
        public int GetCharacterChallengeGot()
        {
            GameState gameState = SingletonManager.Get<GameState>();

            ChallengeRequestData challengeData = gameState.ChallengeSocialRequest.ChallengeRequestData;
            if(challengeData.A == 0)
            {
                int totalScore = GetScoreDisplay().GetTotalScore();
                return totalScore;
            }
            else
            {
                int itemsFound = GetScoreDisplay().GetItemsFound();
                return itemsFound;
            }
        }

        /// <summary>
        /// A CleanSweep target is the scene's item count without the toad; other types use the
        /// configured target.
        /// </summary>
        public int GetBorderPointChallengeTarget()
        {
            SettingData.BorderPointChallengeData borderPointChallengeData = BorderPointHelper.GetCurrentBorderPointChallengeData();
            if(borderPointChallengeData.ChallengeType == SettingData.RegularChallengeType.CleanSweep)
            {
                return m_totalItemsInSceneNotIncludingTheToad;
            }

            return borderPointChallengeData.ChallengeTarget;
        }

        /// <summary>
        /// Items and CleanSweep both count items found, which matches the CleanSweep target above.
        /// </summary>
        public int GetBorderPointChallengeGot()
        {
            SettingData.BorderPointChallengeData borderPointChallengeData = BorderPointHelper.GetCurrentBorderPointChallengeData();

            switch(borderPointChallengeData.ChallengeType)
            {
                case SettingData.RegularChallengeType.Items:
                case SettingData.RegularChallengeType.CleanSweep:
                    int itemsFound = GetScoreDisplay().GetItemsFound();
                    return itemsFound;

                case SettingData.RegularChallengeType.Score:
                    int totalScore = GetScoreDisplay().GetTotalScore();
                    return totalScore;

                case SettingData.RegularChallengeType.Multiplier:
                    int highestCombo = m_comboBarLogic.GetHighestComboMultiplier();
                    return highestCombo;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// False when no border point challenge is being attempted. If the debug pass flag is set,
        /// it is cleared and this one check passes. Otherwise the challenge passes when got is at
        /// least the target, so 20 found against a target of 20 passes.
        /// </summary>
        public bool WasBorderPointChallengePassed()
        {
            bool wasBorderPointChallengePassed = false;
            if(ChallengeHelper.IsAttemptingBorderPointChallenge())
            {
                GameState gameState = SingletonManager.Get<GameState>();
                if(gameState.DEBUG_PassNextBorderChallenge == true)
                {
                    gameState.DEBUG_PassNextBorderChallenge = false;
                    return true;
                }
                wasBorderPointChallengePassed = GetBorderPointChallengeGot() >= GetBorderPointChallengeTarget();
            }

            return wasBorderPointChallengePassed;
        }

        public bool ArePowerUpsAvailable()
        {
            return GetSaveGame().ArePowerUpsAvailable();
        }

        public bool ShouldShowPowerUpIntro()
        {
            return GetSaveGame().ShouldShowPowerUpIntroDialog();
        }

        public void ClearShowPowerUpIntroFlag()
        {
            GetSaveGame().ClearShowPowerUpIntroFlag();
        }

        /// <summary>
        /// The popup is initialised with this mediator on creation.
        /// </summary>
        public void InstantiatePowerUpSelectionPopup()
        {
            if(m_powerUpSelectionPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate power up selection popup when there still is one!");
            }

            m_powerUpSelectionPopup = InstantiatePopupPrefab(m_powerUpSelectionPopupPrefab);
            m_powerUpSelectionPopup.GetComponent<PowerUpSelectionPopup>().Initialise(this);
        }

        public void DestroyPowerUpSelectionPopup()
        {
            if(m_powerUpSelectionPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy power up selection popup when there isn't one!");
            }

            Destroy(m_powerUpSelectionPopup);
            m_powerUpSelectionPopup = null;
        }


        #endregion

        #region Social

        /// <summary>
        /// Created without an Initialise call; GetShareInterestingEventPopup returns its
        /// SocialExplicitShareDialog.
        /// </summary>
        public void InstantiateShareInterestingEventPopup()
        {
            if(m_shareInterestingEventPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate ShareInterestingEvent popup when there still is one!");
            }

            m_shareInterestingEventPopup = InstantiatePopupPrefab(m_shareInterestingEventPopupPrefab);
        }

        public void DestroyShareInterestingEventPopup()
        {
            if(m_shareInterestingEventPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy friend challenge sent popup when there isn't one!");
            }

            Destroy(m_shareInterestingEventPopup);
            m_shareInterestingEventPopup = null;
        }

        public SocialExplicitShareDialog GetShareInterestingEventPopup()
        {
            if(m_shareInterestingEventPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to get friend challenge sent popup when there isn't one!");
                return null;
            }

            return m_shareInterestingEventPopup.GetComponent<SocialExplicitShareDialog>();
        }

        public void InstantiateFriendChallengeSentPopup()
        {
            if(m_friendChallengeSentPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate friend challenge sent popup when there still is one!");
            }

            m_friendChallengeSentPopup = InstantiatePopupPrefab(m_friendChallengeSentPopupPrefab);
            m_friendChallengeSentPopup.GetComponent<FriendChallengeSentPopup>().Initialise(this);
        }

        public void DestroyFriendChallengeSentPopup()
        {
            if(m_friendChallengeSentPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy friend challenge sent popup when there isn't one!");
            }

            Destroy(m_friendChallengeSentPopup);
            m_friendChallengeSentPopup = null;
        }

        public FriendChallengeSentPopup GetFriendChallengeSentPopup()
        {
            if(m_friendChallengeSentPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to get friend challenge sent popup when there isn't one!");
                return null;
            }

            return m_friendChallengeSentPopup.GetComponent<FriendChallengeSentPopup>();
        }

        /// <summary>
        /// Uses the same confirmation popup component as the back button, initialised with this
        /// mediator.
        /// </summary>
        public void InstantiateSocialRequestFailedPopup()
        {
            if(m_socialRequestFailedPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate social request failed popup when there still is one!");
            }

            m_socialRequestFailedPopup = InstantiatePopupPrefab(m_socialRequestFailedPopupPrefab);
            m_socialRequestFailedPopup.GetComponent<SettingsMenuConfirmationPopup>().Initialise(this);
        }

        public void DestroySocialRequestFailedPopup()
        {
            if(m_socialRequestFailedPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy social request failed popup when there isn't one!");
            }

            Destroy(m_socialRequestFailedPopup);
            m_socialRequestFailedPopup = null;
        }

        public SettingsMenuConfirmationPopup GetSocialRequestFailedPopup()
        {
            if(m_socialRequestFailedPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to get social request failed popup when there isn't one!");
                return null;
            }

            return m_socialRequestFailedPopup.GetComponent<SettingsMenuConfirmationPopup>();
        }

        public void InstantiateFriendChallengeResultsPopup()
        {
            if(m_friendChallengeResultsPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate friend challenge results popup when there still is one!");
            }

            m_friendChallengeResultsPopup = InstantiatePopupPrefab(m_friendChallengeResultsPopupPrefab);
            m_friendChallengeResultsPopup.GetComponent<FriendChallengeResultsPopup>().Initialise(this);
        }

        public void DestroyFriendChallengeResultsPopup()
        {
            if(m_friendChallengeResultsPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy friend challenge results popup when there isn't one!");
            }

            Destroy(m_friendChallengeResultsPopup);
            m_friendChallengeResultsPopup = null;
        }

        public FriendChallengeResultsPopup GetFriendChallengeResultsPopup()
        {
            if(m_friendChallengeResultsPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to get friend challenge results popup when there isn't one!");
                return null;
            }

            return m_friendChallengeResultsPopup.GetComponent<FriendChallengeResultsPopup>();
        }

        #endregion

        #region Replay scene

        /// <summary>
        /// Returns the same instance for the whole scene.
        /// </summary>
        public SceneArguments GetSceneArguments()
        {
            return m_sceneArguments;
        }

        /// <summary>
        /// Replay is refused in these cases: before the tutorial ends, when a dialogue scene is due
        /// after earning clues, while creating or attempting a friend challenge, while attempting a
        /// character challenge, and after a passed border point challenge. A failed border point
        /// attempt may replay.
        /// </summary>
        public bool CanReplayScene(bool challengeWasPassed)
        {
            if(!TutorialHelper.IsTutorialFinished())
            {
                return false;
            }

            if(DialogueSceneHelper.ShouldStartNextDialogueSceneAfterEarningClues())
            {
                return false;
            }

            if(ChallengeHelper.IsCreatingFriendChallenge())
            {
                return false;
            }

            if(ChallengeHelper.IsAttemptingFriendChallenge() || ChallengeHelper.IsAttemptingCharacterChallenge())
            {
                return false;
            }

            if(ChallengeHelper.IsAttemptingBorderPointChallenge())
            {
                if(challengeWasPassed)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Outside non-clue-piece challenges, the game mode is reset to the location upgrade's
        /// default when shouldSetDefaultGameMode is set. Inside them, only a border point retry is
        /// expected, which the assert checks. Either way, the hidden-object scene named in
        /// GameState is reloaded additively.
        /// </summary>
        public void ReplayScene(bool shouldSetDefaultGameMode)
        {
            GameState gameState = SingletonManager.Get<GameState>();
            if(!ChallengeHelper.IsAttemptingNonCluePieceChallenge())
            {
                if(shouldSetDefaultGameMode)
                {
                    SettingData.LocationUpgradeData locationUpgradeData = LocationHelper.GetCurrentLocationUpgradeData();
                    gameState.GameMode = locationUpgradeData.GameMode;
                }
            }
            else
            {
                // This case is called when a player is replaying a scene after failing on a border point
                DebugUtils.Assert(ChallengeHelper.IsAttemptingBorderPointChallenge(), "Somehow managed to replay a scene on a challenge which isn't a border point challenge!");
            }

            m_replaySceneTransition.SetSceneToLoadAdditivelyOverride(gameState.HiddenObjectSceneName);
            m_replaySceneTransition.TransitionToScene();
        }

        #endregion

        #region Replay After Shop popup

        /// <summary>
        /// The popup is given this mediator and the results state.
        /// </summary>
        public void InstantiateReplayAfterShopPopup()
        {
            if(m_replayAfterShopPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate replay after shop popup when there still is one!");
            }

            m_replayAfterShopPopup = InstantiatePopupPrefab(m_replayAfterShopPopupPrefab);
            m_replayAfterShopPopup.GetComponent<ScorePanelAfterShopPopup>().Initialise(this, m_showingResultsState);
        }

        /// <summary>
        /// Does nothing when no popup exists.
        /// </summary>
        public void DestroyReplayAfterShopPopup()
        {
            if(m_replayAfterShopPopup == null)
            {
                return;
            }

            Destroy(m_replayAfterShopPopup);
            m_replayAfterShopPopup = null;
        }

        #endregion

        #region Game Mode popup

        /// <summary>
        /// The popup is initialised with this mediator on creation.
        /// </summary>
        public void InstantiateGameModePopup()
        {
            if(m_gameModePopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate game mode popup when there still is one!");
            }

            m_gameModePopup = InstantiatePopupPrefab(m_gameModePopupPrefab);
            m_gameModePopup.GetComponent<GameModePopup>().Initialise(this);
        }

        public void DestroyGameModePopup()
        {
            if(m_gameModePopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy game mode popup when there isn't one!");
            }

            Destroy(m_gameModePopup);
            m_gameModePopup = null;
        }


        #endregion

        #region Interesting Screenshots

        private IEnumerator TakeInterestingScreenshotCoroutine()
        {
            if(m_isTakingScreenshot)
            {
                yield break;
            }
            m_isTakingScreenshot = true;

            yield return new WaitForSeconds(ScreenshotWaitTimeInSeconds);

            SocialManager socialManager = SingletonManager.Get<SocialManager>();
            socialManager.TakeScreenshotForPosting("PassiveHOSPlayedGameShare");
            yield return null;

            m_isTakingScreenshot = false;
        }
    

        #endregion
    }
}
