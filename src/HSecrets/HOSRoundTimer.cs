using UnityEngine;
using Belviro.Core;

namespace HSecrets
{
    /// <summary>
    /// Round countdown HUD. It counts the round's time down while the round plays, holds during a
    /// time freeze, raises the 20 and 10 seconds left alerts, pulses every second near the end and
    /// tells the mediator once when the time has run out.
    /// </summary>
    public class HOSRoundTimer : HOSHUDDisplay
    {
        [SerializeField]
        private UILabel m_timeLabel;

        private float m_roundTimeSeconds = 0f;
        private bool m_hasRunOut = false;
        private bool m_isTimeFreezeActive = false;

        private bool m_sent20SecondsLeftAlert = false;
        private bool m_sent10SecondsLeftAlert = false;

        /// <summary>
        /// Start value that no real time matches, so the first update always writes the label.
        /// </summary>
        private int m_lastDisplayedSeconds = -1;

        /// <summary>
        /// Sets the full time of the round. The time freeze is left as it is, since it belongs to
        /// the power-up that started it.
        /// </summary>
        public void Reset(HOSMediator mediator)
        {
            m_roundTimeSeconds = mediator.GetRoundTimeLimitSeconds(false, false, false);
            m_hasRunOut = false;
            m_sent20SecondsLeftAlert = false;
            m_sent10SecondsLeftAlert = false;
            m_lastDisplayedSeconds = -1;
        }

        public void UpdateRoundTimer(HOSMediator mediator)
        {
            // The freeze ends with the power-up's own time: a button that started it with the
            // round is hidden, so it never tells the timer that the freeze is over.
            if(m_hasRunOut || (m_isTimeFreezeActive && mediator.IsTimeFreezeActive()))
            {
                return;
            }

            if(SingletonManager.Get<GameState>().DEBUG_ShouldPauseHiddenObjectSceneTimer)
            {
                return;
            }

            m_roundTimeSeconds -= Time.deltaTime;

            if(!m_sent20SecondsLeftAlert && m_roundTimeSeconds <= 20f)
            {
                m_sent20SecondsLeftAlert = true;
                mediator.SendGameEvent(HOSGameEvent.Timer20SecondsLeftAlert, this);
            }

            if(!m_sent10SecondsLeftAlert && m_roundTimeSeconds <= 10f)
            {
                m_sent10SecondsLeftAlert = true;
                mediator.SendGameEvent(HOSGameEvent.Timer10SecondsLeftAlert, this);
            }

            if(m_roundTimeSeconds <= 0f)
            {
                m_roundTimeSeconds = 0f;
                m_hasRunOut = true;
                mediator.OnRoundTimerRanOut(this);
            }
        }

        /// <summary>
        /// Shows the time as m:ss, e.g. 95 seconds gives "1:35", and pulses once a second from the
        /// mediator's pulse threshold down.
        /// </summary>
        public void UpdateVisualState(HOSMediator mediator)
        {
            int totalSeconds = GetRoundTimeInt(mediator);
            if(totalSeconds == m_lastDisplayedSeconds)
            {
                return;
            }

            bool isFirstUpdate = (m_lastDisplayedSeconds < 0);
            m_lastDisplayedSeconds = totalSeconds;

            int minutes = totalSeconds / 60;
            int seconds = totalSeconds - minutes * 60;
            m_timeLabel.text = string.Format("{0}:{1:00}", minutes, seconds);

            if(!isFirstUpdate && totalSeconds > 0 && totalSeconds <= mediator.GetRoundTimeInSecondsStartPulsingAt())
            {
                StartCoroutine(PulseNow());
            }
        }

        public void ShowTimeLabel(bool shouldShow)
        {
            m_timeLabel.gameObject.SetActive(shouldShow);
        }

        /// <summary>
        /// Whole seconds left, rounded up, so the label shows 0:00 only once the time has run out.
        /// </summary>
        public int GetRoundTimeInt(HOSMediator mediator)
        {
            return Mathf.CeilToInt(m_roundTimeSeconds);
        }

        public float GetRoundTimeFloat(HOSMediator mediator)
        {
            return m_roundTimeSeconds;
        }

        public void IncreaseRoundTime(HOSMediator mediator, HOSItem item)
        {
            if(m_hasRunOut)
            {
                return;
            }

            m_roundTimeSeconds += item.GetTimeBoost();
        }

        /// <summary>
        /// A penalty never takes the time below zero; the next update then ends the round.
        /// </summary>
        public void DecreaseRoundTime(HOSMediator mediator, int decrease)
        {
            if(m_hasRunOut)
            {
                return;
            }

            m_roundTimeSeconds = Mathf.Max(0f, m_roundTimeSeconds - decrease);
        }

        public void ActivateTimeFreeze()
        {
            m_isTimeFreezeActive = true;
        }

        public void DeactivateTimeFreeze()
        {
            m_isTimeFreezeActive = false;
        }

        public Vector3 GetParticleTargetPosition()
        {
            return m_timeLabel.transform.position;
        }
    }
}
