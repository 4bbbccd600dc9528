/*
 * Presents one dialogue scene on screen. Start waits for the localisation, save-game and
 * scene-manager singletons, then restarts the DialogueSceneData, which owns the lines. From then
 * on this component reads the data's state and switches labels, speaker boxes, pointers and
 * buttons on or off. Update reveals characters at a fixed rate. Each button handler asks the data
 * to skip, advance or choose, then calls UpdateInternal to recompute the internal state and
 * refresh all visuals. When the scene ends, control passes either to a registered
 * MapDialogueSceneState or to a transition chosen from GameState flags.
 */
using UnityEngine;
using System.Collections;
using System;
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.GameEvents;
using HSecrets;

namespace HSecrets
{
public class DialogueSceneMediator : MonoBehaviour 
{
    /// <summary>
    /// Used to leave for the main settings scene when a finished scene was started neither from
    /// replay story nor from the map, and the player has not already returned from a dialogue
    /// scene.
    /// </summary>
    [SerializeField] SceneTransition    m_backToMainSettingsTransition;
    /// <summary>
    /// Transition back to the map. It is used after replay-story or map-started scenes finish, and
    /// when the player confirms leaving through the back-button popup.
    /// </summary>
    [SerializeField] SceneTransition    m_backToMapTransition;

    [SerializeField] GameObject         m_dialogueSceneRoot;
    [SerializeField] DialogueSceneData  m_dialogueSceneData;
    /// <summary>
    /// Parent of the speech text area. It is hidden while the player chooses between options and
    /// shown for every other handled speaker position.
    /// </summary>
    [SerializeField] GameObject         m_dialogueOutput;

    [SerializeField] UILabel            m_dialogueTextLabel;
    [SerializeField] UISprite           m_dialogueBackgroundNormal;
    [SerializeField] UISprite           m_dialogueBackgroundPlayer;
    [SerializeField] GameObject         m_characterBoxLeft;
    [SerializeField] GameObject         m_characterBoxCentre;
    [SerializeField] GameObject         m_characterBoxRight;

    /// <summary>
    /// Centre speaker box that replaces m_characterBoxCentre while player options are shown.
    /// </summary>
    [SerializeField] GameObject         m_characterBoxCentreOption;

    [SerializeField] GameObject         m_pointerLeft;
    [SerializeField] GameObject         m_pointerRight;
    [SerializeField] GameObject         m_pointerLeftMiddle;
    [SerializeField] GameObject         m_pointerRightMiddle;

    [SerializeField] GameObject         m_buttonNextLine;
    [SerializeField] GameObject         m_buttonOptionA;
    [SerializeField] GameObject         m_buttonOptionB;
    /// <summary>
    /// Tap prompt that is shown and wiggled once a full line is shown or the scene is finished, and
    /// stopped and hidden while text is revealing.
    /// </summary>
    [SerializeField] Animation          m_tapIcon;

    /// <summary>
    /// Reveal speed; 5 gives 0.2 seconds per character. At zero the float division makes the
    /// per-character time infinite, so the timer never reveals anything.
    /// </summary>
    [SerializeField] int                m_charactersRevealedPerSecond = 5;

    /// <summary>
    /// Parents for instantiated character prefabs, one per stage position, used by the public
    /// InstantiateCharacter methods.
    /// </summary>
    [SerializeField] GameObject         m_characterLeftRoot; 
    [SerializeField] GameObject         m_characterRightRoot;
    [SerializeField] GameObject         m_characterLeftMiddleRoot;
    [SerializeField] GameObject         m_characterRightMiddleRoot;
    
    /// <summary>
    /// Destroyed together with this component in OnDestroy; the public accessor lets other code
    /// replace it.
    /// </summary>
    [SerializeField] GameObject         m_audioLoaderObject;
    [SerializeField] UILabel            m_debugDialogueSceneLabel;

