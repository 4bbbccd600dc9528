/*
 * Runs the map scene as a state machine. Start waits for the event router, the settings and the
 * save game, places the scenery to match saved progress and hands control to the initialisation
 * state; from then on Update refreshes energy, track building and the currency counters before
 * ticking the current state. Button, popup and Escape input goes to the current state unless a
 * scene switch is under way. States call back in here to change state, to build or remove popups
 * (one reference is held for each kind), and to run timed coroutine sequences that report back to
 * the state that asked. A stack of pushed states lets popups return to what was showing before,
 * and a shared count of pieces in flight stops the counters from jumping to the save game while
 * pieces are still flying.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Social;
using Belviro.Social.Data;
using HSecrets.Shop;

namespace HSecrets
{
    /// <summary>
    /// Drives the map screen through I_MapMediatorState states. It forwards input from the map's
    /// buttons and popups to the current state, owns the popups the states ask for, and runs the
    /// map sequences (clue trails, unlocking, track building, the train, dialogue scenes).
    /// </summary>
    public partial class MapMediator : MonoBehaviour
    {
        /// <summary>
        /// Arguments for the particle trail coroutines that are started by name
        /// ("EnergyParticleTrailCoroutine", "ClueParticleTrailCoroutine",
        /// "PGCParticleTrailCoroutine"). One piece flies from Location for each unit of
        /// ChangeAmount; CallbackAfter, when set, hears about each piece as it is sent.
        /// </summary>
        public class ParticleTrailParameters
        {
            /// <summary>
            /// Gets the trail's total and the 1-based number of the piece just sent. For example,
            /// ChangeAmount 3 gives calls (3, 1, loc), (3, 2, loc) and (3, 3, loc).
            /// </summary>
            public delegate void ParticleTrailCallback(int totalAmount, int currentAmount, Vector3 location);

            /// <summary>
            /// Start point of every piece; each piece flies from here to the position of its
            /// counter display.
            /// </summary>
            public Vector3 Location;
            /// <summary>
            /// Number of pieces to send, one per unit. With zero or a negative value the emit loop
            /// does not run and the coroutine only waits for pieces already in flight.
            /// </summary>
            public int ChangeAmount;
            /// <summary>
            /// Called right after each piece is created and before the emit interval wait, so the
            /// caller sees each piece as it leaves, not as it lands.
            /// </summary>
            public ParticleTrailCallback CallbackAfter;
        }

        /// <summary>
        /// PlayerPrefs key that holds the bundle version for which the welcome back popup was last
        /// shown.
        /// </summary>
        private const string WELCOME_SCREEN_VERSION_KEY = "MapWelcomeScreenDisplayedForVersion";
        /// <summary>
        /// Display name of the non-player profile that sends character challenges.
        /// </summary>
        private const string CHARACTER_CHALLENGE_NAME = "Blue Toad";

        /// <summary>
        /// Seconds each clue, coin or energy piece takes to reach its counter.
        /// </summary>
        private const float PIECE_MOVE_TIME = 0.8f;
        /// <summary>
        /// Gap between pieces of one trail. Five pieces leave at 0, 0.1, 0.2, 0.3 and 0.4 s, so the
        /// last one lands at about 1.2 s once its 0.8 s flight is added.
        /// </summary>
        private const float PIECE_EMIT_INTERVAL = 0.1f;
        /// <summary>
        /// The clue unlocking coroutine waits exactly this long, so the clues are paid as the trail
        /// reaches the location.
        /// </summary>
        private const float CLUE_TRAIL_MOVE_TIME = 1.0f;
        /// <summary>
        /// How long the lock wobbles before the locked location popup is really opened.
        /// </summary>
        private const float LOCK_HIT_ANIMATION_TIME = 0.5f;
        /// <summary>
        /// Wait after the lock opens, before track building starts and the unlocking state is told
        /// the sequence is done.
        /// </summary>
        private const float LOCK_UNLOCK_ANIMATION_TIME = 1.0f;
        /// <summary>
        /// Pause after a location's scenery unlocks, before the fully unlocked state hears that the
        /// train sequence is over.
        /// </summary>
        private const float LOCATION_UNLOCKED_WAIT_TIME = 1.5f;
        /// <summary>
        /// Pause after the rate us popup, before the story check runs.
        /// </summary>
        private const float POST_RATE_US_WAIT_TIME = 0.5f;

        #region Editor Variables

        /// <summary>
        /// Root searched, inactive children included, for the location buttons, markers and
        /// bubbles.
        /// </summary>
        [SerializeField]
        private GameObject m_mapRoot;

        /// <summary>
        /// Every popup is parented here with an identity local transform.
        /// </summary>
        [SerializeField]
        private GameObject m_popupRoot;

        /// <summary>
        /// Camera that renders the map. Its world-to-screen result is mapped into the GUI camera to
        /// place GUI items over map buttons.
        /// </summary>
        [SerializeField]
        private Camera m_mapCamera;

        /// <summary>
        /// GUI camera that turns screen points back into GUI world space for popups such as the
        /// tutorial arrow.
        /// </summary>
        [SerializeField]
        private Camera m_guiCamera;

        /// <summary>
        /// Moves the view to a location, instantly or over time, and turns the player's zooming and
        /// scrolling on or off.
        /// </summary>
        [SerializeField]
        private HOSCameraController m_cameraController;

        /// <summary>
        /// Premium currency counter; coin pieces fly to its coin position and raise its label one
        /// by one.
        /// </summary>
        [SerializeField]
        private MapPremiumCurrencyDisplay m_premiumCurrencyDisplay;

        /// <summary>
        /// Energy counter. UpdateEnergy refreshes it every frame, and energy trails pause its
        /// normal label updates.
        /// </summary>
        [SerializeField]
        private MapEnergyDisplay m_energyDisplay;

        /// <summary>
        /// Clue counter. It is both the target of clue pieces and the start of the trail that pays
        /// for an unlock.
        /// </summary>
        [SerializeField]
        private MapClueDisplay m_clueDisplay;

        /// <summary>
        /// Set up through InitialiseCountDownReward.
        /// </summary>
        [SerializeField]
        private MapPigeonHoleMediator m_pigeonHoleMediator;

        /// <summary>
        /// Gets the Escape key after the social handlers and before the map itself; it may be
        /// unset.
        /// </summary>
        [SerializeField]
        private ReplayStoryMediator m_replayStoryMediator;

        /// <summary>
        /// Places the train at start and runs it to a location, telling the fully unlocked state
        /// when it arrives.
        /// </summary>
        [SerializeField]
        private MapTrainMovementLogic m_trainMovementLogic;

        /// <summary>
        /// Shows each location's tracks at a ratio from 0 (none) to 1 (built).
        /// </summary>
        [SerializeField]
        private MapTrackUnlockLogic m_trackUnlockLogic;

        /// <summary>
        /// At start the country of the last unlocked location is set at full ratio; an entrance
        /// being unlocked starts its country's unlock.
        /// </summary>
        [SerializeField]
        private MapCountryUnlockLogic m_countryUnlockLogic;

        /// <summary>
        /// Shows a location's unlocked scenery, at start for each fully unlocked location and later
        /// for each one just unlocked.
        /// </summary>
        [SerializeField]
        private MapLocationUnlockLogic m_locationUnlockLogic;

        /// <summary>
        /// Moved at once at start and over time when a country entrance unlocks.
        /// </summary>
        [SerializeField]
        private MapCloudWall m_cloudWall;

        /// <summary>
        /// Leaves for the hidden object scene; its target scene is overridden with the level chosen
        /// for the round.
        /// </summary>
        [SerializeField]
        private SceneTransition m_hiddenObjectSceneTransition;

        /// <summary>
        /// Used for dialogues that do not take place on the map; its target is overridden with the
        /// dialogue's level.
        /// </summary>
        [SerializeField]
        private SceneTransition m_dialogueSceneTransition;

        /// <summary>
        /// Used when the player confirms leaving the map from the back button popup.
        /// </summary>
        [SerializeField]
        private SceneTransition m_titleScreenTransition;

        /// <summary>
        /// Clue, coin and energy pieces are created under m_particleTrailRoot, one per unit of a
        /// trail.
        /// </summary>
        [SerializeField]
        private GameObject m_cluePiecePrefab;

        [SerializeField]
        private GameObject m_coinPiecePrefab;

        [SerializeField]
        private GameObject m_energyPiecePrefab;

        /// <summary>
        /// Visual trail with no count; only the clue unlocking sequence uses it.
        /// </summary>
        [SerializeField]
        private GameObject m_particleTrailPrefab;

        /// <summary>
        /// Parent of all pieces and trails, so they share one transform space.
        /// </summary>
        [SerializeField]
        private GameObject m_particleTrailRoot;

        /// <summary>
        /// Each popup below pairs a prefab set in the editor with the live instance, which is null
        /// while the popup is closed. The Instantiate and Destroy methods keep the two in step.
        /// </summary>
        [SerializeField]
        private GameObject m_borderPointAskFriendsPopupPrefab;
        /// <summary>
        /// Live instance or null; the same holds for every popup field below.
        /// </summary>
        private GameObject m_borderPointAskFriendsPopup;

        [SerializeField]
        private GameObject m_borderPointChallengePopupPrefab;
        private GameObject m_borderPointChallengePopup;

        [SerializeField]
        private GameObject m_borderPointChallengeCompletePopupPrefab;
        private GameObject m_borderPointChallengeCompletePopup;

        [SerializeField]
        private GameObject m_borderPointChallengeTimerPopupPrefab;
        private GameObject m_borderPointChallengeTimerPopup;

        [SerializeField]
        private GameObject m_borderPointCompletePopupPrefab;
        private GameObject m_borderPointCompletePopup;

        [SerializeField]
        private GameObject m_borderPointUnlockNowPopupPrefab;
        private GameObject m_borderPointUnlockNowPopup;

        [SerializeField]
        private GameObject m_cluePiecesPromptPrefab;
        private GameObject m_cluePiecesPrompt;

        [SerializeField]
        private GameObject m_comingSoonBorderPointPopupPrefab;
        private GameObject m_comingSoonBorderPointPopup;

        [SerializeField]
        private GameObject m_confirmationPopupPrefab;
        private GameObject m_confirmationPopup;

        [SerializeField]
        private GameObject m_backButtonConfirmationPopupPrefab;
        private GameObject m_backButtonConfirmationPopup;

        [SerializeField]
        private GameObject m_friendChallengeChoosePopupPrefab;
        private GameObject m_friendChallengeChoosePopup;

        [SerializeField]
        private GameObject m_friendChallengeConnectPopupPrefab;
        private GameObject m_friendChallengeConnectPopup;

        [SerializeField]
        private GameObject m_friendChallengeInvitePopupPrefab;
        private GameObject m_friendChallengeInvitePopup;

        [SerializeField]
        private GameObject m_friendChallengeLockedPopupPrefab;
        private GameObject m_friendChallengeLockedPopup;

        [SerializeField]
        private GameObject m_friendChallengeReceivedPopupPrefab;
        private GameObject m_friendChallengeReceivedPopup;

        [SerializeField]
        private GameObject m_friendChallengeResultsPopupPrefab;
        private GameObject m_friendChallengeResultsPopup;

        [SerializeField]
        private GameObject m_gameModePopupPrefab;
        private GameObject m_gameModePopup;

        [SerializeField]
        private GameObject m_lockedLocationPopupPrefab;
        private GameObject m_lockedLocationPopup;

        [SerializeField]
        private GameObject m_needsMoreCluesPopupPrefab;
        private GameObject m_needsMoreCluesPopup;

        [SerializeField]
        private GameObject m_rateUsPopupPrefab;
        private GameObject m_rateUsPopup;

        [SerializeField]
        private GameObject m_shopPopupPrefab;
        private GameObject m_shopPopup;
        /// <summary>
        /// Section the shop opens on. StartShopPopup stores it and InstantiateShopPopup reads it.
        /// </summary>
        private ShopSection m_shopSection;

        [SerializeField]
        private GameObject m_trackBuildingPopupPrefab;
        private GameObject m_trackBuildingPopup;

        [SerializeField]
        private GameObject m_tutorialArrowPopupPrefab;
        private GameObject m_tutorialArrowPopup;

        [SerializeField]
        private GameObject m_unlockedBorderPointPopupPrefab;
        private GameObject m_unlockedBorderPointPopup;

        [SerializeField]
        private GameObject m_unlockedLocationPopupPrefab;
        private GameObject m_unlockedLocationPopup;

        [SerializeField]
        private GameObject m_welcomeBackPopupPrefab;
        private GameObject m_welcomeBackPopup;

        #endregion Editor Variables

        /// <summary>
        /// Null until Start sets the initialisation state, and every input handler ignores input
        /// while it is null.
        /// </summary>
        private I_MapMediatorState m_currentState = null;

        //
        // The states that need to be tracked, shared by all states.
        //
        private MapInitialisationState m_initialisationState = new MapInitialisationState();
        /// <summary>
        /// Each state object is created once and reused, so entering a state again restarts the
        /// same instance, along with any values set on it (the dialogue trigger name, the social
        /// request, the location name).
        /// </summary>
        private MapNavigationState m_navigationState = new MapNavigationState();
        private MapLockedLocationPopupState m_lockedLocationPopupState = new MapLockedLocationPopupState();
        private MapUnlockedLocationPopupState m_unlockedLocationPopupState = new MapUnlockedLocationPopupState();
        private MapUnlockedBorderPointPopupState m_unlockedBorderPointPopupState = new MapUnlockedBorderPointPopupState();
        private MapUnlockingLocationWithCluesState m_unlockingLocationWithCluesState = new MapUnlockingLocationWithCluesState();
        private MapLocationFullyUnlockedState m_locationFullyUnlockedState = new MapLocationFullyUnlockedState();
        private MapHiddenObjectSceneTransitionState m_hiddenObjectSceneTransitionState = new MapHiddenObjectSceneTransitionState();
        private MapDialogueSceneState m_dialogueSceneState = new MapDialogueSceneState();
        private MapShopPopupState m_shopPopupState = new MapShopPopupState();
        private MapCluePiecesPromptPopupState m_cluePiecesPromptPopupState = new MapCluePiecesPromptPopupState();
        private MapBorderPointAskFriendsPopupState m_borderPointAskFriendsPopupState = new MapBorderPointAskFriendsPopupState();
        private MapBorderPointChallengesPopupState m_borderPointChallengesPopupState = new MapBorderPointChallengesPopupState();
        private MapBorderPointUnlockNowPopupState m_borderPointUnlockNowPopupState = new MapBorderPointUnlockNowPopupState();
        /// <summary>
        /// Its social request must be set before it starts; StartFriendChallenge does both in that
        /// order.
        /// </summary>
        private FriendChallengeState m_friendChallengeState = new FriendChallengeState();
        /// <summary>
        /// Entered through StartRateUsPopup without pushing the current state.
        /// </summary>
        private RateUsState m_rateUsState = new RateUsState();
        // State stack used to return to previous states.
        private List<I_MapMediatorState> m_stateStack = new List<I_MapMediatorState>();

        /// <summary>
        /// Set by RegisterMapSocialMediator. While it is null, the Escape key skips the map's
        /// social screens.
        /// </summary>
        private MapSocialMediator m_mapSocialMediator = null;

        /// <summary>
        /// Filled by InitialiseLocationButtons and searched by name to find a location's position
        /// and its lock animations.
        /// </summary>
        private List<MapLocationButton> m_locationButtons = new List<MapLocationButton>();
        /// <summary>
        /// Filled by InitialiseLocationMarkers and refreshed with the buttons whenever location
        /// states change.
        /// </summary>
        private List<MapLocationMarker> m_locationMarkers = new List<MapLocationMarker>();
        /// <summary>
        /// Filled by InitialiseLocationBubbles and refreshed the same way.
        /// </summary>
        private List<MapLocationBubble> m_locationBubbles = new List<MapLocationBubble>();

        // What the currency displays show. They lag the save game while pieces are in flight.
        private int m_displayedClues;
        /// <summary>
        /// Displayed coins. They start below the save game by the PGC earnt in the round and count
        /// up as coin pieces land.
        /// </summary>
        private int m_displayedPremiumCurrency;
        /// <summary>
        /// Displayed energy. UpdateCurrencyDisplays resets it to the save game whenever no pieces
        /// are flying, so each landing energy piece counts up from there.
        /// </summary>
        private int m_displayedEnergy;
        /// <summary>
        /// Raised when a piece is created and lowered when it lands. While it is above zero, the
        /// counters keep their shown values instead of following the save game.
        /// </summary>
        private int m_piecesInFlight = 0;
        /// <summary>
        /// True only while the clues and PGC earnt in the hidden object scene fly in, which covers
        /// the gaps between the two trails.
        /// </summary>
        private bool m_isShowingCurrencyEarntInHiddenObjectScene = false;

        /// <summary>
        /// Becomes true only once Start has finished its waits and started the first state; Update
        /// does nothing before then.
        /// </summary>
        public bool IsReady { get; private set; }

        private void Awake()
        {
            // Set in Awake so that anything checking during the Start waits sees the map as not
            // ready.
            IsReady = false;
        }

        /// <summary>
        /// Waits for the services every state reads, then sets the map scenery to the saved
        /// progress and starts the initialisation state.
        /// </summary>
        private IEnumerator Start()
        {
            // Each wait yields one frame per check. The three services are all needed before the
            // scenery or any state reads the save game or settings.
            while(!SingletonManager.IsReady<GameEventRouter>())
            {
                yield return null;
            }

            while(!SingletonManager.IsReady<SettingData>())
            {
                yield return null;
            }

            while(!SingletonManager.IsReady<SaveGameBehaviour>())
            {
                yield return null;
            }

            // Recorded before any state runs, so shared code can tell the game is on the map.
            SingletonManager.Get<GameState>().CurrentGameArea = GameState.GameArea.Map;

            // The scenery is placed before the first state starts, so the state finds the train,
            // tracks and clouds already where the save game puts them.
            InitialiseMapScenery();

            // The initialisation state starts before IsReady is set, so its Start has run before
            // Update first ticks it.
            SetState(m_initialisationState);
            IsReady = true;

            // Started last; the loop runs for as long as this behaviour lives.
            StartCoroutine(HandleBackButtonCoroutine());
        }

        private void Update()
        {
            if(!IsReady)
            {
                return;
            }

            // Energy, tracks and counters are refreshed before the state ticks, so the state reads
            // this frame's values.
            UpdateEnergy();
            // May finish tracks and move the tutorial step on, which can change the current state
            // before it is ticked below.
            UpdateTrackBuilding();
            UpdateCurrencyDisplays();

            if(m_currentState != null)
            {
                m_currentState.Update(this);
            }
        }

        private SaveGame GetSaveGame()
        {
            return SingletonManager.Get<SaveGameBehaviour>().Data;
        }

        private SettingData GetSettingData()
        {
            return SingletonManager.Get<SettingData>();
        }

        #region States

        /// <summary>
        /// The old state always finishes before the new state starts.
        /// </summary>
        private void SetState(I_MapMediatorState mediatorState)
        {
            // The outgoing state always gets Finish first. Setting the state that is already
            // current finishes it and then starts it again.
            if(m_currentState != null)
            {
                m_currentState.Finish(this);
            }

            m_currentState = mediatorState;
            // Start runs with m_currentState already set, so a state that calls SetState from its
            // own Start replaces itself cleanly.
            m_currentState.Start(this);
        }

        private void PushPreviousStateToStack()
        {
            // Nothing is pushed when there is no current state yet.
            if(m_currentState != null)
            {
                m_stateStack.Add(m_currentState);
            }
        }

        /// <summary>
        /// Pops the most recent pushed state and starts it again. With an empty stack the map
        /// returns to navigation.
        /// </summary>
        public void GoBackToPreviousState()
        {
            // For example, with the stack [navigation, unlock now], going back restarts the unlock
            // now state and leaves [navigation].
            int stackSize = m_stateStack.Count;
            if(0 == stackSize)
            {
                StartNavigation();
                return;
            }

            int newStackSize = stackSize - 1;
            I_MapMediatorState previousState = m_stateStack[newStackSize];
            // Removed before SetState, so a state that pushes again from its Start does not find
            // itself still on the stack.
            m_stateStack.RemoveAt(newStackSize);

            SetState(previousState);
        }

        public bool IsInNavigationState()
        {
            // Compares object identity with the single navigation state instance.
            return m_currentState == m_navigationState;
        }

        /// <summary>
        /// Navigation is the resting state, so nothing stays on the stack below it.
        /// </summary>
        public void StartNavigation()
        {
            // Cleared first, so a later GoBackToPreviousState never returns to a popup from before
            // navigation.
            m_stateStack.Clear();
            SetState(m_navigationState);
        }

        public void StartShopPopup(ShopSection shopSection)
        {
            m_shopSection = shopSection;
            // The state showing now is kept so that GoBackToPreviousState can restart it once the
            // shop is left.
            PushPreviousStateToStack();
            SetState(m_shopPopupState);
        }

        public void StartRateUsPopup()
        {
            // Replaces the current state without pushing it, so going back from here restarts
            // whatever was pushed earlier, or navigation if nothing was.
            SetState(m_rateUsState);
        }

        public void StartCluePiecesPrompt()
        {
            // Like the rate us popup, this does not push the current state.
            SetState(m_cluePiecesPromptPopupState);
        }

        public void StartBorderPointAskFriendsPopup()
        {
            // Pushes the border point state showing now, so going back returns to it.
            PushPreviousStateToStack();
            SetState(m_borderPointAskFriendsPopupState);
        }

        public void StartBorderPointChallengesPopup()
        {
            // Pushes the state showing now, as the ask friends popup does.
            PushPreviousStateToStack();
            SetState(m_borderPointChallengesPopupState);
        }

        public void StartBorderPointUnlockNowPopup()
        {
            PushPreviousStateToStack();
            // Pushes the state showing now, as the other border point popups do.
            SetState(m_borderPointUnlockNowPopupState);
        }

        public void StartLockedLocationPopup(string locationName)
        {
            // The current location is set before the state starts, because the popup states read
            // the location from there.
            LocationHelper.SetCurrentLocation(locationName);
            SetState(m_lockedLocationPopupState);
        }

        /// <summary>
        /// Border points have their own popup state; every other unlocked location shares one.
        /// </summary>
        public void StartUnlockedLocationPopup(string locationName)
        {
            // Set before choosing, so both popup states read the same current location.
            LocationHelper.SetCurrentLocation(locationName);

            if(LocationHelper.IsLocationBorderPoint(locationName))
            {
                SetState(m_unlockedBorderPointPopupState);
            }
            else
            {
                SetState(m_unlockedLocationPopupState);
            }
        }

        public void StartUnlockingLocationWithCluesState()
        {
            SetState(m_unlockingLocationWithCluesState);
        }

        public void StartHiddenObjectSceneTransition()
        {
            SetState(m_hiddenObjectSceneTransitionState);
        }

        public void StartDialogueScene(string triggerLocationName)
        {
            // The trigger name is given before the state starts, since Start reads it.
            m_dialogueSceneState.SetTriggerLocationName(triggerLocationName);
            SetState(m_dialogueSceneState);
        }

        public void StartFriendChallenge(SocialRequest socialRequest)
        {
            // The request is stored on the reused state before it starts.
            m_friendChallengeState.SetSocialRequest(socialRequest);
            SetState(m_friendChallengeState);
        }

        public bool ShouldStartTutorialState()
        {
            // True for every step before the tutorial is finished.
            return !TutorialHelper.IsTutorialFinished();
        }

        /// <summary>
        /// A dialogue that was left when the game stopped is offered again through its arrow step,
        /// the same way leaving it with the back button does.
        /// </summary>
        public void StartTutorialStateFromGameRestart()
        {
            // Dialogue steps are turned into their arrow steps. Any other step is kept as it is
            // and goes straight to the chooser below.
            switch(TutorialHelper.GetTutorialState())
            {
                case SaveGame.TutorialState.TrainStationCongratulations:
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.TrainStationCongratulationsArrow);
                    break;
                case SaveGame.TutorialState.LetsUnlockTheBank:
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.LetsUnlockTheBankArrow);
                    break;
                case SaveGame.TutorialState.BankUnlockedWithClues:
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.BankUnlockedWithCluesArrow);
                    break;
                case SaveGame.TutorialState.BankVaultIntroDialogue:
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.BankVaultIntroDialogueArrow);
                    break;
                case SaveGame.TutorialState.NeedMoreCluesDialogue:
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.NeedMoreCluesDialogueArrow);
                    break;
            }

            // The step, changed or not, now picks the map state.
            StartTutorialStateFromInsideTutorial();
        }

        /// <summary>
        /// Picks the map state for the saved tutorial step. Arrow steps and steps the map has no
        /// special handling for go to navigation, which places the arrow.
        /// </summary>
        public void StartTutorialStateFromInsideTutorial()
        {
            // The steps listed first are dialogue steps, and each plays its dialogue at the
            // current location.
            switch(TutorialHelper.GetTutorialState())
            {
                case SaveGame.TutorialState.IntroDialogue:
                case SaveGame.TutorialState.TrainStationCongratulations:
                case SaveGame.TutorialState.LetsUnlockTheBank:
                case SaveGame.TutorialState.LetsUnlockTheBankAuto:
                case SaveGame.TutorialState.BankUnlockedWithClues:
                case SaveGame.TutorialState.BankVaultIntroDialogue:
                case SaveGame.TutorialState.NeedMoreCluesDialogue:
                    StartDialogueScene(LocationHelper.GetCurrentLocationName());
                    break;

                // Any step of the first tutorial round sends the player back into that round.
                case SaveGame.TutorialState.TrainStationHOSStarted:
                case SaveGame.TutorialState.TrainStationHOSFindFirstItem:
                case SaveGame.TutorialState.TrainStationHOSHintSystem:
                case SaveGame.TutorialState.TrainStationHOSFindRemainingItemsInfoBox:
                case SaveGame.TutorialState.TrainStationHOSFindRemainingItems:
                {
                    // A round left part way (restart or back key) starts again from its first step.
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.TrainStationHOSStarted);
                    // The tutorial round is always the train station. Its game mode comes from
                    // that location, and with no challenge type set, the transition state loads
                    // the current location's level and energy cost.
                    LocationHelper.SetCurrentLocation("ENG_trainStation");
                    GameState gameState = SingletonManager.Get<GameState>();
                    gameState.GameMode = LocationHelper.GetCurrentLocationGameMode();
                    gameState.SetHOSChallengeType(GameState.HOSChallengeType.None);
                    StartHiddenObjectSceneTransition();
                    break;
                }

                // Both steps reopen the locked bank vault popup, where the arrow points at its
                // unlock button.
                case SaveGame.TutorialState.UnlockTheBankArrowOnDialog:
                case SaveGame.TutorialState.LetsGoToTheBank:
                    StartLockedLocationPopup("ENG_bankVault");
                    break;

                case SaveGame.TutorialState.BankVaultHOS1_Started:
                    // A round left before its box is closed starts again from its play arrow.
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.BankVaultPlayArrow1);
                    // The unlocked popup is opened with the play arrow step already set.
                    StartUnlockedLocationPopup("ENG_bankVault");
                    break;

                // The player is already at the bank vault's play arrow, so its unlocked popup
                // opens again.
                case SaveGame.TutorialState.BankVaultPlayArrow1:
                case SaveGame.TutorialState.BankVaultHOS2_PlayArrow:
                    StartUnlockedLocationPopup("ENG_bankVault");
                    break;

                // Also covers steps that wait for something else, such as BuildingTracksToBank,
                // where UpdateTrackBuilding moves the tutorial on.
                default:
                    StartNavigation();
                    break;
            }
        }

        /// <summary>
        /// After a tutorial dialogue the tutorial moves on to its next step, and that step picks
        /// the next state. Outside the tutorial the story scene counts as played and the map goes
        /// back to navigation.
        /// </summary>
        public void OnDialogueSceneFinished()
        {
            GameState gameState = SingletonManager.Get<GameState>();
            gameState.DialogueSceneWasStartedFromTheMap = false;
            // Both dialogue flags are cleared before any next state starts, so they do not carry
            // over to a later scene or dialogue.
            gameState.DialogueSceneIsTakingPlaceOnTheMap = false;

            if(TutorialHelper.IsTutorialFinished())
            {
                // Outside the tutorial the save game records the story scene as played, which
                // moves the next dialogue index on.
                GetSaveGame().OnDialogueSceneFinished();
                StartNavigation();
                return;
            }

            // Each finished dialogue moves to the step that follows it, and the chooser below then
            // acts on that step. For example, IntroDialogue becomes TrainStationHOSStarted, and
            // the chooser loads the train station round.
            switch(TutorialHelper.GetTutorialState())
            {
                case SaveGame.TutorialState.IntroDialogue:
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.TrainStationHOSStarted);
                    break;
                case SaveGame.TutorialState.TrainStationCongratulations:
                    // LetsUnlockTheBankArrow matches no chooser case, so the map goes to
                    // navigation, which places the arrow.
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.LetsUnlockTheBankArrow);
                    break;
                case SaveGame.TutorialState.LetsUnlockTheBank:
                case SaveGame.TutorialState.LetsUnlockTheBankAuto:
                    // Both ways into this dialogue lead to the same arrow on the map.
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.UnlockTheBankArrowOnMapAuto);
                    break;
                case SaveGame.TutorialState.BankUnlockedWithClues:
                    // The step changes before StartTrackBuildingIfAppropriate, so
                    // UpdateTrackBuilding can spot the built bank tracks from the next frame.
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.BuildingTracksToBank);
                    StartTrackBuildingIfAppropriate();
                    break;
                case SaveGame.TutorialState.BankVaultIntroDialogue:
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.BankVaultPlayArrow1);
                    break;
                // The last tutorial dialogue ends the tutorial. It returns early because the
                // chooser has nothing to pick for the finished step.
                case SaveGame.TutorialState.NeedMoreCluesDialogue:
                    TutorialHelper.SetTutorialState(SaveGame.TutorialState.Finished);
                    StartNavigation();
                    return;
            }

            // Steps not listed above keep their value and are chosen again as they are.
            StartTutorialStateFromInsideTutorial();
        }

        #endregion States

        #region Input From The Map

        private bool IsSceneSwitching()
        {
            // A missing scene manager counts as no switch in progress.
            SceneManager sceneManager = SingletonManager.Get<SceneManager>();
            return sceneManager != null && sceneManager.IsSwitching();
        }

        public void OnLocationClicked(string locationName)
        {
            // Clicks during a scene switch are dropped, so no state starts work while the map is
            // leaving.
            if(IsSceneSwitching() || m_currentState == null)
            {
                return;
            }

            // Each state decides what a click means, such as opening a popup in navigation or
            // doing nothing during a sequence.
            m_currentState.OnLocationClicked(locationName, this);
        }

        /// <summary>
        /// Clicks the location as if the player had, from navigation.
        /// </summary>
        public void AutoClickLocation(string locationName)
        {
            // The clue pieces prompt flag is cleared and navigation started before the click, so
            // the click is handled by the navigation state whatever was showing.
            ClearShouldShowCluePiecesPromptFlag();
            StartNavigation();
            OnLocationClicked(locationName);
        }

        public void OnPopupCloseButtonClicked()
        {
            if(IsSceneSwitching() || m_currentState == null)
            {
                return;
            }

            // Popup buttons are forwarded to the current state, which owns the popup on screen.
            m_currentState.OnPopupCloseButtonClicked(this);
        }

        public void OnPopupMainButtonClicked()
        {
            if(IsSceneSwitching() || m_currentState == null)
            {
                return;
            }

            m_currentState.OnPopupMainButtonClicked(this);
        }

        /// <summary>
        /// With the back button confirmation open, button 1 confirms leaving the map; otherwise
        /// the current state has it.
        /// </summary>
        public void OnPopupButton01Clicked()
        {
            if(IsSceneSwitching() || m_currentState == null)
            {
                return;
            }

            // The popup field is checked rather than the state, because the confirmation sits over
            // whatever state is current.
            if(m_backButtonConfirmationPopup != null)
            {
                HideBackButtonConfirmationPopup();
                // The popup is removed before the title screen transition starts.
                m_titleScreenTransition.TransitionToScene();
                return;
            }

            // Reached only when no back button confirmation is open.
            m_currentState.OnPopupButton01Clicked(this);
        }

        /// <summary>
        /// With the back button confirmation open, button 2 cancels it; otherwise the current
        /// state has it.
        /// </summary>
        public void OnPopupButton02Clicked()
        {
            if(IsSceneSwitching() || m_currentState == null)
            {
                return;
            }

            if(m_backButtonConfirmationPopup != null)
            {
                HideBackButtonConfirmationPopup();
                return;
            }

            m_currentState.OnPopupButton02Clicked(this);
        }

        public void OnPopupButton03Clicked()
        {
            if(IsSceneSwitching() || m_currentState == null)
            {
                return;
            }

            m_currentState.OnPopupButton03Clicked(this);
        }

        public void OnPopupButton04Clicked()
        {
            if(IsSceneSwitching() || m_currentState == null)
            {
                return;
            }

            m_currentState.OnPopupButton04Clicked(this);
        }

        public void OnPremiumCurrencyDisplayClicked(MapPremiumCurrencyDisplay premiumCurrencyDisplay)
        {
            if(IsSceneSwitching() || m_currentState == null)
            {
                return;
            }

            // The state decides, for example whether to open the shop from this counter.
            m_currentState.OnPremiumCurrencyDisplayClicked(this);
        }

        public void OnEnergyDisplayClicked(MapEnergyDisplay energyDisplay)
        {
            if(IsSceneSwitching() || m_currentState == null)
            {
                return;
            }

            // Handled by the current state, like the currency counter.
            m_currentState.OnEnergyDisplayClicked(this);
        }

        public void RegisterMapSocialMediator(MapSocialMediator mapSocialMediator)
        {
            // A later call replaces the earlier mediator.
            m_mapSocialMediator = mapSocialMediator;
        }

        public void SendGameEvent(System.Enum eventType)
        {
            try
            {
                // Before the router is ready the event is not sent and only an assertion reports
                // it.
                if(SingletonManager.IsReady<GameEventRouter>())
                {
                    SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
                }
                else
                {
                    // The assertion message names the event that could not be sent.
                    DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
                }
            }
            catch(Exception ex)
            {
                // Any exception thrown by sending is logged and not rethrown, so the calling
                // sequence or state carries on.
                Logging.LogError("MapMediator: SendGameEvent: exception: " + ex.ToString());
            }
        }

        #endregion Input From The Map

        #region Back Button

        /// <summary>
        /// Each Escape press goes first to networking, the social manager, the social helper, the
        /// map's social screens and the story replay menu. Only if none of them handles it does
        /// the map act: an open confirmation is cancelled, otherwise the current state decides.
        /// </summary>
        private IEnumerator HandleBackButtonCoroutine()
        {
            while(true)
            {
                // Yields first, so the key is checked once each frame.
                yield return null;

                // Key presses during a scene switch are ignored.
                if(Input.GetKeyDown(KeyCode.Escape) && !IsSceneSwitching())
                {
                    // Each handler is asked only if every one before it declined, so one press is
                    // handled at most once.
                    bool backButtonWasHandledBySomethingElse = SingletonManager.Get<SetupNetworking>().HandleBackButton();

                    if(!backButtonWasHandledBySomethingElse)
                    {
                        backButtonWasHandledBySomethingElse = SingletonManager.Get<SocialManager>().HandleBackButton();
                    }

                    if(!backButtonWasHandledBySomethingElse)
                    {
                        backButtonWasHandledBySomethingElse = SocialHelper.HandleBackButton();
                    }

                    if(!backButtonWasHandledBySomethingElse && m_mapSocialMediator != null)
                    {
                        // The map's social screens get the key before the story replay menu and
                        // before the map states.
                        backButtonWasHandledBySomethingElse = m_mapSocialMediator.HandleBackButton(this);
                    }

                    if(!backButtonWasHandledBySomethingElse && m_replayStoryMediator != null)
                    {
                        backButtonWasHandledBySomethingElse = m_replayStoryMediator.HandleBackButton();
                    }

                    if(!backButtonWasHandledBySomethingElse)
                    {
                        if(m_backButtonConfirmationPopup != null)
                        {
                            HideBackButtonConfirmationPopup(); // As if the player clicked 'Cancel'
                        }
                        else if(m_currentState != null)
                        {
                            // The state may, for example, ask to leave the map through
                            // ShowBackButtonConfirmationPopup.
                            m_currentState.OnBackButtonClicked(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks whether to leave the map. The asking state stays current underneath; the popup's
        /// buttons are caught before they reach it.
        /// </summary>
        public void ShowBackButtonConfirmationPopup(I_MapMediatorState mediatorState)
        {
            // A second request while the popup is open is ignored.
            if(m_backButtonConfirmationPopup != null)
            {
                return;
            }

            // The map cannot be dragged or zoomed under the popup.
            DisableZoomingAndScrolling();
            m_backButtonConfirmationPopup = InstantiatePopupPrefab(m_backButtonConfirmationPopupPrefab);
            // Set up with this mediator so that its buttons call OnPopupButton01Clicked (leave)
            // and OnPopupButton02Clicked (cancel).
            m_backButtonConfirmationPopup.GetComponent<SettingsMenuConfirmationPopup>().Initialise(this);
        }

        private void HideBackButtonConfirmationPopup()
        {
            // The field is cleared after Destroy, since the input handlers test the field to know
            // whether the popup is open.
            Destroy(m_backButtonConfirmationPopup);
            m_backButtonConfirmationPopup = null;

            // Zooming and scrolling return only in navigation after the tutorial; other states
            // keep whatever they set.
            if(IsInNavigationState() && TutorialHelper.IsTutorialFinished())
            {
                EnableZoomingAndScrolling();
            }
        }

        #endregion Back Button

        #region Initialisation

        /// <summary>
        /// Sets the scenery that follows progress (train, tracks, countries, clouds) to where the
        /// save game says the player is, without any animation.
        /// </summary>
        private void InitialiseMapScenery()
        {
            SaveGame saveGame = GetSaveGame();
            string lastUnlockedLocationName = saveGame.GetLastUnlockedLocationName();
            // A last unlocked name that is not on the route leaves all the progress scenery at its
            // scene defaults.
            if(!LocationList.Contains(lastUnlockedLocationName))
            {
                return;
            }

            // Takes the three letter prefix, so "FRA_chateau" gives "FRA".
            string countryIdentifier = GetCountryForLocation(lastUnlockedLocationName);

            // The country is shown fully unlocked and the cloud wall is moved at once, with no
            // animation.
            m_countryUnlockLogic.SetCountryUnlockRatio(countryIdentifier, 1.0f);
            m_cloudWall.MoveWallImmediate(countryIdentifier);
            // The train sits at the last unlocked location at full ratio. The fourth argument is
            // true for names containing "entrance", the same test that opens a country when a
            // location is fully unlocked.
            m_trainMovementLogic.SetTrainMovementRatio(lastUnlockedLocationName, 1.0f, null, lastUnlockedLocationName.Contains("entrance"), true);

            // Every fully unlocked location shows its unlocked scenery; the other states show
            // none.
            foreach(SaveGame.LocationStatus locationStatus in saveGame.GetLocationStatuses())
            {
                if(locationStatus.State == SaveGame.LocationState.FullyUnlocked)
                {
                    m_locationUnlockLogic.UnlockLocation(locationStatus.Name);
                }
            }

            // Only the next locked location's tracks are set here, at their current build ratio;
            // for example, half the build time gone shows half the track.
            string nextLocationName = LocationHelper.GetNextLockedLocationName();
            if(LocationList.Contains(nextLocationName))
            {
                m_trackUnlockLogic.SetTrackUnlockRatio(nextLocationName, GetTrackBuildingRatio(nextLocationName));
            }
        }

        public void InitialisePremiumCurrencyDisplay()
        {
            GameState gameState = SingletonManager.Get<GameState>();
            // The PGC earnt in the last round is left out, so the coin pieces can count up. For
            // example, a save game of 120 with 5 earnt shows 115, and five landings bring it to
            // 120.
            m_displayedPremiumCurrency = GetSaveGame().PremiumCurrency - gameState.PGCEarntDuringHiddenObjectScene;
            m_premiumCurrencyDisplay.Initialise(this, m_displayedPremiumCurrency);
        }

        public void InitialiseEnergyDisplay()
        {
            // Energy is shown as saved; it has no earnt amount to fly in.
            m_displayedEnergy = GetSaveGame().Energy;
            m_energyDisplay.Initialise(this, m_displayedEnergy);
        }

        public void InitialiseClueDisplay()
        {
            GameState gameState = SingletonManager.Get<GameState>();
            // Clues earnt in the round are left out for the same reason as the PGC.
            m_displayedClues = GetSaveGame().Clues - gameState.CluesEarntDuringHiddenObjectScene;
            m_clueDisplay.Initialise(this, m_displayedClues);
        }

        public void InitialiseLocationButtons()
        {
            // Cleared first so that a repeated call does not list any button twice.
            m_locationButtons.Clear();
            // The true argument includes inactive children, so hidden locations are found too.
            m_locationButtons.AddRange(m_mapRoot.GetComponentsInChildren<MapLocationButton>(true));
            foreach(MapLocationButton locationButton in m_locationButtons)
            {
                locationButton.Initialise(this);
                // Each button is set up and then drawn from the save game at once.
                locationButton.UpdateVisualState();
            }
        }

        public void InitialiseLocationMarkers()
        {
            // Cleared and refilled the same way as the buttons.
            m_locationMarkers.Clear();
            m_locationMarkers.AddRange(m_mapRoot.GetComponentsInChildren<MapLocationMarker>(true));
            foreach(MapLocationMarker locationMarker in m_locationMarkers)
            {
                locationMarker.Initialise(this);
                locationMarker.UpdateVisualState();
            }
        }

        public void InitialiseLocationBubbles()
        {
            // Cleared and refilled the same way as the buttons.
            m_locationBubbles.Clear();
            m_locationBubbles.AddRange(m_mapRoot.GetComponentsInChildren<MapLocationBubble>(true));
            foreach(MapLocationBubble locationBubble in m_locationBubbles)
            {
                locationBubble.Initialise(this);
                locationBubble.UpdateVisualState();
            }
        }

        public void InitialiseCountDownReward()
        {
            m_pigeonHoleMediator.Initialise(this);
        }

        /// <summary>
        /// Called after any change of a location's state, so buttons, markers and bubbles redraw
        /// together.
        /// </summary>
        private void UpdateLocationVisualStates()
        {
            foreach(MapLocationButton locationButton in m_locationButtons)
            {
                locationButton.UpdateVisualState();
            }

            foreach(MapLocationMarker locationMarker in m_locationMarkers)
            {
                locationMarker.UpdateVisualState();
            }

            foreach(MapLocationBubble locationBubble in m_locationBubbles)
            {
                locationBubble.UpdateVisualState();
            }
        }

        private MapLocationButton FindLocationButton(string locationName)
        {
            // A linear search that returns the first button with the name, or null when none
            // matches.
            foreach(MapLocationButton locationButton in m_locationButtons)
            {
                if(locationButton.GetLocationName() == locationName)
                {
                    return locationButton;
                }
            }

            return null;
        }

        /// <summary>
        /// The welcome back popup is shown once for each game version, and only to players who
        /// have finished the tutorial.
        /// </summary>
        public bool ShouldShowWelcomeBackPopup()
        {
            // Never during the tutorial.
            if(!TutorialHelper.IsTutorialFinished())
            {
                return false;
            }

            string displayedForVersion = UnityEngine.PlayerPrefs.GetString(WELCOME_SCREEN_VERSION_KEY, string.Empty);
            // Shown whenever the stored version differs from the running bundle version, so each
            // change of version shows it once more.
            return displayedForVersion != GetGameVersion();
        }

        public void MarkWelcomeScreenDisplayedForThisVersion()
        {
            UnityEngine.PlayerPrefs.SetString(WELCOME_SCREEN_VERSION_KEY, GetGameVersion());
            // Saved at once, so the mark survives the game stopping right after.
            UnityEngine.PlayerPrefs.Save();
        }

        private string GetGameVersion()
        {
            return SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings.bundleVersion;
        }

        public void StartWelcomeBackPopup()
        {
            // The assertion only reports a second popup; a new one is still created and replaces
            // the reference.
            if(m_welcomeBackPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate welcome back popup when there still is one!");
            }

            // Sent before the popup exists, in the same order the open and close events pair up.
            SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            m_welcomeBackPopup = InstantiatePopupPrefab(m_welcomeBackPopupPrefab);
            m_welcomeBackPopup.GetComponent<WelcomeBackPopup>().Initialise(this);
        }

        /// <summary>
        /// Closing the welcome back popup marks it seen and lets the initialisation go on.
        /// </summary>
        public void ContinueAfterWelcomeBackPopup()
        {
            SendGameEvent(MapGameEvent.DialogCloseButtonPressed);
            SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);

            // Destroyed before the initialisation continues, so the next step starts with the
            // popup gone.
            Destroy(m_welcomeBackPopup);
            m_welcomeBackPopup = null;

            MarkWelcomeScreenDisplayedForThisVersion();
            // Hands control back to the initialisation state.
            m_initialisationState.ContinueInitialisation(this);
        }

        /// <summary>
        /// Flies the clues and PGC earnt in the hidden object scene from the current location to
        /// their counters, clears the amounts, then lets the initialisation state go on.
        /// </summary>
        public void ShowCluesAndPGCEarntFromHiddenObjectScene()
        {
            StartCoroutine(ShowCluesAndPGCEarntCoroutine());
        }

        private IEnumerator ShowCluesAndPGCEarntCoroutine()
        {
            GameState gameState = SingletonManager.Get<GameState>();
            // Every piece starts at the current location's button, or at the origin if that
            // location has no button.
            Vector3 location = GetCurrentLocationPosition();

            // The counters start below the save game and count up as pieces land, so they must
            // not follow the save game until both trails are done.
            m_isShowingCurrencyEarntInHiddenObjectScene = true;

            // Clues fly first. Each yield waits until all pieces in flight have landed, so the
            // coins begin only after the last clue arrives.
            if(gameState.CluesEarntDuringHiddenObjectScene > 0)
            {
                ParticleTrailParameters clueParameters = new ParticleTrailParameters
                {
                    Location = location,
                    ChangeAmount = gameState.CluesEarntDuringHiddenObjectScene
                };
                yield return StartCoroutine(ClueParticleTrailCoroutine(clueParameters));
            }

            if(gameState.PGCEarntDuringHiddenObjectScene > 0)
            {
                ParticleTrailParameters pgcParameters = new ParticleTrailParameters
                {
                    Location = location,
                    ChangeAmount = gameState.PGCEarntDuringHiddenObjectScene
                };
                yield return StartCoroutine(PGCParticleTrailCoroutine(pgcParameters));
            }

            // The amounts are cleared only after both trails have landed, so they are shown once,
            // and a later InitialiseClueDisplay or InitialisePremiumCurrencyDisplay starts from
            // the full save value.
            gameState.CluesEarntDuringHiddenObjectScene = 0;
            gameState.PGCEarntDuringHiddenObjectScene = 0;
            // From here UpdateCurrencyDisplays follows the save game again, and it now matches the
            // counters.
            m_isShowingCurrencyEarntInHiddenObjectScene = false;

            // The initialisation state goes on only after the counters are final.
            m_initialisationState.ContinueInitialisation(this);
        }

        private Vector3 GetCurrentLocationPosition()
        {
            MapLocationButton locationButton = FindLocationButton(LocationHelper.GetCurrentLocationName());
            if(locationButton == null)
            {
                // The origin stands in when the location has no button.
                return Vector3.zero;
            }

            return locationButton.transform.position;
        }

        #endregion Initialisation

        #region Queries

        public bool ShouldShowCluePiecesPrompt()
        {
            // Read from the save game's train station prompt flag.
            return GetSaveGame().ShouldShowMoreCluesAtTrainStationPrompt;
        }

        public void ClearShouldShowCluePiecesPromptFlag()
        {
            // Cleared through the save game, so the prompt does not show again.
            GetSaveGame().ClearShouldShowMoreCluesAtTrainStationPromptFlag();
        }

        public bool ShouldShowRateUsPopup()
        {
            return GetSaveGame().ShouldAskForRating;
        }

        /// <summary>
        /// The player stands at the last unlocked location, it is a border point, the country
        /// beyond it is still locked, and one of the border tasks is done.
        /// </summary>
        public bool PlayerIsAtBorderAndBorderTaskIsComplete()
        {
            // All the position checks are made by IsPlayerAtLockedBorder first.
            if(!IsPlayerAtLockedBorder())
            {
                return false;
            }

            return BorderPointHelper.HasBorderPointChallengesTaskBeenCompleted(null) || BorderPointHelper.HasAskFriendsTaskBeenCompleted(null);
        }

        public bool PlayerIsAtBorderPointAndJustDoneAChallenge()
        {
            // True right after a border point challenge was attempted, while the player still
            // stands at the locked border.
            return IsPlayerAtLockedBorder() && SingletonManager.Get<GameState>().IsAttemptingBorderPointChallenge();
        }

        private bool IsPlayerAtLockedBorder()
        {
            SaveGame saveGame = GetSaveGame();
            // The player must stand at the last unlocked location itself; standing at an earlier
            // border point does not count.
            string currentLocationName = saveGame.CurrentLocationName;

            if(!LocationList.Contains(currentLocationName) || currentLocationName != saveGame.GetLastUnlockedLocationName())
            {
                return false;
            }

            // For example, standing at the last unlocked location, which is a border point, with
            // the next location still locked gives true.
            return LocationHelper.IsLocationBorderPoint(currentLocationName) && LocationHelper.IsNextLocationLocked();
        }

        /// <summary>
        /// Friend challenges at a location open once all its clues are earnt.
        /// </summary>
        public bool AreFriendChallengesAvailable()
        {
            return LocationHelper.GetCurrentLocationHasEarntAllClues();
        }

        public bool HasNoFriendsToChallenge()
        {
            List<LeaderboardData> friends = SingletonManager.Get<SocialManager>().GetFriendsPlayingFor(LocationHelper.GetCurrentLocationName());
            // A null list and an empty list both mean there is no one to challenge.
            return friends == null || friends.Count == 0;
        }

        public int GetDistanceInFrontOfPlayer(string locationName)
        {
            // Answered by the save game.
            return GetSaveGame().GetDistanceInFrontOfPlayer(locationName);
        }

        /// <summary>
        /// Challenges are played where the challenge says: a border point challenge at its
        /// challenge location, a friend or character challenge at the location it was sent from.
        /// Anything else plays the current location.
        /// </summary>
        public string GetHOSTransitionLevelToLoadName()
        {
            GameState gameState = SingletonManager.Get<GameState>();

            if(gameState.IsAttemptingBorderPointChallenge())
            {
                return BorderPointHelper.GetBorderPointChallengeLevelToLoadName();
            }

            if(gameState.IsAttemptingFriendChallenge() || gameState.IsAttemptingCharacterChallenge())
            {
                // L is an index into LocationList, the same order as the save game's location
                // statuses.
                return LocationHelper.GetLevelToLoadName(LocationList[gameState.ChallengeSocialRequest.ChallengeRequestData.L]);
            }

            return LocationHelper.GetCurrentLevelToLoadName();
        }

        public int GetHOSTransitionEnergyCostForLocation()
        {
            // Chooses the cost the same way the level is chosen, so a challenge's level and cost
            // always come from the same source.
            GameState gameState = SingletonManager.Get<GameState>();

            if(gameState.IsAttemptingBorderPointChallenge())
            {
                return BorderPointHelper.GetEnergyCostForBorderPointChallenge();
            }

            if(gameState.IsAttemptingFriendChallenge() || gameState.IsAttemptingCharacterChallenge())
            {
                // The challenge's own location index sets the cost, not the current location.
                return LocationHelper.GetEnergyCostForLocationFromIndex(gameState.ChallengeSocialRequest.ChallengeRequestData.L);
            }

            return LocationHelper.GetEnergyCostForCurrentLocation();
        }

        #endregion Queries

        #region Camera

        public void SetCameraToLocation(string locationName, bool cameraIsInstant)
        {
            // The navigation state asks every frame during the tutorial, also for steps without a
            // location, so a name without a button is passed over quietly.
            MapLocationButton locationButton = FindLocationButton(locationName);
            if(locationButton == null)
            {
                return;
            }

            // The controller either jumps to the button or moves there over time.
            m_cameraController.SetTargetPosition(locationButton.transform.position, cameraIsInstant);
        }

        public void SetCameraToCurrentLocation()
        {
            // Always instant.
            SetCameraToLocation(LocationHelper.GetCurrentLocationName(), true);
        }

        public void SetCameraToLastUnlockedLocation(bool cameraIsInstant)
        {
            // The caller picks whether the move is instant.
            SetCameraToLocation(GetSaveGame().GetLastUnlockedLocationName(), cameraIsInstant);
        }

        public void EnableZoomingAndScrolling()
        {
            // Hands zooming and scrolling back to the player through the camera controller.
            m_cameraController.EnableUserInput();
        }

        public void DisableZoomingAndScrolling()
        {
            m_cameraController.DisableUserInput();
        }

        /// <summary>
        /// The button's place on screen, given in the GUI camera's space so that GUI popups (the
        /// tutorial arrow) can be put over it.
        /// </summary>
        public Vector3 GetLocationButtonPositionInGUISpace(string locationName)
        {
            MapLocationButton locationButton = FindLocationButton(locationName);
            if(locationButton == null)
            {
                return Vector3.zero;
            }

            // The button's world position is turned into a screen point by the map camera, then
            // into GUI world space by the GUI camera.
            Vector3 screenPosition = m_mapCamera.WorldToScreenPoint(locationButton.transform.position);
            Vector3 guiPosition = m_guiCamera.ScreenToWorldPoint(screenPosition);
            // Z is flattened so the result lies on the GUI plane.
            guiPosition.z = 0.0f;
            return guiPosition;
        }

        /// <summary>
        /// Shows the border point the player stands at, with its popup.
        /// </summary>
        public void HighlightBorderPoint()
        {
            // The border point is the last unlocked location, where the player stands.
            string borderPointName = GetSaveGame().GetLastUnlockedLocationName();
            // The camera jumps there before the popup opens.
            SetCameraToLocation(borderPointName, true);
            StartUnlockedLocationPopup(borderPointName);
        }

        /// <summary>
        /// Shows the next locked location, with its popup.
        /// </summary>
        public void HighlightLockedLocation()
        {
            // The next locked location is looked up from the save game's progress.
            string lockedLocationName = LocationHelper.GetNextLockedLocationName();
            SetCameraToLocation(lockedLocationName, true);
            StartLockedLocationPopup(lockedLocationName);
        }

        public void MoveToBestLocationToGetMoreClues()
        {
            // The save game picks the best location, given the current one, and the camera moves
            // there over time instead of jumping.
            string bestLocationName = GetSaveGame().GetBestLocationToGetMoreClues(LocationHelper.GetCurrentLocationName());
            SetCameraToLocation(bestLocationName, false);
            // Opens that location's unlocked popup.
            StartUnlockedLocationPopup(bestLocationName);
        }

        #endregion Camera

        #region Location Unlocking

        /// <summary>
        /// The lock on the current location's button wobbles before the locked location popup
        /// opens.
        /// </summary>
        public void StartLockedLocationPopupSequence()
        {
            StartCoroutine(LockedLocationPopupSequenceCoroutine());
        }

        private IEnumerator LockedLocationPopupSequenceCoroutine()
        {
            // A location with no button gets no animation, but the sound event and the wait still
            // happen.
            MapLocationButton locationButton = FindLocationButton(LocationHelper.GetCurrentLocationName());
            if(locationButton != null)
            {
                locationButton.PlayLockHitAnimation();
            }
            SendGameEvent(MapGameEvent.LockedLockWobble);

            // The locked popup waits for the wobble to end.
            yield return new WaitForSeconds(LOCK_HIT_ANIMATION_TIME);

            // The player may have left the popup state while the lock wobbled.
            if(m_currentState == m_lockedLocationPopupState)
            {
                // The popup opens only if that state is still current; otherwise the wobble ends
                // with no popup.
                m_lockedLocationPopupState.ActuallyStartState(this);
            }
        }

        /// <summary>
        /// Clues fly from the clue counter to the current location, the clues are paid, the lock
        /// opens and track building starts.
        /// </summary>
        public void StartUnlockingLocationWithCluesSequence()
        {
            StartCoroutine(UnlockingLocationWithCluesCoroutine());
        }

        private IEnumerator UnlockingLocationWithCluesCoroutine()
        {
            // The location is taken once at the start, so every step of the sequence works on the
            // same location.
            string locationName = LocationHelper.GetCurrentLocationName();
            MapLocationButton locationButton = FindLocationButton(locationName);
            // Without a button the trail ends at the origin and no lock animation plays.
            Vector3 locationPosition = (locationButton != null) ? locationButton.transform.position : Vector3.zero;

            SendGameEvent(MapGameEvent.UnlockingCluePieceTrail);
            // The trail is visual only. It is not counted as a piece in flight, so this coroutine
            // waits the trail's move time itself.
            AddParticleTrail(m_clueDisplay.GetCluePosition(), locationPosition, MapParticleTrail.TrailType.Clue, CLUE_TRAIL_MOVE_TIME);
            yield return new WaitForSeconds(CLUE_TRAIL_MOVE_TIME);

            // Clues are paid only once the trail has arrived, at the cost of unlocking the current
            // location.
            InGameCurrencyHelper.DecreaseClues(LocationHelper.GetCluesNeededToUnlockCurrentLocation());
            // The save game marks the location as unlocked with clues, which
            // StartTrackBuildingIfAppropriate then needs.
            GetSaveGame().UnlockLocationWithClues(locationName);

            if(locationButton != null)
            {
                locationButton.PlayLockUnlockAnimation();
            }
            SendGameEvent(MapGameEvent.UnlockingLockUnlocking);
            yield return new WaitForSeconds(LOCK_UNLOCK_ANIMATION_TIME);

            // In this tutorial step track building waits. The step moves to
            // BankUnlockedWithCluesArrow, and building starts when the BankUnlockedWithClues
            // dialogue ends.
            if(TutorialHelper.GetTutorialState() == SaveGame.TutorialState.UnlockTheBankArrowOnDialog)
            {
                TutorialHelper.SetTutorialState(SaveGame.TutorialState.BankUnlockedWithCluesArrow);
            }
            else
            {
                StartTrackBuildingIfAppropriate();
            }

            // Locations redraw before the state hears the sequence is done.
            UpdateLocationVisualStates();
            // Control goes back to the unlocking state to pick what comes next.
            m_unlockingLocationWithCluesState.FinishUnlockingLocationWithClues(this);
        }

        /// <summary>
        /// Track building starts only for a location that has just been unlocked with clues.
        /// </summary>
        public void StartTrackBuildingIfAppropriate()
        {
            string locationName = LocationHelper.GetCurrentLocationName();
            // Only a location still marked UnlockedWithClues starts building, so a call for a
            // location already building, built or unlocked changes nothing.
            if(LocationHelper.GetLocationState(locationName) != SaveGame.LocationState.UnlockedWithClues)
            {
                return;
            }

            GetSaveGame().StartBuildingTrackToLocation(locationName);
            SendGameEvent(MapGameEvent.TrackBuildingStarted);
            // The track starts empty; UpdateTrackBuilding grows it every frame from the saved
            // start time.
            m_trackUnlockLogic.SetTrackUnlockRatio(locationName, 0.0f);
            UpdateLocationVisualStates();
        }

        public void FinishBuildingTrackToCurrentLocation()
        {
            string locationName = LocationHelper.GetCurrentLocationName();
            // The save game marks the tracks built at once, whatever time is left.
            GetSaveGame().FinishBuildingTrackToLocation(locationName);
            SendGameEvent(MapGameEvent.TrackBuildingFinished);
            // The track is drawn complete and the location visuals redraw.
            m_trackUnlockLogic.SetTrackUnlockRatio(locationName, 1.0f);
            UpdateLocationVisualStates();
        }

        /// <summary>
        /// 0 before building starts, the share of the build time passed while building, and 1
        /// once the tracks are built.
        /// </summary>
        private float GetTrackBuildingRatio(string locationName)
        {
            SaveGame.LocationStatus locationStatus = LocationHelper.GetLocationStatus(locationName);
            // A name with no status counts as not started.
            if(locationStatus == null)
            {
                return 0.0f;
            }

            switch(locationStatus.State)
            {
                case SaveGame.LocationState.BuildingTracks:
                {
                    // The build time comes from the location's unlock data.
                    int buildTimeInSeconds = LocationHelper.GetLocationUnlockData(locationName).TrackBuildTimeInSeconds;
                    if(buildTimeInSeconds <= 0)
                    {
                        // A build time of zero or less counts as built at once, which also keeps
                        // the division below from dividing by zero.
                        return 1.0f;
                    }

                    // Time passed is measured on the server clock from the saved start. For
                    // example, 150 s of a 600 s build gives 0.25; the clamp holds a negative gap
                    // at 0 and an overrun at 1.
                    TimeSpan buildingTime = SetupNetworking.ServerTimeUtcNow - locationStatus.TrackBuildingStartParsedTime;
                    return Mathf.Clamp01((float)buildingTime.TotalSeconds / buildTimeInSeconds);
                }

                case SaveGame.LocationState.TracksAreBuilt:
                case SaveGame.LocationState.FullyUnlocked:
                    return 1.0f;
            }

            // Any other state, such as locked or UnlockedWithClues, counts as not started.
            return 0.0f;
        }

        /// <summary>
        /// Tracks grow while they are being built and are finished once the build time has
        /// passed. In the tutorial, finished tracks to the bank move it on to its next step.
        /// </summary>
        private void UpdateTrackBuilding()
        {
            // Runs every frame, for every location whose tracks are being built.
            foreach(SaveGame.LocationStatus locationStatus in GetSaveGame().GetLocationStatuses())
            {
                if(locationStatus.State != SaveGame.LocationState.BuildingTracks)
                {
                    continue;
                }

                // Each building track is drawn at its current ratio.
                float ratio = GetTrackBuildingRatio(locationStatus.Name);
                m_trackUnlockLogic.SetTrackUnlockRatio(locationStatus.Name, ratio);

                // Once the ratio reaches 1 the save game finishes the tracks. From then on the
                // location is no longer BuildingTracks, so the finished event is sent only once.
                if(ratio >= 1.0f)
                {
                    GetSaveGame().FinishBuildingTrackToLocation(locationStatus.Name);
                    SendGameEvent(MapGameEvent.TrackBuildingFinished);
                    UpdateLocationVisualStates();
                }
            }

            // The tutorial waits here until the bank's tracks are built.
            if(TutorialHelper.GetTutorialState() == SaveGame.TutorialState.BuildingTracksToBank
                && LocationHelper.GetLocationState("ENG_bankVault") == SaveGame.LocationState.TracksAreBuilt)
            {
                TutorialHelper.SetTutorialState(SaveGame.TutorialState.TracksToBankFinished);
                // The next state is chosen at once only from navigation; from any other state the
                // new step is chosen when the tutorial chooser next runs.
                if(IsInNavigationState())
                {
                    StartTutorialStateFromInsideTutorial();
                }
            }
        }

        public void FullyUnlockCurrentLocation()
        {
            // The location is handed to the reused state before it starts.
            m_locationFullyUnlockedState.SetLocationName(LocationHelper.GetCurrentLocationName());
            SetState(m_locationFullyUnlockedState);
        }

        /// <summary>
        /// Completing a border point opens the next country: its entrance needs no tracks, so the
        /// train goes straight there.
        /// </summary>
        public void FullyUnlockLocationViaBorderPoint()
        {
            string borderPointName = LocationHelper.GetCurrentLocationName();
            // The location after the border point is asked for from the save game.
            string nextLocationName = GetSaveGame().GetNextLocationName(borderPointName);

            SaveGame.LocationStatus nextLocationStatus = LocationHelper.GetLocationStatus(nextLocationName);
            // With no location after the border point, the error is logged and the map returns to
            // navigation.
            if(nextLocationStatus == null)
            {
                Logging.LogError("MapMediator: FullyUnlockLocationViaBorderPoint: no location after " + borderPointName);
                StartNavigation();
                return;
            }

            // An already fully unlocked location is left as it is. Any other state becomes
            // TracksAreBuilt, skipping the clue and track steps.
            if(nextLocationStatus.State != SaveGame.LocationState.FullyUnlocked)
            {
                nextLocationStatus.State = SaveGame.LocationState.TracksAreBuilt;
            }

            // The player moves on to the entrance before the fully unlocked state starts, so the
            // state and its train sequence work on the entrance.
            LocationHelper.SetCurrentLocation(nextLocationName);
            m_locationFullyUnlockedState.SetLocationName(nextLocationName);
            SetState(m_locationFullyUnlockedState);
        }

        /// <summary>
        /// The train runs to the location; the unlocked state hears when it arrives.
        /// </summary>
        public void StartFullyUnlockLocationSequence(string locationName)
        {
            // The player cannot move the map while the train runs.
            DisableZoomingAndScrolling();
            SendGameEvent(MapGameEvent.TrainAnimationAboutToStart);
            // The train reports its arrival to the fully unlocked state, and the camera controller
            // is passed in as well.
            m_trainMovementLogic.MoveTrainToLocation(locationName, m_locationFullyUnlockedState, m_cameraController);
        }

        /// <summary>
        /// The location is saved as unlocked and its scenery shown; an entrance also opens its
        /// country. After a short wait the unlocked state finishes the sequence.
        /// </summary>
        public void FinishFullyUnlockingLocation(string locationName)
        {
            // Saved first, then made current, so everything after reads the new progress.
            GetSaveGame().FullyUnlockLocation(locationName);
            LocationHelper.SetCurrentLocation(locationName);

            m_locationUnlockLogic.UnlockLocation(locationName);
            SendGameEvent(MapGameEvent.UnlockLocationParticles);

            // Only an entrance opens a country, and here the clouds move over time, unlike the
            // immediate move when the map starts.
            if(locationName.Contains("entrance"))
            {
                string countryIdentifier = GetCountryForLocation(locationName);
                m_countryUnlockLogic.StartCountryUnlock(countryIdentifier);
                m_cloudWall.MoveWallOverTime(countryIdentifier);
            }

            UpdateLocationVisualStates();
            // The state hears that the sequence is over only after the wait below.
            StartCoroutine(FinishFullyUnlockingLocationCoroutine());
        }

        private IEnumerator FinishFullyUnlockingLocationCoroutine()
        {
            yield return new WaitForSeconds(LOCATION_UNLOCKED_WAIT_TIME);

            // The state decides what follows the unlock.
            m_locationFullyUnlockedState.OnTrainSequenceTotallyFinished();
        }

        #endregion Location Unlocking

        #region Scenes

        /// <summary>
        /// The level and energy have been settled by the transition state; this leaves the map,
        /// once the map's own scene switch is over (a tutorial round resumed after a restart is
        /// asked for while the map is still coming in).
        /// </summary>
        public void StartHiddenObjectSceneFromMap()
        {
            StartCoroutine(StartHiddenObjectSceneFromMapCoroutine());
        }

        private IEnumerator StartHiddenObjectSceneFromMapCoroutine()
        {
            // Waits while a scene switch is still running, so a round asked for while the map is
            // still coming in starts after the switch ends.
            while(IsSceneSwitching())
            {
                yield return null;
            }

            // Picks the challenge's level or the current location's level.
            string levelName = GetHOSTransitionLevelToLoadName();

            GameState gameState = SingletonManager.Get<GameState>();
            // GameState carries the level name and the location's display name into the hidden
            // object scene.
            gameState.HiddenObjectSceneName = levelName;
            gameState.CurrentLocationDisplayName = LocationHelper.GetCurrentLocationDisplayName();

            // The transition's target scene is overridden with the chosen level before it starts.
            m_hiddenObjectSceneTransition.SetSceneToTransitionToOverride(levelName);
            m_hiddenObjectSceneTransition.TransitionToScene();
        }

        /// <summary>
        /// A dialogue that takes place on the map is loaded on top of it and reports back through
        /// the dialogue state; any other loads as its own scene and returns to the map.
        /// </summary>
        public void LoadTutorialDialogueScene(string levelToLoadName, bool isTakingPlaceOnTheMap)
        {
            GameState gameState = SingletonManager.Get<GameState>();
            // Both flags are set before loading, and OnDialogueSceneFinished clears them again.
            gameState.DialogueSceneWasStartedFromTheMap = true;
            gameState.DialogueSceneIsTakingPlaceOnTheMap = isTakingPlaceOnTheMap;

            LoadDialogueScene(levelToLoadName, isTakingPlaceOnTheMap);
        }

        /// <summary>
        /// Plays the next story dialogue, triggered at the given location.
        /// </summary>
        public void LoadInGameDialogueScene(string triggerLocationName)
        {
            SaveGame saveGame = GetSaveGame();
            // The next dialogue's index is the last played index plus one; for example, after
            // index 3 the data for index 4 is used.
            SettingData.DialogueSceneConditionData dialogueSceneConditionData = GetSettingData().GetDialogueSceneConditionData(saveGame.LastDialogueScenePlayedIndex + 1);
            // With no dialogue after the last one played, the error is logged and the map returns
            // to navigation.
            if(dialogueSceneConditionData == null)
            {
                Logging.LogError("MapMediator: LoadInGameDialogueScene: no dialogue scene after index " + saveGame.LastDialogueScenePlayedIndex);
                StartNavigation();
                return;
            }

            // The save game records the start before the scene loads.
            saveGame.OnDialogueSceneStarted();

            GameState gameState = SingletonManager.Get<GameState>();
            gameState.DialogueSceneTriggerLocationName = triggerLocationName;
            // A dialogue started from the map is marked as not triggered by earning clues.
            gameState.DialogueSceneWasTriggeredByEarningClues = false;
            gameState.DialogueSceneWasStartedFromTheMap = true;
            // The scene's own data decides whether it plays on top of the map.
            gameState.DialogueSceneIsTakingPlaceOnTheMap = dialogueSceneConditionData.TakesPlaceOnMap;

            LoadDialogueScene(dialogueSceneConditionData.LevelToLoadName, dialogueSceneConditionData.TakesPlaceOnMap);
        }

        private void LoadDialogueScene(string levelToLoadName, bool isTakingPlaceOnTheMap)
        {
            if(isTakingPlaceOnTheMap)
            {
                // The map cannot be moved under a dialogue that plays on top of it.
                DisableZoomingAndScrolling();
                StartCoroutine(LoadDialogueSceneOnTheMapCoroutine(levelToLoadName));
            }
            else
            {
                // A dialogue that plays as its own scene goes through the dialogue transition with
                // its level as target.
                m_dialogueSceneTransition.SetSceneToTransitionToOverride(levelToLoadName);
                m_dialogueSceneTransition.TransitionToScene();
            }
        }

        private IEnumerator LoadDialogueSceneOnTheMapCoroutine(string levelToLoadName)
        {
            // Loaded additively, so the map and this mediator stay loaded beneath the dialogue.
            Application.LoadLevelAdditive(levelToLoadName);

            // The additive scene's objects exist from the next frame.
            yield return null;

            // Finds the first dialogue mediator loaded, so only one may exist on the map at a
            // time.
            DialogueSceneMediator dialogueSceneMediator = FindObjectOfType(typeof(DialogueSceneMediator)) as DialogueSceneMediator;
            if(dialogueSceneMediator == null)
            {
                Logging.LogError("MapMediator: LoadDialogueSceneOnTheMap: no DialogueSceneMediator in " + levelToLoadName);
                // Without a dialogue mediator the dialogue counts as finished, so the map does not
                // wait on a dialogue that cannot report back.
                OnDialogueSceneFinished();
                yield break;
            }

            // The dialogue reports back to the dialogue state, which then calls
            // OnDialogueSceneFinished.
            dialogueSceneMediator.RegisterWithMediatorState(m_dialogueSceneState);
        }

        /// <summary>
        /// After the rate us popup the story may continue at the location just reached;
        /// otherwise the map goes back to navigation.
        /// </summary>
        public void WaitBeforeTriggeringPostRateUsPopupDialogueScene()
        {
            StartCoroutine(WaitBeforeTriggeringPostRateUsPopupDialogueSceneCoroutine());
        }

        private IEnumerator WaitBeforeTriggeringPostRateUsPopupDialogueSceneCoroutine()
        {
            // The story check waits for the pause after the rate us popup.
            yield return new WaitForSeconds(POST_RATE_US_WAIT_TIME);

            string locationName = LocationHelper.GetCurrentLocationName();
            // The check uses the location just reached, which is the current location.
            if(DialogueSceneHelper.ShouldStartNextDialogueSceneAfterFullyUnlockingLocation(locationName))
            {
                StartDialogueScene(locationName);
            }
            else
            {
                StartNavigation();
            }
        }

        /// <summary>
        /// Character challenges come on a schedule. The first call schedules one; once its time
        /// has come, the character challenges the player to beat a score at a completed location
        /// and the next one is scheduled.
        /// </summary>
        public void CreateCharacterChallengeIfAppropriate()
        {
            SaveGame saveGame = GetSaveGame();

            // The first call only schedules; it never creates a challenge.
            if(!saveGame.IsCharacterChallengeScheduled)
            {
                saveGame.ScheduleNextCharacterChallenge();
                return;
            }

            // Until the scheduled time nothing happens, and the schedule is kept.
            if(!saveGame.HasReachedScheduledCharacterChallengeTime())
            {
                return;
            }

            // With no completed location nothing is created and the schedule is kept, so a later
            // call tries again.
            int locationIndex = saveGame.GetRandomCompletedLocationIndex();
            if(locationIndex < 0)
            {
                return;
            }

            SettingData settingData = GetSettingData();
            // The average high score over completed locations gives the player's ability, the
            // ability gives a level, and the level gives the score target for the location's game
            // mode.
            SettingData.PlayerAbility playerAbility = settingData.GetPlayerAbility(saveGame.CalculateAverageHighScoreInCompletedLocations());
            SettingData.CharacterChallengeLevel challengeLevel = settingData.GetCharacterChallengeLevelForPlayerAbility(playerAbility);
            HOSMediator.GameMode gameMode = LocationHelper.GetLocationGameMode(LocationList[locationIndex]);

            ChallengeRequestData challengeRequestData = new ChallengeRequestData();
            // B holds the target, M the game mode as an int, and L the location's index on the
            // route.
            challengeRequestData.B = settingData.GetCharacterChallengeTarget(challengeLevel, SettingData.CharacterChallengeType.Score, gameMode);
            challengeRequestData.M = (int)gameMode;
            challengeRequestData.L = locationIndex;

            UserProfile character = new UserProfile(CHARACTER_CHALLENGE_NAME, false);
            // Marked as a non-player character, so the challenge comes from no real user.
            character.IsNPC = true;

            SocialRequest socialRequest = new SocialRequest();
            // A fresh id for each challenge, since it is made locally rather than received.
            socialRequest.UniqueId = Guid.NewGuid().ToString();
            socialRequest.From = character;
            socialRequest.SocialRequestType = SocialRequestType.CharacterChallengeRequest;
            socialRequest.ChallengeRequestData = challengeRequestData;

            // The next challenge is scheduled before the challenge state starts.
            saveGame.ScheduleNextCharacterChallenge();
            // From here the challenge goes through the same state as a friend's request.
            StartFriendChallenge(socialRequest);
        }

        #endregion Scenes

        #region Particle Trails

        private GameObject InstantiatePiece(GameObject prefab)
        {
            // Pieces and trails share this helper, so all of them land under the trail root.
            GameObject newObject = UnityEngine.Object.Instantiate(prefab) as GameObject;
            newObject.SetParentTransformIdentityLocalTransforms(m_particleTrailRoot.transform);
            return newObject;
        }

        /// <summary>
        /// Energy pieces fly to the energy counter, which stops following the save game until the
        /// last one lands.
        /// </summary>
        private IEnumerator EnergyParticleTrailCoroutine(object parameters)
        {
            // The argument must be a ParticleTrailParameters; the object type lets the coroutine
            // be started by name with one argument.
            ParticleTrailParameters trailParameters = (ParticleTrailParameters)parameters;

            // The energy label stops following the save game while the pieces count it up.
            m_energyDisplay.TemporarilyStopNormalLabelUpdates();
            SendGameEvent(MapGameEvent.EnergyIncreased);

            // Sends one piece per unit. Each piece raises the count in flight before it is
            // created, so the wait below cannot end before the piece lands.
            for(int i = 1; i <= trailParameters.ChangeAmount; i++)
            {
                m_piecesInFlight++;
                GameObject piece = InstantiatePiece(m_energyPiecePrefab);
                // Each piece flies from the trail's start to the energy counter and calls
                // OnEnergyPieceFinished when it arrives.
                piece.GetComponent<MapEnergyPiece>().Initialise(trailParameters.Location, m_energyDisplay.GetEnergyPosition(), PIECE_MOVE_TIME, this);

                if(trailParameters.CallbackAfter != null)
                {
                    trailParameters.CallbackAfter(trailParameters.ChangeAmount, i, trailParameters.Location);
                }

                yield return new WaitForSeconds(PIECE_EMIT_INTERVAL);
            }

            // Waits on the shared count, so it also waits for pieces of any other trail still in
            // flight.
            yield return StartCoroutine(WaitForPiecesToLand());

            // Normal label updates resume only after every piece has landed.
            m_energyDisplay.RestartNormalLabelUpdates();
        }

        private IEnumerator ClueParticleTrailCoroutine(object parameters)
        {
            ParticleTrailParameters trailParameters = (ParticleTrailParameters)parameters;

            // Same loop as the energy trail, sending clue pieces to the clue counter.
            for(int i = 1; i <= trailParameters.ChangeAmount; i++)
            {
                m_piecesInFlight++;
                GameObject piece = InstantiatePiece(m_cluePiecePrefab);
                piece.GetComponent<MapCluePiece>().Initialise(trailParameters.Location, m_clueDisplay.GetCluePosition(), PIECE_MOVE_TIME, this);

                if(trailParameters.CallbackAfter != null)
                {
                    trailParameters.CallbackAfter(trailParameters.ChangeAmount, i, trailParameters.Location);
                }

                yield return new WaitForSeconds(PIECE_EMIT_INTERVAL);
            }

            // Waits for every piece in flight, this trail's and any other.
            yield return StartCoroutine(WaitForPiecesToLand());
        }

        private IEnumerator PGCParticleTrailCoroutine(object parameters)
        {
            ParticleTrailParameters trailParameters = (ParticleTrailParameters)parameters;

            // PGC trails send their event at the start, before any coin leaves.
            SendGameEvent(MapGameEvent.PremiumCurrencyIncreased);

            // Same loop again, sending coin pieces to the premium currency counter.
            for(int i = 1; i <= trailParameters.ChangeAmount; i++)
            {
                m_piecesInFlight++;
                GameObject piece = InstantiatePiece(m_coinPiecePrefab);
                piece.GetComponent<MapCoinPiece>().Initialise(trailParameters.Location, m_premiumCurrencyDisplay.GetCoinPosition(), PIECE_MOVE_TIME, this);

                if(trailParameters.CallbackAfter != null)
                {
                    trailParameters.CallbackAfter(trailParameters.ChangeAmount, i, trailParameters.Location);
                }

                yield return new WaitForSeconds(PIECE_EMIT_INTERVAL);
            }

            yield return StartCoroutine(WaitForPiecesToLand());
        }

        private IEnumerator WaitForPiecesToLand()
        {
            // Checked once a frame until every piece has landed.
            while(m_piecesInFlight > 0)
            {
                yield return null;
            }
        }

        public void OnCluePieceFinished(MapCluePiece cluePiece)
        {
            // Each landing adds one to the shown clues, so the counter climbs to the save value
            // one piece at a time.
            m_displayedClues++;
            m_clueDisplay.SetLabel(m_displayedClues, this);
            cluePiece.Shutdown();
            OnPieceLanded(cluePiece.gameObject);
        }

        public void OnCoinPieceFinished(MapCoinPiece coinPiece)
        {
            // Each landing adds one to the shown coins.
            m_displayedPremiumCurrency++;
            m_premiumCurrencyDisplay.SetLabel(m_displayedPremiumCurrency, this);
            coinPiece.Shutdown();
            OnPieceLanded(coinPiece.gameObject);
        }

        public void OnEnergyPieceFinished(MapEnergyPiece energyPiece)
        {
            // Each landing raises both the energy label and its fill bar by one unit.
            m_displayedEnergy++;
            m_energyDisplay.SetLabel(m_displayedEnergy);
            m_energyDisplay.SetFillBar(m_displayedEnergy);
            energyPiece.Shutdown();
            OnPieceLanded(energyPiece.gameObject);
        }

        private void OnPieceLanded(GameObject piece)
        {
            // Lowering the count here is what releases WaitForPiecesToLand and lets the counters
            // follow the save game again.
            m_piecesInFlight--;
            Destroy(piece);
        }

        private void AddParticleTrail(Vector3 startPosition, Vector3 endPosition, MapParticleTrail.TrailType trailType, float moveTime)
        {
            GameObject trail = InstantiatePiece(m_particleTrailPrefab);
            // Not counted in m_piecesInFlight, so a trail never holds the counters back.
            trail.GetComponent<MapParticleTrail>().Initialise(startPosition, endPosition, trailType, moveTime, this, false, true, false);
        }

        public void OnParticleTrailFinished(MapParticleTrail particleTrail)
        {
            // The trail is shut down before its object is destroyed.
            particleTrail.Shutdown();
            Destroy(particleTrail.gameObject);
        }

        #endregion Particle Trails

        #region Currency

        /// <summary>
        /// Energy comes back one unit for each EnergyIncreaseSecondsPerUnit that passes, up to the
        /// cap.
        /// </summary>
        private void UpdateEnergy()
        {
            SaveGame saveGame = GetSaveGame();
            SettingData settingData = GetSettingData();
            int maximumCappedEnergyLevel = settingData.MaximumCappedEnergyLevel;
            int secondsPerUnit = settingData.EnergyIncreaseSecondsPerUnit;

            // Nothing is earnt at or above the cap, or when the seconds per unit are zero or less.
            if(saveGame.Energy < maximumCappedEnergyLevel && secondsPerUnit > 0)
            {
                TimeSpan timePassed = SetupNetworking.ServerTimeUtcNow - saveGame.LastEnergyAwardParsedTime;
                // Whole units earnt since the last award. For example, 95 s at 30 s per unit gives
                // 3.
                int unitsEarnt = (int)(timePassed.TotalSeconds / secondsPerUnit);
                if(unitsEarnt > 0)
                {
                    // Capped at the room left. With energy 2, a cap of 5 and 4 units earnt, only 3
                    // are added.
                    int increase = Mathf.Min(unitsEarnt, maximumCappedEnergyLevel - saveGame.Energy);
                    // The award time moves on by whole units earnt, so a part unit carries over;
                    // with 95 s at 30 s per unit the time moves 90 s and the spare 5 s count
                    // towards the next unit.
                    DateTime increaseTime = saveGame.LastEnergyAwardParsedTime.AddSeconds(unitsEarnt * (double)secondsPerUnit);
                    InGameCurrencyHelper.IncreaseEnergyTimeBased(increase, increaseTime);
                }
            }

            // At the cap the time to the next unit shows as zero.
            TimeSpan? timeToNextEnergy = (saveGame.Energy < maximumCappedEnergyLevel) ? saveGame.GetTimeToEnergy(1) : new TimeSpan?(TimeSpan.Zero);
            m_energyDisplay.UpdateUI(saveGame.Energy, timeToNextEnergy);
        }

        /// <summary>
        /// With no pieces in flight the counters follow the save game, so spending and rewards
        /// show up. The energy counter is kept by UpdateEnergy.
        /// </summary>
        private void UpdateCurrencyDisplays()
        {
            // The counters hold while pieces fly or while the round's earnings are being shown, so
            // they do not jump ahead of the landing pieces.
            if(m_piecesInFlight > 0 || m_isShowingCurrencyEarntInHiddenObjectScene)
            {
                return;
            }

            SaveGame saveGame = GetSaveGame();

            // Labels are written only when a value changes.
            if(m_displayedClues != saveGame.Clues)
            {
                m_displayedClues = saveGame.Clues;
                m_clueDisplay.SetLabel(m_displayedClues, this);
            }

            if(m_displayedPremiumCurrency != saveGame.PremiumCurrency)
            {
                m_displayedPremiumCurrency = saveGame.PremiumCurrency;
                m_premiumCurrencyDisplay.SetLabel(m_displayedPremiumCurrency, this);
            }

            // Only the stored value follows the save game here; the energy label is kept by
            // UpdateEnergy.
            m_displayedEnergy = saveGame.Energy;
        }

        #endregion Currency

        #region Popups

        private GameObject InstantiatePopupPrefab(GameObject prefab)
        {
            GameObject newObject = UnityEngine.Object.Instantiate(prefab) as GameObject;
            // Every popup goes under the popup root with an identity local transform.
            newObject.SetParentTransformIdentityLocalTransforms(m_popupRoot.transform);
            return newObject;
        }

        private GameObject InstantiatePopup(GameObject existingPopup, GameObject prefab, string popupName)
        {
            if(existingPopup != null)
            {
                // The assertion only reports an existing popup; a new one is still created and the
                // caller's field is overwritten.
                DebugUtils.Assert(false, "Attempting to instantiate " + popupName + " when there still is one!");
            }

            return InstantiatePopupPrefab(prefab);
        }

        private void DestroyPopup(GameObject popup, string popupName)
        {
            // The assertion reports a missing popup, but Destroy is still called.
            if(popup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy " + popupName + " when there isn't one!");
            }

            Destroy(popup);
        }

        private T GetPopup<T>(GameObject popup, string popupName) where T : Component
        {
            if(popup == null)
            {
                DebugUtils.Assert(false, "Attempting to get " + popupName + " when there isn't one!");
                // Callers get null when the popup is not open.
                return null;
            }

            // The popup's component of the asked-for type.
            return popup.GetComponent<T>();
        }

        public void InstantiateBorderPointAskFriendsPopup()
        {
            // The current instance is passed in so that a duplicate is reported, and the field
            // then takes the new instance.
            m_borderPointAskFriendsPopup = InstantiatePopup(m_borderPointAskFriendsPopup, m_borderPointAskFriendsPopupPrefab, "border point ask friends popup");
            m_borderPointAskFriendsPopup.GetComponent<MapBorderPointAskFriendsPopup>().Initialise(this);
        }

        public void DestroyBorderPointAskFriendsPopup()
        {
            // The field is cleared after destroying, so a later Instantiate finds no leftover
            // popup.
            DestroyPopup(m_borderPointAskFriendsPopup, "border point ask friends popup");
            m_borderPointAskFriendsPopup = null;
        }

        public void InstantiateBorderPointChallengePopup()
        {
            m_borderPointChallengePopup = InstantiatePopup(m_borderPointChallengePopup, m_borderPointChallengePopupPrefab, "border point challenge popup");
            m_borderPointChallengePopup.GetComponent<MapBorderPointChallengePopup>().Initialise(this);
        }

        public void DestroyBorderPointChallengePopup()
        {
            DestroyPopup(m_borderPointChallengePopup, "border point challenge popup");
            m_borderPointChallengePopup = null;
        }

        public MapBorderPointChallengePopup GetBorderPointChallengePopup()
        {
            return GetPopup<MapBorderPointChallengePopup>(m_borderPointChallengePopup, "border point challenge popup");
        }

        public void InstantiateBorderPointChallengeCompletePopup()
        {
            m_borderPointChallengeCompletePopup = InstantiatePopup(m_borderPointChallengeCompletePopup, m_borderPointChallengeCompletePopupPrefab, "border point challenge complete popup");
            m_borderPointChallengeCompletePopup.GetComponent<MapBorderPointChallengeCompletePopup>().Initialise(this);
        }

        public void DestroyBorderPointChallengeCompletePopup()
        {
            DestroyPopup(m_borderPointChallengeCompletePopup, "border point challenge complete popup");
            m_borderPointChallengeCompletePopup = null;
        }

        public MapBorderPointChallengeCompletePopup GetBorderPointChallengeCompletePopup()
        {
            return GetPopup<MapBorderPointChallengeCompletePopup>(m_borderPointChallengeCompletePopup, "border point challenge complete popup");
        }

        public void InstantiateBorderPointChallengeTimerPopup()
        {
            m_borderPointChallengeTimerPopup = InstantiatePopup(m_borderPointChallengeTimerPopup, m_borderPointChallengeTimerPopupPrefab, "border point challenge timer popup");
            m_borderPointChallengeTimerPopup.GetComponent<MapBorderPointChallengeTimerPopup>().Initialise(this);
        }

        public void DestroyBorderPointChallengeTimerPopup()
        {
            DestroyPopup(m_borderPointChallengeTimerPopup, "border point challenge timer popup");
            m_borderPointChallengeTimerPopup = null;
        }

        public MapBorderPointChallengeTimerPopup GetBorderPointChallengeTimerPopup()
        {
            return GetPopup<MapBorderPointChallengeTimerPopup>(m_borderPointChallengeTimerPopup, "border point challenge timer popup");
        }

        /// <summary>
        /// The border point complete popup is a variant of the unlocked border point popup.
        /// </summary>
        public void InstantiateBorderPointCompletePopup()
        {
            m_borderPointCompletePopup = InstantiatePopup(m_borderPointCompletePopup, m_borderPointCompletePopupPrefab, "border point complete popup");
            m_borderPointCompletePopup.GetComponent<MapUnlockedBorderPointPopup>().Initialise(this);
        }

        public void DestroyBorderPointCompletePopup()
        {
            DestroyPopup(m_borderPointCompletePopup, "border point complete popup");
            m_borderPointCompletePopup = null;
        }

        public void InstantiateBorderPointUnlockNowPopup()
        {
            m_borderPointUnlockNowPopup = InstantiatePopup(m_borderPointUnlockNowPopup, m_borderPointUnlockNowPopupPrefab, "border point unlock now popup");
            m_borderPointUnlockNowPopup.GetComponent<MapBorderPointUnlockNowPopup>().Initialise(this);
        }

        public void DestroyBorderPointUnlockNowPopup()
        {
            DestroyPopup(m_borderPointUnlockNowPopup, "border point unlock now popup");
            m_borderPointUnlockNowPopup = null;
        }

        public MapBorderPointUnlockNowPopup GetBorderPointUnlockNowPopup()
        {
            return GetPopup<MapBorderPointUnlockNowPopup>(m_borderPointUnlockNowPopup, "border point unlock now popup");
        }

        public void InstantiateCluePiecesPrompt()
        {
            m_cluePiecesPrompt = InstantiatePopup(m_cluePiecesPrompt, m_cluePiecesPromptPrefab, "clue pieces prompt");
            m_cluePiecesPrompt.GetComponent<CluePiecesPromptPopup>().Initialise(this);
        }

        public void DestroyCluePiecesPrompt()
        {
            DestroyPopup(m_cluePiecesPrompt, "clue pieces prompt");
            m_cluePiecesPrompt = null;
        }

        public void InstantiateComingSoonBorderPointPopup()
        {
            m_comingSoonBorderPointPopup = InstantiatePopup(m_comingSoonBorderPointPopup, m_comingSoonBorderPointPopupPrefab, "coming soon border point popup");
            m_comingSoonBorderPointPopup.GetComponent<MapComingSoonBorderPointPopup>().Initialise(this);
        }

        public void DestroyComingSoonBorderPointPopup()
        {
            DestroyPopup(m_comingSoonBorderPointPopup, "coming soon border point popup");
            m_comingSoonBorderPointPopup = null;
        }

        public void InstantiateConfirmationPopup()
        {
            m_confirmationPopup = InstantiatePopup(m_confirmationPopup, m_confirmationPopupPrefab, "confirmation popup");
            m_confirmationPopup.GetComponent<SettingsMenuConfirmationPopup>().Initialise(this);
        }

        public void DestroyConfirmationPopup()
        {
            DestroyPopup(m_confirmationPopup, "confirmation popup");
            m_confirmationPopup = null;
        }

        public SettingsMenuConfirmationPopup GetConfirmationPopup()
        {
            return GetPopup<SettingsMenuConfirmationPopup>(m_confirmationPopup, "confirmation popup");
        }

        /// <summary>
        /// The friends offered are those playing at the current location.
        /// </summary>
        public void InstantiateFriendChallengeChoosePopup(FriendChallengeChoosePopup.FriendChallengeChoosePopupCloseHandler closeCallback)
        {
            // The friends offered are read before the popup is built, from the social manager for
            // the current location.
            string locationName = LocationHelper.GetCurrentLocationName();
            List<LeaderboardData> availableFriendsList = SingletonManager.Get<SocialManager>().GetFriendsPlayingFor(locationName);

            m_friendChallengeChoosePopup = InstantiatePopup(m_friendChallengeChoosePopup, m_friendChallengeChoosePopupPrefab, "friend challenge choose popup");
            // Set up with the location, the caller's close callback and the friend list, rather
            // than with this mediator.
            m_friendChallengeChoosePopup.GetComponent<FriendChallengeChoosePopup>().Initialise(locationName, closeCallback, availableFriendsList);
        }

        public void DestroyFriendChallengeChoosePopup()
        {
            DestroyPopup(m_friendChallengeChoosePopup, "friend challenge choose popup");
            m_friendChallengeChoosePopup = null;
        }

        public void InstantiateFriendChallengeConnectPopup()
        {
            m_friendChallengeConnectPopup = InstantiatePopup(m_friendChallengeConnectPopup, m_friendChallengeConnectPopupPrefab, "friend challenge connect popup");
            m_friendChallengeConnectPopup.GetComponent<FriendChallengeConnectPopup>().Initialise(this);
        }

        public void DestroyFriendChallengeConnectPopup()
        {
            DestroyPopup(m_friendChallengeConnectPopup, "friend challenge connect popup");
            m_friendChallengeConnectPopup = null;
        }

        public void InstantiateFriendChallengeInvitePopup()
        {
            m_friendChallengeInvitePopup = InstantiatePopup(m_friendChallengeInvitePopup, m_friendChallengeInvitePopupPrefab, "friend challenge invite popup");
            m_friendChallengeInvitePopup.GetComponent<FriendChallengeInvitePopup>().Initialise(this);
        }

        public void DestroyFriendChallengeInvitePopup()
        {
            DestroyPopup(m_friendChallengeInvitePopup, "friend challenge invite popup");
            m_friendChallengeInvitePopup = null;
        }

        public void InstantiateFriendChallengeLockedPopup()
        {
            m_friendChallengeLockedPopup = InstantiatePopup(m_friendChallengeLockedPopup, m_friendChallengeLockedPopupPrefab, "friend challenge locked popup");
            m_friendChallengeLockedPopup.GetComponent<FriendChallengeLockedPopup>().Initialise(this);
        }

        public void DestroyFriendChallengeLockedPopup()
        {
            DestroyPopup(m_friendChallengeLockedPopup, "friend challenge locked popup");
            m_friendChallengeLockedPopup = null;
        }

        public void InstantiateFriendChallengeReceivedPopup()
        {
            m_friendChallengeReceivedPopup = InstantiatePopup(m_friendChallengeReceivedPopup, m_friendChallengeReceivedPopupPrefab, "friend challenge received popup");
            m_friendChallengeReceivedPopup.GetComponent<FriendChallengeReceivedPopup>().Initialise(this);
        }

        public void DestroyFriendChallengeReceivedPopup()
        {
            DestroyPopup(m_friendChallengeReceivedPopup, "friend challenge received popup");
            m_friendChallengeReceivedPopup = null;
        }

        public FriendChallengeReceivedPopup GetFriendChallengeReceivedPopup()
        {
            return GetPopup<FriendChallengeReceivedPopup>(m_friendChallengeReceivedPopup, "friend challenge received popup");
        }

        public void InstantiateFriendChallengeResultsPopup()
        {
            m_friendChallengeResultsPopup = InstantiatePopup(m_friendChallengeResultsPopup, m_friendChallengeResultsPopupPrefab, "friend challenge results popup");
            m_friendChallengeResultsPopup.GetComponent<FriendChallengeResultsPopup>().Initialise(this);
        }

        public void DestroyFriendChallengeResultsPopup()
        {
            DestroyPopup(m_friendChallengeResultsPopup, "friend challenge results popup");
            m_friendChallengeResultsPopup = null;
        }

        public FriendChallengeResultsPopup GetFriendChallengeResultsPopup()
        {
            return GetPopup<FriendChallengeResultsPopup>(m_friendChallengeResultsPopup, "friend challenge results popup");
        }

        public void InstantiateGameModePopup()
        {
            m_gameModePopup = InstantiatePopup(m_gameModePopup, m_gameModePopupPrefab, "game mode popup");
            m_gameModePopup.GetComponent<GameModePopup>().Initialise(this);
        }

        public void DestroyGameModePopup()
        {
            DestroyPopup(m_gameModePopup, "game mode popup");
            m_gameModePopup = null;
        }

        public void InstantiateLockedLocationPopup()
        {
            m_lockedLocationPopup = InstantiatePopup(m_lockedLocationPopup, m_lockedLocationPopupPrefab, "locked location popup");
            m_lockedLocationPopup.GetComponent<MapLockedLocationPopup>().Initialise(this);
        }

        public void DestroyLockedLocationPopup()
        {
            DestroyPopup(m_lockedLocationPopup, "locked location popup");
            m_lockedLocationPopup = null;
        }

        public MapLockedLocationPopup GetLockedLocationPopup()
        {
            return GetPopup<MapLockedLocationPopup>(m_lockedLocationPopup, "locked location popup");
        }

        /// <summary>
        /// The needs more clues and track building popups are variants of the locked location
        /// popup.
        /// </summary>
        public void InstantiateNeedsMoreCluesPopup()
        {
            m_needsMoreCluesPopup = InstantiatePopup(m_needsMoreCluesPopup, m_needsMoreCluesPopupPrefab, "needs more clues popup");
            m_needsMoreCluesPopup.GetComponent<MapLockedLocationPopup>().Initialise(this);
        }

        public void DestroyNeedsMoreCluesPopup()
        {
            DestroyPopup(m_needsMoreCluesPopup, "needs more clues popup");
            m_needsMoreCluesPopup = null;
        }

        public MapLockedLocationPopup GetNeedsMoreCluesPopup()
        {
            return GetPopup<MapLockedLocationPopup>(m_needsMoreCluesPopup, "needs more clues popup");
        }

        public void InstantiateTrackBuildingPopup()
        {
            m_trackBuildingPopup = InstantiatePopup(m_trackBuildingPopup, m_trackBuildingPopupPrefab, "track building popup");
            m_trackBuildingPopup.GetComponent<MapLockedLocationPopup>().Initialise(this);
        }

        public void DestroyTrackBuildingPopup()
        {
            DestroyPopup(m_trackBuildingPopup, "track building popup");
            m_trackBuildingPopup = null;
        }

        public MapLockedLocationPopup GetTrackBuildingPopup()
        {
            return GetPopup<MapLockedLocationPopup>(m_trackBuildingPopup, "track building popup");
        }

        public void InstantiateRateUsPopup()
        {
            m_rateUsPopup = InstantiatePopup(m_rateUsPopup, m_rateUsPopupPrefab, "rate us popup");
            m_rateUsPopup.GetComponent<RateUsPopup>().Initialise(this);
        }

        public void DestroyRateUsPopup()
        {
            DestroyPopup(m_rateUsPopup, "rate us popup");
            m_rateUsPopup = null;
        }

        public void InstantiateShopPopup()
        {
            // Unlike the other popups, a second shop is never created; the request is reported and
            // ignored.
            if(m_shopPopup != null)
            {
                DebugUtils.Assert(false, "MapMediator: Attempting to instantiate shop popup when there still is one!");
                return;
            }

            m_shopPopup = InstantiatePopupPrefab(m_shopPopupPrefab);
            // The shop's close goes through OnPopupCloseButtonClicked, so it reaches the current
            // state like any popup close and is dropped during a scene switch.
            m_shopPopup.GetComponent<ShopPopup>().Initialise(m_shopSection, true, delegate { OnPopupCloseButtonClicked(); });
        }

        public void DestroyShopPopup()
        {
            // Destroying a shop that is not open does nothing and reports nothing, unlike
            // DestroyPopup.
            if(m_shopPopup == null)
            {
                return;
            }

            Destroy(m_shopPopup);
            m_shopPopup = null;
        }

        public void InstantiateTutorialArrowPopup()
        {
            // The arrow needs no set up here; the navigation state reads it each frame through
            // GetTutorialArrowPopup.
            m_tutorialArrowPopup = InstantiatePopup(m_tutorialArrowPopup, m_tutorialArrowPopupPrefab, "tutorial arrow popup");
            SendGameEvent(TutorialGameEvent.GreenArrowAppeared);
        }

        public void DestroyTutorialArrowPopup()
        {
            DestroyPopup(m_tutorialArrowPopup, "tutorial arrow popup");
            m_tutorialArrowPopup = null;
        }

        /// <summary>
        /// Null without an arrow; the navigation state asks every frame.
        /// </summary>
        public HOSTutorialArrowPopup GetTutorialArrowPopup()
        {
            if(m_tutorialArrowPopup == null)
            {
                return null;
            }

            // Returns the arrow's component so that the caller can place it.
            return m_tutorialArrowPopup.GetComponent<HOSTutorialArrowPopup>();
        }

        public void InstantiateUnlockedBorderPointPopup()
        {
            m_unlockedBorderPointPopup = InstantiatePopup(m_unlockedBorderPointPopup, m_unlockedBorderPointPopupPrefab, "unlocked border point popup");
            m_unlockedBorderPointPopup.GetComponent<MapUnlockedBorderPointPopup>().Initialise(this);
        }

        public void DestroyUnlockedBorderPointPopup()
        {
            DestroyPopup(m_unlockedBorderPointPopup, "unlocked border point popup");
            m_unlockedBorderPointPopup = null;
        }

        public MapUnlockedBorderPointPopup GetUnlockedBorderPointPopup()
        {
            return GetPopup<MapUnlockedBorderPointPopup>(m_unlockedBorderPointPopup, "unlocked border point popup");
        }

        public void InstantiateUnlockedLocationPopup()
        {
            m_unlockedLocationPopup = InstantiatePopup(m_unlockedLocationPopup, m_unlockedLocationPopupPrefab, "unlocked location popup");
            m_unlockedLocationPopup.GetComponent<MapUnlockedLocationPopup>().Initialise(this);
        }

        public void DestroyUnlockedLocationPopup()
        {
            DestroyPopup(m_unlockedLocationPopup, "unlocked location popup");
            m_unlockedLocationPopup = null;
        }

        public MapUnlockedLocationPopup GetUnlockedLocationPopup()
        {
            return GetPopup<MapUnlockedLocationPopup>(m_unlockedLocationPopup, "unlocked location popup");
        }

        #endregion Popups
    }
}
