/*
 * Backs the popup shown after the shop. Initialise writes the location's energy cost on the replay
 * label. Each button sends a button event, then defers to the showing results state. Initialise
 * must run before any button press, because the handlers use the stored mediator and state without
 * null checks.
 */
using UnityEngine;

using Belviro;

public class ScorePanelAfterShopPopup : MonoBehaviour 
{
    [SerializeField]
    private UILabel m_replayAmountLabel;

    [SerializeField]
    private UISprite m_replayEnergySprite;

    private HSecrets.HOSMediator m_mediator;
    private HSecrets.HOSShowingResultsState m_showingResultsState;

	public void Initialise(HSecrets.HOSMediator mediator, HSecrets.HOSShowingResultsState showingResultsState)
	{
        m_mediator = mediator;
        m_showingResultsState = showingResultsState;
        m_replayAmountLabel.text = LocationHelper.GetEnergyCostForCurrentLocation().ToString();
	}

	public void OnContinueButtonClicked()
	{
        m_mediator.SendGameEvent(HSecrets.HOSGameEvent.GenericButtonPressed);
        m_showingResultsState.OnSkipButtonPressed(m_mediator);
	}

    public void OnReplayButtonPressed()
    {
        m_mediator.SendGameEvent(HSecrets.HOSGameEvent.GenericButtonPressed);
        m_showingResultsState.OnReplayButtonPressed(m_mediator);
    }
}