    [SerializeField] GameObject         m_backButtonConfirmationPopupPrefab;
    [SerializeField] GameObject         m_backButtonConfirmationPopupRoot;
    /// <summary>
    /// Live popup instance, or null when no popup is open. The back-button coroutine checks it to
    /// decide between opening a popup and dismissing one.
    /// </summary>
    GameObject                          m_backButtonConfirmationPopup;
    
    /// <summary>
    /// Carries left-over time between frames so the reveal rate does not depend on frame rate. It
    /// is reset to zero whenever a new line starts.
    /// </summary>
    float                               m_revealTimer = 0f;
    /// <summary>
    /// Null unless RegisterWithMediatorState has run. When it is set, finishing the scene hands
    /// control to it instead of starting a scene transition.
    /// </summary>
    MapDialogueSceneState               m_mediatorState;
    /// <summary>
    /// False until Start has waited for its dependencies, and set false again once the scene
    /// finishes or the player leaves. It gates both Update and UpdateInternal.
    /// </summary>
    bool                                m_isReady = false;

    /// <summary>
    /// Mirror of the DialogueSceneData's progress, recomputed from scratch by UpdateInternalState;
    /// every button handler branches on it.
    /// </summary>
    enum InternalState
    {
        Unknown,
        Revealing,
        FullLineShown,
        IsShowingPlayerOptions,
        IsFinished
    }

