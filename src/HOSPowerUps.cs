/*
 * Holds the activation state and tuning values for the power-ups and answers the mediator's
 * queries about them. Each power-up has a serializable data class for inspector values and a
 * private state object. The tuning getters read the inspector data when
 * m_shouldUseThisDataInEditor is set and the mediator's power-up data otherwise. ActivatePowerUp
 * and IsPowerUpActive dispatch by PowerUpType to the per-power-up methods. Update advances the
 * only timed power-up, time freeze, and reports its progress and finish as game events through the
 * mediator. A debug-menu section, registered in Start and removed in OnDestroy, shows each state
 * and can activate each power-up by hand.
 */
using UnityEngine;

public class HOSPowerUps : MonoBehaviour
{
  [SerializeField]
  private bool                    m_shouldUseThisDataInEditor             = false;
  [SerializeField]
  private HSecrets.HOSMediator    m_mediator                              = null;
  [SerializeField]
  public  TimeFreezeData          TimeFreezeHelperData;
  [SerializeField]
  public  HyperWatsonData         HyperWatsonHelperData;
  [SerializeField]
  public  CleanerSweepData        CleanerSweepHelperData;
  [SerializeField]
  public  ExtraTimeData           ExtraTimeHelperData;
  [SerializeField]
  public  TimeForScoreData        TimeForScoreHelperData;
  [SerializeField]
  public  BoostedData             BoostedHelperData;
  [SerializeField]
  public  HeadStartData           HeadStartHelperData;

  [System.Serializable]
  public class TimeFreezeData
  {
    public int                    FreezeTimeInSeconds                     = 10;
  }

  /// <summary>
  /// The countdown is driven by real time: each frame TimeRemaining falls by the time elapsed since
  /// PreviousRealTime.
  /// </summary>
  private class TimeFreezeState
  {
    public bool                   IsActive                                = false;
    public float                  TimeRemaining                           = 0;
    public float                  PreviousRealTime                        = 0;
  }

  
  [System.Serializable]
  public class HyperWatsonData
  {
    public int                    ChargeTimeInSeconds                     = 10;
    public float                  TimeBetweenPrints                       = 0.02f;
  }

  private class HyperWatsonState
  {
    public bool                   IsActive                                = false;
  }


  [System.Serializable]
  public class CleanerSweepData
  {
    public float                  CleanerSweepMultiplier                  = 1.2f;
  }

  private class CleanerSweepState
  {
    public bool                   IsActive                                = false;
  }


  [System.Serializable]
  public class ExtraTimeData
  {
    public int                    ExtraTimeInSeconds                      = 30;
  }

  private class ExtraTimeState
  {
    public bool                   IsActive                                = false;
  }


  [System.Serializable]
  public class TimeForScoreData
  {
    /// <summary>
    /// Accepted values are Score, Big Score and Super Score; GetReplacementType turns anything else
    /// into Score.
    /// </summary>
    public string                 ReplacementType                         = "Super Score";
  }

  private class TimeForScoreState
  {
    public bool                   IsActive                                = false;
  }


  [System.Serializable]
  public class BoostedData
  {
    public int                    ComboLimit                              = 6;
  }

  private class BoostedState
  {
    public bool                   IsActive                                = false;
  }

  [System.Serializable]
  public class HeadStartData
  {
    public int                    InitialComboValue                       = 3;
  }

  private class HeadStartState
  {
    public bool                   IsActive                                = false;
  }

  

  /// <summary>
  /// Each state object starts inactive. Only the time-freeze flag is ever cleared in this class, so
  /// the other flags stay set once activated.
  /// </summary>
  private TimeFreezeState         m_timeFreezeState                       = new TimeFreezeState();
  private HyperWatsonState        m_hyperWatsonState                      = new HyperWatsonState();
  private CleanerSweepState       m_cleanerSweepState                     = new CleanerSweepState();
  private ExtraTimeState          m_extraTimeState                        = new ExtraTimeState();
  private TimeForScoreState       m_timeForScoreState                     = new TimeForScoreState();
  private BoostedState            m_boostedState                          = new BoostedState();
  private HeadStartState          m_headStartState                        = new HeadStartState();
  
  //--------------------------------------------------------------------------------
  // Unity hooks
  //--------------------------------------------------------------------------------

