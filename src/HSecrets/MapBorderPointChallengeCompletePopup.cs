/*
 * Popup shown once the border-point challenges are complete. Initialise stores the mediator that
 * the close and let's-go buttons forward to. SetupLocks sets which of the three challenge images
 * are visible.
 */
using Belviro;
using UnityEngine;

namespace HSecrets
{
public class MapBorderPointChallengeCompletePopup : MonoBehaviour 
{
    [SerializeField]
    private GameObject m_challengeImageRoot_01;
    [SerializeField]
    private GameObject m_challengeImageRoot_02;
    [SerializeField]
    private GameObject m_challengeImageRoot_03;

    private MapMediator m_mediator;

    public MapBorderPointChallengeCompletePopup()
    {
    }

    public void Initialise(MapMediator mediator)
    {
        m_mediator = mediator;
    }

    public void OnCloseButtonClicked()
    {
        m_mediator.OnPopupCloseButtonClicked();
    }

    public void OnLetsGoButtonClicked()
    {
        m_mediator.OnPopupButton01Clicked();
    }

    /// <summary>
    /// A total of 1 shows only the middle image. Any other total, which the assert expects to be 3,
    /// shows all three images.
    /// </summary>
    public void SetupLocks(int totalNumberOfChallenges)
    {
        DebugUtils.Assert(totalNumberOfChallenges == 1 || totalNumberOfChallenges == 3, "Expecting the number of border point challenges to be either 1 or 3");
        if (totalNumberOfChallenges == 1)
        {
            m_challengeImageRoot_01.SetActive(false);
            m_challengeImageRoot_02.SetActive(true);
            m_challengeImageRoot_03.SetActive(false);
        }
        else
        {
            m_challengeImageRoot_01.SetActive(true);
            m_challengeImageRoot_02.SetActive(true);
            m_challengeImageRoot_03.SetActive(true);
        }
    }
}
}