    InternalState                       m_internalState;
    /// <summary>
    /// Set once in Start. GetSaveGame and GetTutorialState read through it, so they need Start to
    /// have reached CacheSaveGameBehaviour.
    /// </summary>
    SaveGameBehaviour                   m_cachedSaveGameBehaviour;

// ----------------------------------------------------------------------------
// Accessors
// ----------------------------------------------------------------------------
    public GameObject                   AudioLoaderObject { get {return m_audioLoaderObject;} set{m_audioLoaderObject = value;} }

// ----------------------------------------------------------------------------
// MonoBehaviour
// ----------------------------------------------------------------------------
    IEnumerator Start()
    {
        // Dependencies are awaited in order: localisation, then the save game, then the end of the
        // scene transition. Nothing below runs until all three are ready.
        while (!SingletonManager.IsReady<LocalisationBehaviour>())
        {
            Logging.Log("Waiting for LocalisationBehaviour to be ready!");
            yield return new WaitForEndOfFrame();
        }

        while(!SingletonManager.IsReady<SaveGameBehaviour>())
        {
            yield return null;
        }
        CacheSaveGameBehaviour();

        SceneManager sceneManager = SingletonManager.Get<SceneManager>();
        // Without a SceneManager the coroutine ends here and m_isReady stays false, so Update
        // never reveals text.
        if(sceneManager == null)
        {
            yield break;
        }
        // Wait for level transition to finish before setting it as done
        while(!sceneManager.IsNearlyFinished())
        {
            yield return null;
            // If we're switching again, stop waiting.
            sceneManager = SingletonManager.Get<SceneManager>();
            if(sceneManager == null)
            {
                yield break;
            }
        }

        // m_isReady is set only after the restart, so Update and UpdateInternal never run against
        // data that has not been restarted.
        m_dialogueSceneData.Restart(this);
        m_internalState = InternalState.Unknown;
        m_isReady = true;
        
        GameState gameState = SingletonManager.Get<GameState>();
        // The back-button coroutine runs only when the dialogue is not taking place on the map.
        if(!gameState.DialogueSceneIsTakingPlaceOnTheMap)
        {
            StartCoroutine(HandleBackButtonCoroutine());
        }

        // Computes the first internal state and every visual from the freshly restarted data.
        UpdateInternal();
        UpdateCharacterDisplay();

        PostAudioTelemetry("Start");
        LogTelemetry("Start");
    }

// ----------------------------------------------------------------------------
    void Update()
    {
        // Nothing is revealed before Start completes, or after the scene has finished or been
        // left.
        if(!m_isReady)
        {
            return;
        }

        UpdateDialogueTextDisplay();
    }

// ----------------------------------------------------------------------------
    void OnDestroy()
    {
        // Audio telemetry is posted before the audio loader is destroyed, reporting the line
        // reached at that point.
        PostAudioTelemetry("Finished");

        if(m_audioLoaderObject != null)
        {
            Destroy(m_audioLoaderObject);
            m_audioLoaderObject = null;
        }

        // Character cleanup goes through the data object, with this mediator passed in.
        m_dialogueSceneData.DestroyInstantiatedCharacters(this);
    }

// ----------------------------------------------------------------------------
    public GameObject InstantiateCharacterLeft(GameObject characterPrefab)
    {           
        // NGUITools.AddChild instantiates the prefab as a child of the given root, so the
        // character takes that root's place and layer.
        GameObject instantiatedCharacter = NGUITools.AddChild(m_characterLeftRoot, characterPrefab);
        
        return instantiatedCharacter;
    }

// ----------------------------------------------------------------------------
    public GameObject InstantiateCharacterRight(GameObject characterPrefab)
    {           
        GameObject instantiatedCharacter = NGUITools.AddChild(m_characterRightRoot, characterPrefab);
        
        return instantiatedCharacter;
    }

// ----------------------------------------------------------------------------
    public GameObject InstantiateCharacterLeftMiddle(GameObject characterPrefab)
    {           
        GameObject instantiatedCharacter = NGUITools.AddChild(m_characterLeftMiddleRoot, characterPrefab);
        
        return instantiatedCharacter;
    }

// ----------------------------------------------------------------------------
    public GameObject InstantiateCharacterRightMiddle(GameObject characterPrefab)
    {           
        GameObject instantiatedCharacter = NGUITools.AddChild(m_characterRightMiddleRoot, characterPrefab);
        
        return instantiatedCharacter;
    }

// ----------------------------------------------------------------------------
    public GameObject InstantiateCharacterMiddle(GameObject characterPrefab)
    {           
        GameObject instantiatedCharacter = NGUITools.AddChild(m_characterRightRoot, characterPrefab);
        
        return instantiatedCharacter;
    }

// ----------------------------------------------------------------------------
    public void DestroyInstantiatedCharacter(GameObject instantiatedGameObject)
    {
        Destroy(instantiatedGameObject);
    }

// ----------------------------------------------------------------------------
	public void RegisterWithMediatorState(MapDialogueSceneState mediatorState)
	{
		// Keeps the state so OnButtonNextLineClicked can report the finish to it, and registers
		// the dialogue root with it.
		m_mediatorState = mediatorState;
		m_mediatorState.RegisterDialogueScene(m_dialogueSceneRoot);
	}

// ----------------------------------------------------------------------------
    void UpdateInternal()
    {
		// Keeps button handlers from refreshing before Start has finished or after the scene has
		// ended.
		if(!m_isReady)
		{
			return;
		}
	
        // The state must be recomputed before the visuals, because UpdateCharacterDisplay and
        // UpdateButtonDisplay branch on it.
        UpdateInternalState();
        UpdateVisualState();
    }

// ----------------------------------------------------------------------------
    void UpdateInternalState()
    {
        // The three queries are read once and checked in priority order: finished, then player
        // options, then full line, otherwise still revealing. For example, a finished scene whose
        // last line is fully shown counts as IsFinished.
        bool isAllOfLineShown = m_dialogueSceneData.IsAllOfLineShown();
        bool isFinished = m_dialogueSceneData.IsFinished();
        bool isShowingPlayerOptions = m_dialogueSceneData.IsShowingPlayerOptions(); 

        m_internalState = InternalState.Unknown;

        if(isFinished)
        {
            if(m_internalState != InternalState.IsFinished)
            {
                m_tapIcon.gameObject.SetActive(true);
                m_tapIcon.Play("GUI_ToadTapWiggle");
            }

            m_internalState = InternalState.IsFinished;
        }
        else
        if(isShowingPlayerOptions)
        {
            m_internalState = InternalState.IsShowingPlayerOptions;
        }
        else
        if(isAllOfLineShown)
        {
            if(m_internalState != InternalState.FullLineShown)
            {
                m_tapIcon.gameObject.SetActive(true);
                m_tapIcon.Play("GUI_ToadTapWiggle");
            }

            m_internalState = InternalState.FullLineShown;
        }
        else
        {
            // While text is still revealing, the tap prompt is stopped and hidden.
            m_tapIcon.Stop();
            m_tapIcon.gameObject.SetActive(false);

            m_internalState = InternalState.Revealing;
        }
    }

// ----------------------------------------------------------------------------
    void UpdateVisualState()
    {
        UpdateDialogueTextDisplay();
        UpdateCharacterDisplay();
        UpdateButtonDisplay();

        UpdateDEBUGLabel();
    }

// ----------------------------------------------------------------------------
    void UpdateDEBUGLabel()
    {
        // Written only when the label exists and is active. The line number is one-based and
        // followed by the branch letter, so index 2 after option B shows Line: 3B.
        if(m_debugDialogueSceneLabel != null && m_debugDialogueSceneLabel.gameObject.activeInHierarchy)
        {
            m_debugDialogueSceneLabel.text = String.Format("Scene: {0}, Line: {1}{2}",
                                                            m_dialogueSceneData.SceneIdentifier,
                                                            m_dialogueSceneData.CurrentLineIndex + 1,
                                                            m_dialogueSceneData.ChoseOptionB ? "B" : "A");
        }
    }

// ----------------------------------------------------------------------------
    void UpdateDialogueTextDisplay()
    {
        // Fixed-step reveal: the timer accumulates frame time and each whole step reveals one
        // character. At 5 per second with a 0.45 s frame, two characters are revealed and 0.05 s
        // carries over. Time.deltaTime is zero while the popup holds timeScale at 0, so revealing
        // pauses.
        float secondsPerCharacter = 1.0f / m_charactersRevealedPerSecond;
        m_revealTimer += Time.deltaTime;

        while(m_revealTimer >= secondsPerCharacter)
        {
            m_dialogueSceneData.RevealNextCharacter(this);
            m_revealTimer -= secondsPerCharacter;

            // In the options state the revealed text goes to the option button labels, but only to
            // buttons that are active. In every other state it goes to the main dialogue label.
            if(m_internalState == InternalState.IsShowingPlayerOptions)
            {
                if(m_buttonOptionA.activeSelf)
                {
                    m_buttonOptionA.GetComponentInChildren<UILabel>().text = m_dialogueSceneData.GetTextOptionA();
                }

                if(m_buttonOptionB.activeSelf)
                {
                    m_buttonOptionB.GetComponentInChildren<UILabel>().text = m_dialogueSceneData.GetTextOptionB();
                }
            }
            else
            {
                string currentLineText = m_dialogueSceneData.GetDialogueText();
                m_dialogueTextLabel.text = currentLineText;
            }
            // The state is recomputed after each character, so the tap prompt appears as soon as
            // the last character is revealed.
            UpdateInternalState();
        }
    }

// ----------------------------------------------------------------------------
    void UpdateCharacterDisplay()
    {
        // Everything is hidden first and then the pieces for the current speaker position are
        // switched on, so nothing from the previous line stays visible. A position outside the
        // handled cases leaves the whole dialogue display hidden.
        CharacterPosition characterPosition = m_dialogueSceneData.GetCurrentCharacterPosition();
        string characterName = m_dialogueSceneData.GetCurrentCharacterName();

        m_dialogueOutput.SetActive(false);
        
        m_characterBoxLeft.SetActive(false);
        m_characterBoxCentre.SetActive(false);
        m_characterBoxCentreOption.SetActive(false);
        m_characterBoxRight.SetActive(false);
        m_pointerLeft.SetActive(false);
        m_pointerRight.SetActive(false);
        m_pointerLeftMiddle.SetActive(false);
        m_pointerRightMiddle.SetActive(false);

        m_dialogueBackgroundNormal.gameObject.SetActive(false);
        m_dialogueBackgroundPlayer.gameObject.SetActive(false);

        switch(characterPosition)
        {
            case CharacterPosition.Left:
                m_dialogueOutput.SetActive(true);
                
                m_dialogueBackgroundNormal.gameObject.SetActive(true);
                m_characterBoxLeft.SetActive(true);
                m_characterBoxLeft.GetComponentInChildren<UILabel>().text = characterName;
                m_pointerLeft.SetActive(true);
                break;
            // Left-middle reuses the left name box and differs only in its pointer; right-middle
            // does the same on the right side.
            case CharacterPosition.LeftMiddle:
                m_dialogueOutput.SetActive(true);
                
                m_dialogueBackgroundNormal.gameObject.SetActive(true);
                m_characterBoxLeft.SetActive(true);
                m_characterBoxLeft.GetComponentInChildren<UILabel>().text = characterName;
                m_pointerLeftMiddle.SetActive(true);
                break;
            case CharacterPosition.Right:
                m_dialogueOutput.SetActive(true);
                
                m_dialogueBackgroundNormal.gameObject.SetActive(true);
                m_characterBoxRight.SetActive(true);
                m_characterBoxRight.GetComponentInChildren<UILabel>().text = characterName;
                m_pointerRight.SetActive(true);
                break;
            case CharacterPosition.RightMiddle:
                m_dialogueOutput.SetActive(true);
                m_dialogueBackgroundNormal.gameObject.SetActive(true);
                m_characterBoxRight.SetActive(true);
                m_characterBoxRight.GetComponentInChildren<UILabel>().text = characterName;
                m_pointerRightMiddle.SetActive(true);
                break;
            case CharacterPosition.Middle:

                // The middle position belongs to the player. With options shown, the centre option
                // box and both option buttons appear with empty labels, which the reveal loop then
                // fills. Otherwise the centre box is shown with the player background.
                if(m_internalState == InternalState.IsShowingPlayerOptions)
                {
                    m_characterBoxCentreOption.SetActive(true);
                    m_characterBoxCentreOption.GetComponentInChildren<UILabel>().text = characterName;

                    m_buttonOptionA.SetActive(true);
                    m_buttonOptionB.SetActive(true);
                    m_buttonOptionA.GetComponentInChildren<UILabel>().text = string.Empty;
                    m_buttonOptionB.GetComponentInChildren<UILabel>().text = string.Empty;
                }
                else
                {
                    m_dialogueOutput.SetActive(true);
                    

                    m_characterBoxCentre.SetActive(true);
                    m_characterBoxCentre.GetComponentInChildren<UILabel>().text = characterName;
                    m_dialogueBackgroundPlayer.gameObject.SetActive(true);
                }
                // Player uses this box
                break;
        }
    }

// ----------------------------------------------------------------------------
    string GetLocalisedText(string textKey)
    {
        // Looks up a key through the localisation singleton, which Start waits for before anything
        // else.
        LocalisationBehaviour locBehaviours = SingletonManager.Get<LocalisationBehaviour>();
        return locBehaviours.GetText(textKey);
    }

// ----------------------------------------------------------------------------
    void UpdateButtonDisplay()
    {
        // The option buttons and the next-line button are mutually exclusive, and the choice
        // depends only on the internal state.
        if(m_internalState == InternalState.IsShowingPlayerOptions)
        {
            m_buttonOptionA.SetActive(true);
            m_buttonOptionB.SetActive(true);
            m_buttonNextLine.SetActive(false);
        }
        else
        {
            m_buttonOptionA.SetActive(false);
            m_buttonOptionB.SetActive(false);
            m_buttonNextLine.SetActive(true);
        }
        
    }

// ----------------------------------------------------------------------------
    public void OnButtonOptionAClicked()
    {
        // Clicks are ignored unless options are shown. A click while the option text is still
        // revealing only completes the reveal, so making the choice takes a second click once all
        // the text is shown.
        if(m_internalState == InternalState.IsShowingPlayerOptions)
        {
            LogTelemetry("OnButtonOptionAClicked");
            
            if(m_dialogueSceneData.IsAllOfLineShown())
            {
                m_dialogueSceneData.ChooseOptionA(this);
                UpdateInternal();
            }
            else
            {
                m_dialogueSceneData.SkipReveal(this);
            }
        }
    }

// ----------------------------------------------------------------------------
    public void OnButtonOptionBClicked()
    {
        // Same two-step behaviour as option A: the first click finishes the reveal and a later
        // click chooses.
        if(m_internalState == InternalState.IsShowingPlayerOptions)
        {
            LogTelemetry("OnButtonOptionBClicked");
            
            if(m_dialogueSceneData.IsAllOfLineShown())
            {
                m_dialogueSceneData.ChooseOptionB(this);
                UpdateInternal();
            }
            else
            {
                m_dialogueSceneData.SkipReveal(this);
            }
        }
    }

// ----------------------------------------------------------------------------
    public void AutomaticallyGoToNextLine()
    {
        // Telemetry is logged before the state checks, so it is logged even when the call changes
        // nothing.
        LogTelemetry("AutomaticallyGoToNextLine");

        // These are two separate ifs, not a switch. If skipping the reveal leaves the full line
        // shown, the same call also moves to the next line. OnButtonNextLineClicked, by contrast,
        // takes one step per click.
        if(m_internalState == InternalState.Revealing)
        {
            m_dialogueSceneData.SkipReveal(this);
            UpdateInternal();
        }

        if(m_internalState == InternalState.FullLineShown)
        {
            m_dialogueSceneData.MoveToNextLine(this, false);
            UpdateInternal();
            // The timer is reset after the move so the new line starts its reveal from zero
            // instead of using left-over time.
            m_revealTimer = 0f;
        }
    }

// ----------------------------------------------------------------------------
    public void OnButtonNextLineClicked()
    {
        LogTelemetry("OnButtonNextLineClicked");

        // One step per click: revealing skips to the full line, a full line advances, and a
        // finished scene leaves. In the Unknown and options states the click only logs telemetry.
        switch(m_internalState)
        {
            case InternalState.Revealing:
            {
                m_dialogueSceneData.SkipReveal(this);
                UpdateInternal();
            }
            break;
            case InternalState.FullLineShown:
            {
                m_dialogueSceneData.MoveToNextLine(this, true);
                UpdateInternal();
                m_revealTimer = 0f;
            }
            break;
            case InternalState.IsFinished:
            {
                UpdateInternal();
                // m_isReady is cleared after the final refresh, so no further reveals or refreshes
                // run while the scene is left.
                m_isReady = false;
                m_dialogueSceneData.OnFinished(this);

                // A registered map state takes over. Otherwise GameState flags pick the
                // destination: replay story takes precedence over map-started, and each flag is
                // cleared before the transition. If neither flag is set and
                // HasReturnedFromDialogueScene is already true, no transition is started.
                if(m_mediatorState != null)
                {
                    m_mediatorState.OnDialogueSceneFinished();
                }
                else
                {
                    // This will go to the main settings as before
                    GameState gameState = SingletonManager.Get<GameState>();

                    if(gameState.DialogueSceneWasStartedFromReplayStory)
                    {
                        gameState.DialogueSceneWasStartedFromReplayStory = false;
                        m_backToMapTransition.TransitionToScene();
                    }
                    else if(gameState.DialogueSceneWasStartedFromTheMap)
                    {
                        gameState.HasReturnedFromDialogueScene = true;
                        gameState.DialogueSceneWasStartedFromTheMap = false;
                        m_backToMapTransition.TransitionToScene();
                    }
                    else if(!gameState.HasReturnedFromDialogueScene)
                    {   
                        m_backToMainSettingsTransition.TransitionToScene();
                    }
                }
            }
            break;
        }
    }

// ----------------------------------------------------------------------------
    void LogTelemetry(string context)
    {
        // Line info is the one-based line number plus the branch letter; the first line with
        // option A gives 1A.
        string lineInfo = String.Format("{0}{1}", m_dialogueSceneData.CurrentLineIndex + 1, 
                                                 m_dialogueSceneData.ChoseOptionB ? "B" : "A");
        LogDialogTelemetry(m_internalState.ToString(), context,
                           m_dialogueSceneData.SceneIdentifier, lineInfo);
    }

// ----------------------------------------------------------------------------
    void LogDialogTelemetry(string internalDialogSceneState, string context,
                            string scene, string lineInfo)
    {
        // Any tutorial state other than Finished selects the tutorial telemetry, which also
        // carries the state's name.
        SaveGame.TutorialState tutorialState = GetTutorialState();
        if (tutorialState != SaveGame.TutorialState.Finished) {
            // post the extended telemetry if the user is in tutorial mode
            HSecretsTelemetry.PostDialogTutorialTelemetry(internalDialogSceneState, context,
                                                          scene, lineInfo, tutorialState.ToString());
        }
        else {
            HSecretsTelemetry.PostDialogTelemetry(internalDialogSceneState, context,
                                                  scene, lineInfo);
        }
    }

// ----------------------------------------------------------------------------
    void PostAudioTelemetry(string context)
    {
        string lineInfo = String.Format("{0}{1}", m_dialogueSceneData.CurrentLineIndex + 1, 
                                                 m_dialogueSceneData.ChoseOptionB ? "B" : "A");
        HSecretsTelemetry.PostDialogAudioTelemetry(m_internalState.ToString(), context,
                                                   m_dialogueSceneData.SceneIdentifier, lineInfo);
    }

// ----------------------------------------------------------------------------
	void CacheSaveGameBehaviour()
	{
		// A missing behaviour or missing save data only raises a 15-second debug notification;
		// start-up continues.
		m_cachedSaveGameBehaviour = SingletonManager.Get<SaveGameBehaviour>();
		
		if(m_cachedSaveGameBehaviour == null)
		{
			DebugNotifications.AddNotification("Failed to cache SaveGameBehaviour", TimeSpan.FromSeconds(15));
		}
		else
		if(m_cachedSaveGameBehaviour.Data == null)
		{
			DebugNotifications.AddNotification("Failed to find valid SaveGame", TimeSpan.FromSeconds(15));
		}
	}

// ----------------------------------------------------------------------------
	SaveGame GetSaveGame()
	{
		// Reads the cached behaviour's data, so CacheSaveGameBehaviour must have run first.
		return m_cachedSaveGameBehaviour.Data;
	}

// ----------------------------------------------------------------------------
	public SaveGame.TutorialState GetTutorialState()
	{
		return GetSaveGame().CurrentTutorialState;
	}

// ----------------------------------------------------------------------------
    // ---------- Back button handling ----------
// ----------------------------------------------------------------------------
    IEnumerator HandleBackButtonCoroutine()
    {
        while(true)
        {
            // Yielding first makes the loop check once per frame. The loop runs until this object
            // is destroyed.
            yield return null;

            if(Input.GetKeyDown(KeyCode.Escape))
            {
                SceneManager sceneManager = SingletonManager.Get<SceneManager>();

                // Escape is ignored while a scene switch is in progress.
                if(!sceneManager.IsSwitching())
                {
                    bool backButtonWasHandledBySomethingElse = false;

                    // Networking gets the first chance to consume Escape; this scene acts only if
                    // networking declines it.
                    backButtonWasHandledBySomethingElse = SingletonManager.Get<SetupNetworking>().HandleBackButton();
                    
                    if(!backButtonWasHandledBySomethingElse)
                    {
                        // With a popup open, Escape dismisses it the same way the second popup
                        // button does; with no popup, Escape opens one.
                        if(m_backButtonConfirmationPopup != null)
                        {
                            OnPopupButton02Clicked();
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

// ----------------------------------------------------------------------------
    GameObject InstantiatePopupPrefabAtRoot(GameObject prefab, GameObject popupRoot)
    {
        // Instantiates the prefab and parents it under the root with identity local transforms.
        GameObject popup = Instantiate(prefab) as GameObject;
        popup.SetParentTransformIdentityLocalTransforms(popupRoot.transform);

        return popup;
    }

// ----------------------------------------------------------------------------
    void SendGameEvent(System.Enum eventType)
    {
        // Events are sent only once the router is ready; otherwise an assert fires. Any exception
        // is logged and not rethrown, so a failing event does not reach the caller.
        try
        {
            if(SingletonManager.IsReady<GameEventRouter>())
            {
                SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
            }
            else
            {
                DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
            }
        }
        catch(Exception ex)
        {
            Logging.LogError("DialogueSceneMediator: SendGameEvent: exception: " + ex.ToString());
        }
    }

// ----------------------------------------------------------------------------
    void PauseAudio()
    {
        SendGameEvent(SettingsGameEvents.PauseAllAudio);
    }

// ----------------------------------------------------------------------------
    void ResumeAudio()
    {
        SendGameEvent(SettingsGameEvents.UnpauseAllAudio);
    }

// ----------------------------------------------------------------------------
    // ---------- Popup handling ----------
// ----------------------------------------------------------------------------
    void ShowBackButtonConfirmationPopup()
    {
        if(m_backButtonConfirmationPopup != null)
        {
            DebugUtils.Assert(false, "Attempting to instantiate confirmation popup when there still is one!");
        }
        
        // A time scale of 0 freezes Time.deltaTime, so the text reveal stops while the popup is
        // open; audio is paused through a game event.
        Time.timeScale = 0;
        PauseAudio();

        m_backButtonConfirmationPopup = InstantiatePopupPrefabAtRoot(m_backButtonConfirmationPopupPrefab, m_backButtonConfirmationPopupRoot);
        // The popup receives this mediator through Initialise.
        m_backButtonConfirmationPopup.GetComponent<SettingsMenuConfirmationPopup>().Initialise(this);
    }

// ----------------------------------------------------------------------------
    public void OnPopupButton01Clicked()
    {
        // Confirm-leave handler. It is ignored during a scene switch or when no popup is open.
        SceneManager sceneManager = SingletonManager.Get<SceneManager>();

        if(sceneManager.IsSwitching())
        {
            return;
        }

        if(m_backButtonConfirmationPopup != null)
        {
            // Hiding the popup first restores time scale and audio before the transition starts.
            HideBackButtonConfirmationPopup();

            // Two tutorial states advance to their arrow variants when the player leaves this way;
            // other states are left unchanged.
            if(GetTutorialState() == SaveGame.TutorialState.TrainStationCongratulations)
            {
                GetSaveGame().SetTutorialState(SaveGame.TutorialState.TrainStationCongratulationsArrow);
            }
            else if(GetTutorialState() == SaveGame.TutorialState.BankVaultIntroDialogue)
            {
                GetSaveGame().SetTutorialState(SaveGame.TutorialState.BankVaultIntroDialogueArrow);
            }

            m_isReady = false;
            GameState gameState = SingletonManager.Get<GameState>();
            // Clears the replay flag before returning to the map.
            gameState.DialogueSceneWasStartedFromReplayStory = false;
            m_backToMapTransition.TransitionToScene();
        }
    }

// ----------------------------------------------------------------------------
    public void OnPopupButton02Clicked()
    {
        // Dismiss handler: closes the popup and resumes time and audio without leaving the scene.
        SceneManager sceneManager = SingletonManager.Get<SceneManager>();

        if(sceneManager.IsSwitching())
        {
            return;
        }

        if(m_backButtonConfirmationPopup != null)
        {
            HideBackButtonConfirmationPopup();
        }
    }

// ----------------------------------------------------------------------------
    void HideBackButtonConfirmationPopup()
    {
        // The time scale is set back to 1, not to whatever value it had before the popup.
        if(m_backButtonConfirmationPopup == null)
        {
            DebugUtils.Assert(false, "Attempting to destroy confirmation popup when there isn't one!");
        }

        Time.timeScale = 1;
        ResumeAudio();        

        Destroy(m_backButtonConfirmationPopup);
        m_backButtonConfirmationPopup = null;
    }
}
}
