/*
 * Runs the replay-story flow over the map in two popup steps: first a country choice, then a scene
 * choice for that country, and finally a transition into the chosen dialogue scene.
 * m_internalState records which popup is up and drives both the close button and the back button.
 * Opening either popup sends an info-box-open event and disables map zoom and scroll. Destroying
 * it sends the close event and re-enables them, so swapping one popup for the other leaves the map
 * locked. The popup fields act as guards, so repeated open or close calls do nothing.
 */
using System;
using System.Collections;

using UnityEngine;

using HSecrets;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Localisation;
using Belviro.Network.Analytics;

public class ReplayStoryMediator : MonoBehaviour
{
    enum InternalState
    {
        NotShowingAnything,
        ShowingCountryChoicePopup,
        ShowingSceneChoicePopup
    }

    [SerializeField] MapMediator                m_mapMediator;
    [SerializeField] GameObject                 m_renderingRoot;
    [SerializeField] SceneTransition			m_dialogueSceneTransition;
    
    /// <summary>
    /// Starts as NotShowingAnything, the enum's default value, until a popup opens.
    /// </summary>
    InternalState                               m_internalState;

    [SerializeField] GameObject                 m_countryStoryReplayPrefab;
    /// <summary>
    /// Null when the country popup is not shown; the create and destroy methods check it first.
    /// </summary>
    GameObject                                  m_countryStoryReplayPopup;

    [SerializeField] GameObject                 m_sceneReplayPrefab;
    GameObject                                  m_sceneReplayPopup;

// ----------------------------------------------------------------------------
    IEnumerator Start()
    {
        // Only waits for the save game; nothing else happens afterwards.
        while(!SingletonManager.IsReady<SaveGameBehaviour>())
        {
            yield return null;
        }
    }
// ----------------------------------------------------------------------------
// Event Publisher details
// ----------------------------------------------------------------------------
    public void SendGameEvent(System.Enum eventType)
    {
        // Sends only once the router is ready and asserts otherwise. Exceptions are logged and not
        // rethrown.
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
            Logging.LogError("MapMediator: SendGameEvent: exception: " + ex.ToString());
        }
    }

// ----------------------------------------------------------------------------
    public void Restart()
    {        
        // Entry point of the flow: shows the country popup, or does nothing if it is already open.
        InstantiateCountryStoryReplayPopup();    
    }

// ----------------------------------------------------------------------------
// POPUP: Instantiate and Destroy popups
// ----------------------------------------------------------------------------
    GameObject InstantiatePopupPrefabAtRoot(GameObject prefab, GameObject popupRoot)
    {
        GameObject popup = Instantiate(prefab) as GameObject;
        popup.SetParentTransformIdentityLocalTransforms(popupRoot.transform);
        
        return popup;
    }

// ----------------------------------------------------------------------------
    private void InstantiateCountryStoryReplayPopup()
    {
        // An already open popup returns early, so the telemetry and the open event are not
        // repeated.
        if(m_countryStoryReplayPopup != null)
        {
            return;
        }

        TelemetryManager telemetryManager = SingletonManager.Get<TelemetryManager>();
        telemetryManager.LogEvent("ReplayStoryShown");

		m_internalState = InternalState.ShowingCountryChoicePopup;
        SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
        DisableZoomScrolling();
        m_countryStoryReplayPopup = InstantiatePopupPrefabAtRoot(m_countryStoryReplayPrefab, m_renderingRoot);
        // The popup receives this mediator through Initialise.
        m_countryStoryReplayPopup.GetComponent<StoryReplayPopup>().Initialise(this);
    }
    
// ----------------------------------------------------------------------------
    private void DestroyCountryStoryReplayPopup()
    {
        if(m_countryStoryReplayPopup == null)
        {
            return;
        }

		m_internalState = InternalState.NotShowingAnything;
        SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
        EnableZoomScrolling();
        Destroy(m_countryStoryReplayPopup);
        m_countryStoryReplayPopup = null;
    }

// ----------------------------------------------------------------------------
    void InstantiateSceneReplayPopup(string countryIdentifier)
    {
        if(m_sceneReplayPopup != null)
        {
            return;
        }

		m_internalState = InternalState.ShowingSceneChoicePopup;
        SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
        DisableZoomScrolling();
        m_sceneReplayPopup = InstantiatePopupPrefabAtRoot(m_sceneReplayPrefab, m_renderingRoot);
        // Passes this mediator along with the chosen country identifier.
        m_sceneReplayPopup.GetComponent<SceneReplayPopup>().Initialise(this, countryIdentifier);
    }
    
// ----------------------------------------------------------------------------
    private void DestroySceneReplayPopup()
    {
        if(m_sceneReplayPopup == null)
        {
            return;
        }

		m_internalState = InternalState.NotShowingAnything;
        SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
        EnableZoomScrolling();
        Destroy(m_sceneReplayPopup);
        m_sceneReplayPopup = null;
    }