  private void Start()
  {
    // Registration is undone in OnDestroy, so the subscription lasts only as long as this
    // component.
    RsDebugMenu.DebugMenuSubscribers.Register(OnDebugMenu);
  }

  private void OnDestroy()
  {
    RsDebugMenu.DebugMenuSubscribers.Deregister(OnDebugMenu);
  }

  // This is a debug menu drawing function, so its okay to use GUI elements
  private void OnDebugMenu(System.Enum evtType, GameObject gObj, params object[] parameters)
  {
    using (new RsDebugMenu.Helpers.SectionBlock())
    {
      if (RsDebugMenu.Helpers.SectionOpened("Power Ups"))
      {
        RsDebugMenu.Helpers.Header("Time Freeze");
        RsDebugMenu.Helpers.State(IsTimeFreezeActive(), "IsActive", "True", "False");
        RsDebugMenu.Helpers.Space();

        // The && short-circuits, so each Activate button is drawn only while its power-up is
        // inactive. The menu therefore cannot restart a running time freeze.
        if (!IsTimeFreezeActive() && RsDebugMenu.Helpers.Button("Activate", 200.0f))
        {
          ActivateTimeFreeze();
        }

        RsDebugMenu.Helpers.Space();
        RsDebugMenu.Helpers.Header("Hyper Watson");
        RsDebugMenu.Helpers.State(IsHyperWatsonActive(), "IsActive", "True", "False");
        RsDebugMenu.Helpers.Space();

        if (!IsHyperWatsonActive() && RsDebugMenu.Helpers.Button("Activate", 200.0f))
        {
          ActivateHyperWatson();
        }

        RsDebugMenu.Helpers.Space();
        RsDebugMenu.Helpers.Header("Auto Find");
        RsDebugMenu.Helpers.Space();

        // Auto Find keeps no state, so its button is always drawn and can be pressed repeatedly.
        if (RsDebugMenu.Helpers.Button("Find", 200.0f))
        {
          AutoFindItem();
        }

        RsDebugMenu.Helpers.Header("Cleaner Sweep");
        RsDebugMenu.Helpers.State(IsCleanerSweepActive(), "IsActive", "True", "False");
        RsDebugMenu.Helpers.Space();

        if (!IsCleanerSweepActive() && RsDebugMenu.Helpers.Button("Activate", 200.0f))
        {
          ActivateCleanerSweep();
        }

        RsDebugMenu.Helpers.Space();
        RsDebugMenu.Helpers.Header("Extra Time");
        RsDebugMenu.Helpers.State(IsExtraTimeActive(), "IsActive", "True", "False");
        RsDebugMenu.Helpers.Space();

        if (!IsExtraTimeActive() && RsDebugMenu.Helpers.Button("Activate", 200.0f))
        {
          ActivateExtraTime();
        }

        RsDebugMenu.Helpers.Space();
        RsDebugMenu.Helpers.Header("Time For Score");
        RsDebugMenu.Helpers.State(IsTimeForScoreActive(), "IsActive", "True", "False");
        RsDebugMenu.Helpers.Space();

        if (!IsTimeForScoreActive() && RsDebugMenu.Helpers.Button("Activate", 200.0f))
        {
          ActivateTimeForScore();
        }

        RsDebugMenu.Helpers.Space();
        RsDebugMenu.Helpers.Header("Boosted");
        RsDebugMenu.Helpers.State(IsBoostedActive(), "IsActive", "True", "False");
        RsDebugMenu.Helpers.Space();

        if (!IsBoostedActive() && RsDebugMenu.Helpers.Button("Activate", 200.0f))
        {
          ActivateBoosted();
        }

        RsDebugMenu.Helpers.Space();
        RsDebugMenu.Helpers.Header("Head Start");
        RsDebugMenu.Helpers.State(IsHeadStartActive(), "IsActive", "True", "False");
        RsDebugMenu.Helpers.Space();

        if (!IsHeadStartActive() && RsDebugMenu.Helpers.Button("Activate", 200.0f))
        {
          ActivateHeadStart();
        }

        RsDebugMenu.Helpers.Space();
      }
    }
  }

  //--------------------------------------------------------------------------------
  // Methods
  //--------------------------------------------------------------------------------

  public void Update()
  {
    // Only time freeze needs per-frame work; the other power-ups are plain flags.
    UpdateTimeFreeze();
  }

