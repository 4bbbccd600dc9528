using UnityEngine;

/// <summary>
/// The replay menu's second popup: the scenes of one country. Only the scenes the player has
/// reached are offered; a click replays one, close goes back to the country choice.
/// </summary>
public class SceneReplayPopup : MonoBehaviour
{
    ReplayStoryMediator                         m_mediator;
    string                                      m_countryIdentifier;

// ----------------------------------------------------------------------------
    public void Initialise(ReplayStoryMediator mediator, string countryIdentifier)
    {
        m_mediator = mediator;
        m_countryIdentifier = countryIdentifier;

        foreach(SceneReplayButton button in GetComponentsInChildren<SceneReplayButton>(true))
        {
            button.gameObject.SetActive(DialogueSceneHelper.IsReplayAvailableForScene(m_countryIdentifier, button.Identifier));
        }
    }

// ----------------------------------------------------------------------------
    public void OnSceneButtonClicked(SceneReplayButton.SceneIdentifier sceneIdentifier)
    {
        m_mediator.OnSceneButtonClicked(m_countryIdentifier, sceneIdentifier);
    }

// ----------------------------------------------------------------------------
    public void OnCloseButtonClicked()
    {
        m_mediator.OnCloseButtonClicked();
    }
}
