using UnityEngine;

/// <summary>
/// The replay menu's first popup: the countries whose story can be replayed. Each country button
/// is named after its three letter identifier ("ENG", "FRA" ...) and is shown only once that
/// country's story can be replayed.
/// </summary>
public class StoryReplayPopup : MonoBehaviour
{
    [SerializeField] GameObject[]               m_countryButtons;

    ReplayStoryMediator                         m_mediator;

// ----------------------------------------------------------------------------
    public void Initialise(ReplayStoryMediator mediator)
    {
        m_mediator = mediator;

        foreach(GameObject countryButton in m_countryButtons)
        {
            countryButton.SetActive(DialogueSceneHelper.IsSceneReplayAvailableForCountry(countryButton.name));
        }
    }

// ----------------------------------------------------------------------------
    public void OnCountryButtonClicked(GameObject countryButton)
    {
        m_mediator.OnCountryButtonClicked(countryButton.name);
    }

// ----------------------------------------------------------------------------
    public void OnCloseButtonClicked()
    {
        m_mediator.OnCloseButtonClicked();
    }
}