  // Returns true if the powerUpType should automatically activate when the user arrives on the screen.
  // Returns false if we are waiting for the user to activate the power up.
  public bool ShouldAutoActivatePowerUp(HSecrets.PowerUps.PowerUpType powerUpType)
  {
    // Every type except Invalid therefore auto-activates.
    if (powerUpType == HSecrets.PowerUps.PowerUpType.Invalid) return false;
    return true;
  }

  public void ActivatePowerUp(HSecrets.PowerUps.PowerUpType powerUpType)
  {
    // ExtraTime, Boosted and Invalid have no case here and are ignored; they can be started only by
    // their own Activate methods.
    switch (powerUpType)
    {
      case HSecrets.PowerUps.PowerUpType.TimeFreeze:
        ActivateTimeFreeze();
        break;

      case HSecrets.PowerUps.PowerUpType.HyperWatson:
        ActivateHyperWatson();
        break;

      case HSecrets.PowerUps.PowerUpType.CleanerSweep:
        ActivateCleanerSweep();
        break;

      case HSecrets.PowerUps.PowerUpType.HeadStart:
        ActivateHeadStart();
        break;

      case HSecrets.PowerUps.PowerUpType.TimeForScore:
        ActivateTimeForScore();
        break;
    }
  }

  public bool IsPowerUpActive(HSecrets.PowerUps.PowerUpType powerUpType)
  {
    // ExtraTime and Boosted fall through to the default and report false even after their Activate
    // methods have set their flags.
    switch (powerUpType)
    {
      case HSecrets.PowerUps.PowerUpType.TimeFreeze:
        return IsTimeFreezeActive();

      case HSecrets.PowerUps.PowerUpType.HyperWatson:
        return IsHyperWatsonActive();

      case HSecrets.PowerUps.PowerUpType.CleanerSweep:
        return IsCleanerSweepActive();

      case HSecrets.PowerUps.PowerUpType.HeadStart:
        return IsHeadStartActive();

      case HSecrets.PowerUps.PowerUpType.TimeForScore:
        return IsTimeForScoreActive();

      default:
        return false;
    }
  }
  
  public bool IsTimeFreezeActive()
  {
    return m_timeFreezeState.IsActive;
  }
  
  private int GetTimeFreezeTimeInSeconds()
  {
    // This is read again on every UpdateTimeFreeze call as the progress divisor, not cached at
    // activation.
    if (m_shouldUseThisDataInEditor)
    {
      return TimeFreezeHelperData.FreezeTimeInSeconds;
    }
    return m_mediator.GetPowerUpData().TimeFreezeTimeInSeconds;
  }

  /// <summary>
  /// Calling this while a freeze is running restarts it with the full duration. PreviousRealTime is
  /// reset here so the first update measures only the time since activation.
  /// </summary>
  public void ActivateTimeFreeze()
  {
    m_timeFreezeState.IsActive          = true;
    m_timeFreezeState.TimeRemaining     = GetTimeFreezeTimeInSeconds();
    m_timeFreezeState.PreviousRealTime  = Time.realtimeSinceStartup;

    m_mediator.SendGameEvent(HSecrets.HOSGameEvent.TimeFreezeStarted);
  }

  public void UpdateTimeFreeze()
  {
    if (!IsTimeFreezeActive()) return;

    // Real time since startup is used instead of Time.deltaTime, so the countdown runs at
    // wall-clock speed whatever Time.timeScale is.
    float currentTime = Time.realtimeSinceStartup;
    float deltaTime = currentTime - m_timeFreezeState.PreviousRealTime;
    m_timeFreezeState.PreviousRealTime = currentTime;
    m_timeFreezeState.TimeRemaining -= deltaTime;

    // TimeRemaining is a float, so the division is done in floating point even though the duration
    // is an int. Example: a 10-second freeze with 7.5 s left gives 1 - 0.75 = 0.25. Once
    // TimeRemaining drops below zero the value exceeds 1, and the clamp holds it at 1.
    float percentageComplete = 1 - (m_timeFreezeState.TimeRemaining / GetTimeFreezeTimeInSeconds());
    percentageComplete = Mathf.Clamp01(percentageComplete);

    // This is sent every frame before the finish check, so listeners receive a final progress
    // value of 1 just before TimeFreezeFinished.
    m_mediator.SendGameEvent(HSecrets.HOSGameEvent.TimeFreezePercentageComplete, 
                             percentageComplete);

    if (m_timeFreezeState.TimeRemaining <= 0)
    {
      // Remaining time is set to zero so an overshoot such as -0.02 s does not stay in the state.
      m_timeFreezeState.TimeRemaining  = 0;
      m_timeFreezeState.IsActive       = false;

      m_mediator.SendGameEvent(HSecrets.HOSGameEvent.TimeFreezeFinished);
    }
  }

