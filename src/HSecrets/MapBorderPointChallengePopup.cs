/*
 * Challenge popup for a map border point. The caller fills the text labels through the setters,
 * sets up the challenge slots with SetupLocks, and selects the game-mode icon. The close, play and
 * complete-now buttons forward to the mediator's close, button-01 and button-02 handlers, so
 * Initialise must run before any click. The two nested serializable classes group each slot's
 * objects and each mode's sprite so they can be assigned in the Inspector.
 */
using Belviro;
using System;
using UnityEngine;

namespace HSecrets
{
public class MapBorderPointChallengePopup : MonoBehaviour 
{
    /// <summary>
    /// One challenge slot. When shown, a slot displays exactly one of: the new-challenge icon, the
    /// lock, or the full stamp.
    /// </summary>
    [Serializable]
    public class ChallengeLock
    {
        public GameObject ChallengeImageRoot;
        public GameObject LockRoot;
        public UISprite NewChallengeIcon;
        public UISprite StampFull;
    }

    /// <summary>
    /// Pairs a game mode with the sprite that SetupGameModeIcon turns on for it.
    /// </summary>
    [Serializable]
    public class GameModeIcon
    {
        public HOSMediator.GameMode GameMode;
        public UISprite Icon;
    }

    [SerializeField]
    private UILabel m_introLabel;
    [SerializeField]
    private UILabel m_locationNameLabel;
    [SerializeField]
    private UILabel m_challengeLabel;
    [SerializeField]
    private UILabel m_playAmountLabel;
    [SerializeField]
    private UILabel m_skipAmountLabel;
    /// <summary>
    /// Needs at least three entries, because SetupLocks uses indices up to 2 for both supported
    /// totals.
    /// </summary>
    [SerializeField]
    private ChallengeLock[] m_challengeLocks;
    [SerializeField]
    private GameModeIcon[] m_gameModeIcons;
    [SerializeField]
    private UISprite m_energyIcon;

    private MapMediator m_mediator;

    public MapBorderPointChallengePopup()
    {
    }

    public void Initialise(MapMediator mediator)
    {
        m_mediator = mediator;
    }

    public void SetIntroText(string text)
    {
        m_introLabel.text = text;
    }

    public void SetLocationNameText(string text)
    {
        m_locationNameLabel.text = text;
    }

    public void SetChallengeText(string text)
    {
        m_challengeLabel.text = text;
    }

    public void SetPlayAmountText(string text)
    {
        m_playAmountLabel.text = text;
    }

    public void SetSkipAmountText(string text)
    {
        m_skipAmountLabel.text = text;
    }

    public void OnCloseButtonClicked()
    {
        m_mediator.OnPopupCloseButtonClicked();
    }

    public void OnPlayButtonClicked()
    {
        m_mediator.OnPopupButton01Clicked();
    }

    public void OnCompleteNowButtonClicked()
    {
        m_mediator.OnPopupButton02Clicked();
    }

    /// <summary>
    /// With three challenges, each slot's look comes from its index. For example, 1 completed gives
    /// slot 0 the stamp, slot 1 the new icon, and slot 2 the lock.
    /// </summary>
    public void SetupLocks(int totalNumberOfChallenges, int numberOfCompletedChallenges)
    {
        DebugUtils.Assert(totalNumberOfChallenges == 1 || totalNumberOfChallenges == 3, "Expecting the number of border point challenges to be either 1 or 3");
        DebugUtils.Assert(numberOfCompletedChallenges < totalNumberOfChallenges, "Expecting the number of border point completed challenges to be less than the total number of challenges");

        if (totalNumberOfChallenges == 1)
        {
            // A single challenge uses the middle slot, as the complete popup also shows only its
            // middle image for one challenge.
            HideLock(0);
            // num completed challenges should always be 0
            ShowLock(1, true, false);
            HideLock(2);
        }
        else
        {
            for (int index = 0; index < totalNumberOfChallenges; ++index)
            {
                bool challengeIsComplete = index < numberOfCompletedChallenges;
                // The completed and available conditions can never both hold for one index. At
                // most one slot is available, and none is once all are completed.
                bool challengeIsAvailable = index == numberOfCompletedChallenges;
                ShowLock(index, challengeIsAvailable, challengeIsComplete);
            }
        }
    }

    private void HideLock(int index)
    {
        m_challengeLocks[index].ChallengeImageRoot.SetActive(false);
    }

    /// <summary>
    /// Availability is checked before completion, so if a caller passed both flags as true, the
    /// slot would show as new.
    /// </summary>
    private void ShowLock(int index, bool challengeIsAvailable, bool challengeIsComplete)
    {
        m_challengeLocks[index].ChallengeImageRoot.SetActive(true);

        if (challengeIsAvailable)
        {
            m_challengeLocks[index].NewChallengeIcon.gameObject.SetActive(true);
            m_challengeLocks[index].LockRoot.SetActive(false);
            m_challengeLocks[index].StampFull.gameObject.SetActive(false);
        }
        else if (challengeIsComplete)
        {
            m_challengeLocks[index].NewChallengeIcon.gameObject.SetActive(false);
            m_challengeLocks[index].LockRoot.SetActive(false);
            m_challengeLocks[index].StampFull.gameObject.SetActive(true);
        }
        else
        {
            m_challengeLocks[index].NewChallengeIcon.gameObject.SetActive(false);
            m_challengeLocks[index].LockRoot.SetActive(true);
            m_challengeLocks[index].StampFull.gameObject.SetActive(false);
        }
    }

    public void SetupGameModeIcon(HOSMediator.GameMode gameMode)
    {
        // Every entry is set on or off. If no entry matches, all icons are hidden. If several
        // entries share the mode, all of them show.
        foreach (GameModeIcon icon in m_gameModeIcons)
        {
            if (icon.GameMode == gameMode)
            {
                icon.Icon.gameObject.SetActive(true);
            }
            else
            {
                icon.Icon.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the world-space position of the energy icon's transform.
    /// </summary>
    public Vector3 GetEnergyIconPosition()
    {
        return m_energyIcon.transform.position;
    }
}
}