// ----------------------------------------------------------------------------
    // ---------- Callbacks ----------
// ----------------------------------------------------------------------------
    private void EnableZoomScrolling()
    {
        // The map mediator is optional; without it, zoom and scroll are left as they are.
        if(m_mapMediator != null)
        {
            m_mapMediator.EnableZoomingAndScrolling();
        }
    }

// ----------------------------------------------------------------------------
    private void DisableZoomScrolling()
    {
        if(m_mapMediator != null)
        {
            m_mapMediator.DisableZoomingAndScrolling();
        }
    }

// ----------------------------------------------------------------------------
    public void OnCountryButtonClicked(string countryIdentifier)
    {
        SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
        TelemetryParams telemetryParams = new TelemetryParams("countryIdentifier", countryIdentifier);
        TelemetryManager telemetryManager = SingletonManager.Get<TelemetryManager>();
        telemetryManager.LogEvent("ReplayStoryCountry", telemetryParams);

        // Destroy, then create: the close event and re-enable come first, then the open event and
        // disable, so the map ends up locked again.
        DestroyCountryStoryReplayPopup();
        InstantiateSceneReplayPopup(countryIdentifier);
    }

// ----------------------------------------------------------------------------
    public void OnSceneButtonClicked(string countryIdentifier, SceneReplayButton.SceneIdentifier sceneIdentifier)
     {
         SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
         SendGameEvent(NarratorGameEvent.PreviouslyOnTheEnigmaExpress);
         TelemetryParams telemetryParams = new TelemetryParams();

         // The level name and the camera location both come from the country and scene
         // identifiers; telemetry records the scene, the country and the level name.
         string levelToLoadName = DialogueSceneHelper.GetLevelToLoadName(countryIdentifier, sceneIdentifier);

         telemetryParams.Add("sceneIdentifier", sceneIdentifier.ToString());
         telemetryParams.Add("countryIdentifier", countryIdentifier);
         telemetryParams.Add("levelToLoadName", levelToLoadName);
         TelemetryManager telemetryManager = SingletonManager.Get<TelemetryManager>();
         telemetryManager.LogEvent("ReplayStoryScene", telemetryParams);

         // The scene popup is not destroyed here; the transition follows directly.
         StartDialogueScene(levelToLoadName, DialogueSceneHelper.LocationToMoveCameraTo(countryIdentifier, sceneIdentifier));
     }

// ----------------------------------------------------------------------------
    public void OnCloseButtonClicked()
    {
		SendGameEvent(MapGameEvent.DialogCloseButtonPressed);
	
		// From the scene popup, closing goes back to the country popup; from the country popup, it
		// ends the flow. In NotShowingAnything only the close event is sent.
		switch(m_internalState)
		{
			case InternalState.ShowingCountryChoicePopup:
			{
				DestroyCountryStoryReplayPopup();
			}
			break;
			case InternalState.ShowingSceneChoicePopup:
			{
				DestroySceneReplayPopup();
				InstantiateCountryStoryReplayPopup();
			}
			break;
		}
    }

// ----------------------------------------------------------------------------
    public bool HandleBackButton()
    {
        // Returns false when nothing is shown, so the caller can handle Escape itself. Otherwise
        // it closes one step, as the close button does.
        if(m_internalState == InternalState.NotShowingAnything)
        {
            return false;
        }

        OnCloseButtonClicked();

        return true;
    }

// ----------------------------------------------------------------------------
    void StartDialogueScene(string levelToLoadName, string locationToMoveCameraTo)
    {
		GameState gameState = SingletonManager.Get<GameState>();
		// Marks the replay, so a dialogue scene that finishes without a map state returns to the
		// map and clears this flag.
		gameState.DialogueSceneWasStartedFromReplayStory = true;

        // A non-empty camera location means transitioning to the Map scene with the dialogue level
        // loaded additively, and storing the location for the camera. An empty location means
        // loading the level directly with the additive override cleared.
        bool replayStartedFromMap = locationToMoveCameraTo != string.Empty;
        if(replayStartedFromMap)
        {
            m_dialogueSceneTransition.SetSceneToTransitionToOverride("Map");
            m_dialogueSceneTransition.SetSceneToLoadAdditivelyOverride(levelToLoadName);
            gameState.DialogueSceneReplayLocationToMoveCameraTo = locationToMoveCameraTo;
        }
        else
        {
            m_dialogueSceneTransition.SetSceneToTransitionToOverride(levelToLoadName);
            m_dialogueSceneTransition.SetSceneToLoadAdditivelyOverride(string.Empty);
        }

		m_dialogueSceneTransition.TransitionToScene();
    }
}
