/*
 * Map state that runs the fully-unlocked sequence for one location. SetLocationName must be called
 * before Start, which hands the name to the mediator to begin the sequence. The mediator later
 * calls OnTrainArrivedAtLocation, which finishes the unlock and sends events, and then
 * OnTrainSequenceTotallyFinished, which picks the next state. Clicks and popup buttons are ignored
 * while this state is active. Back opens the confirmation popup.
 */
using System;
using Belviro;


namespace HSecrets
{
public class MapLocationFullyUnlockedState : I_MapMediatorState
{
    /// <summary>
    /// If Start runs without SetLocationName, the empty name is what reaches the mediator.
    /// </summary>
    private string m_locationName = string.Empty;
    private MapMediator m_mediator;

    public MapLocationFullyUnlockedState()
    {
    }

    public void SetLocationName(string locationName)
    {
        m_locationName = locationName;
    }

    public override void Start(MapMediator mediator)
    {
        m_mediator = mediator;
        m_mediator.StartFullyUnlockLocationSequence(m_locationName);
    }

    /// <summary>
    /// The unlock is finished before the arrival events go out.
    /// </summary>
    public void OnTrainArrivedAtLocation()
    {
        m_mediator.FinishFullyUnlockingLocation(m_locationName);
        TriggerTrainArrivedAtLocationGameEvent();
    }

    /// <summary>
    /// The checks run in priority order: the tutorial bank step, then rate-us for entrance
    /// locations, then a dialogue scene, and otherwise navigation. For example, an entrance
    /// location while the tutorial is at LetsGoToTheBank goes to the bank dialogue, not rate-us.
    /// </summary>
    public void OnTrainSequenceTotallyFinished()
    {
        if (TutorialHelper.GetTutorialState() == SaveGame.TutorialState.LetsGoToTheBank)
        {
            TutorialHelper.SetTutorialState(SaveGame.TutorialState.BankVaultIntroDialogue);
            m_mediator.StartTutorialStateFromInsideTutorial();
        }
        else if (m_locationName.Contains("entrance") && m_mediator.ShouldShowRateUsPopup())
        {
            m_mediator.StartRateUsPopup();
        }
        else if (DialogueSceneHelper.ShouldStartNextDialogueSceneAfterFullyUnlockingLocation(m_locationName))
        {
            m_mediator.StartDialogueScene(m_locationName);
        }
        else
        {
            m_mediator.StartNavigation();
        }
    }

    private void TriggerTrainArrivedAtLocationGameEvent()
    {
        // This substring check is separate from the switch below, which matches only exact names.
        // Any other name sends no narrator event.
        if (m_locationName.Contains("entrance"))
        {
            m_mediator.SendGameEvent(MapGameEvent.TrainBecameVisible);
        }

        switch (m_locationName)
        {
            case "FRA_chateau":
            {
                m_mediator.SendGameEvent(NarratorGameEvent.CountryUnlockedFrance);
                break;
            }
            case "SPA_garden":
            {
                m_mediator.SendGameEvent(NarratorGameEvent.CountryUnlockedSpain);
                break;
            }
            case "MOR_market":
            {
                m_mediator.SendGameEvent(NarratorGameEvent.CountryUnlockedMorocco);
                break;
            }
            case "EGY_tent":
            {
                m_mediator.SendGameEvent(NarratorGameEvent.CountryUnlockedEgypt);
                break;
            }
            case "ITA_artistStudio":
            {
                m_mediator.SendGameEvent(NarratorGameEvent.CountryUnlockedItaly);
                break;
            }
            default:
            {
                break;
            }
        }
    }

    /// <summary>
    /// Finish, Update and every input handler below are empty, so the sequence cannot be
    /// interrupted except through the back button.
    /// </summary>
    public override void Finish(MapMediator mediator)
    {
    }

    public override void Update(MapMediator mediator)
    {
    }

    public override void OnLocationClicked(string locationName, MapMediator mediator)
    {
    }

    public override void OnPopupCloseButtonClicked(MapMediator mediator)
    {
    }

    public override void OnPopupMainButtonClicked(MapMediator mediator)
    {
    }

    public override void OnPopupButton01Clicked(MapMediator mediator)
    {
    }

    public override void OnPopupButton02Clicked(MapMediator mediator)
    {
    }

    public override void OnPopupButton03Clicked(MapMediator mediator)
    {
    }

    public override void OnPopupButton04Clicked(MapMediator mediator)
    {
    }

    public override void OnPremiumCurrencyDisplayClicked(MapMediator mediator)
    {
    }

    public override void OnEnergyDisplayClicked(MapMediator mediator)
    {
    }

    public override void OnBackButtonClicked(MapMediator mediator)
    {
        mediator.ShowBackButtonConfirmationPopup(this);
    }
}
}