  public bool IsHyperWatsonActive()
  {
    return m_hyperWatsonState.IsActive;
  }

  public int GetHyperWatsonChargeTimeInSeconds()
  {
    if (m_shouldUseThisDataInEditor)
    {
      return HyperWatsonHelperData.ChargeTimeInSeconds;
    }
    return m_mediator.GetPowerUpData().HyperWatsonChargeTimeInSeconds;
  }

  public float GetHyperWatsonTimeBetweenPrints()
  {
    if (m_shouldUseThisDataInEditor)
    {
      return HyperWatsonHelperData.TimeBetweenPrints;
    }
    return m_mediator.GetPowerUpData().HyperWatsonTimeBetweenPrints;
  }

  public void ActivateHyperWatson()
  {
    // This sets only the flag; this class keeps no timer for the charge.
    m_hyperWatsonState.IsActive        = true;
  }

  public void AutoFindItem()
  {
    // When the mediator returns no item, nothing happens.
    HSecrets.HOSItem item = m_mediator.GetActiveItemForAutoPlayer();
    if (item != null)
    {
      m_mediator.OnItemClicked(item, true);
    }
  }

  public bool IsCleanerSweepActive()
  {
    return m_cleanerSweepState.IsActive;
  }
  
  public float GetCleanerSweepMultiplier()
  {
    if (m_shouldUseThisDataInEditor)
    {
      return CleanerSweepHelperData.CleanerSweepMultiplier;
    }
    return m_mediator.GetPowerUpData().CleanerSweepMultiplier;
  }


  public void ActivateCleanerSweep()
  {
    m_cleanerSweepState.IsActive = true;
  }

  public bool IsExtraTimeActive()
  {
    return m_extraTimeState.IsActive;
  }
  
  public int GetExtraTimeInSeconds()
  {
    if (m_shouldUseThisDataInEditor)
    {
      return ExtraTimeHelperData.ExtraTimeInSeconds;
    }
    return m_mediator.GetPowerUpData().ExtraTimeInSeconds;
  }

  public void ActivateExtraTime()
  {
    m_extraTimeState.IsActive        = true;
  }

  public bool IsTimeForScoreActive()
  {
    return m_timeForScoreState.IsActive;
  }

  public string GetReplacementType()
  {
    // One of the two branches always replaces this default. The check below then maps any unknown
    // or differently cased name, such as super score, to Score.
    string replacementType = "Score";
    if (m_shouldUseThisDataInEditor)
    {
      replacementType = TimeForScoreHelperData.ReplacementType;
    }
    else
    {
      replacementType = m_mediator.GetPowerUpData().TimeForScoreReplacementType;
    }

    if (replacementType != "Score" &&
        replacementType != "Big Score" &&
        replacementType != "Super Score")
    {
      return "Score";
    }

    return replacementType;
  }

  public void ActivateTimeForScore()
  {
    m_timeForScoreState.IsActive = true;
  }

  public bool IsBoostedActive()
  {
    return m_boostedState.IsActive;
  }

  public int GetBoostedComboLimit()
  {
    // Unlike the other getters, this ignores m_shouldUseThisDataInEditor and always returns the
    // inspector value.
    return BoostedHelperData.ComboLimit;
  }

  public void ActivateBoosted()
  {
    m_boostedState.IsActive = true;
  }

  public bool IsHeadStartActive()
  {
    return m_headStartState.IsActive;
  }


  public int GetHeadStartInitialComboValue()
  {
    if (m_shouldUseThisDataInEditor)
    {
      return HeadStartHelperData.InitialComboValue;
    }
    return m_mediator.GetPowerUpData().HeadStartInitialComboValue;
  }

  public void ActivateHeadStart()
  {
    m_headStartState.IsActive = true;
  }
}
