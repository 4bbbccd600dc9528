using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Per-item countdown of Chain Reaction mode. The fill drains from full to empty over the time
    /// given to StartItemTimer; the mediator is told once when it runs out. The chain label shows
    /// how many items the current chain holds.
    /// </summary>
    public class HOSItemTimer : MonoBehaviour
    {
        [SerializeField]
        private UISprite m_fillSprite;

        [SerializeField]
        private UILabel m_chainLabel;

        private float m_timeLimitSeconds = 0f;
        private float m_timeRemainingSeconds = 0f;
        private bool m_isRunning = false;

        /// <summary>
        /// Start values that no real value matches, so the first update always writes the fill and
        /// the label.
        /// </summary>
        private float m_lastFillAmount = -1f;
        private int m_lastChainCount = -1;

        /// <summary>
        /// Starts a new countdown of timeAmount seconds, replacing any countdown still running.
        /// </summary>
        public void StartItemTimer(HOSMediator mediator, float timeAmount)
        {
            m_timeLimitSeconds = timeAmount;
            m_timeRemainingSeconds = timeAmount;
            m_isRunning = true;
        }

        /// <summary>
        /// Holds the countdown where it is; only a new StartItemTimer sets it going again.
        /// </summary>
        public void PauseItemTimer(HOSMediator mediator)
        {
            m_isRunning = false;
        }

        public void ResetItemTimer(HOSMediator mediator)
        {
            m_isRunning = false;
            m_timeLimitSeconds = 0f;
            m_timeRemainingSeconds = 0f;
        }

        /// <summary>
        /// The countdown holds during a time freeze, as the combo timer does.
        /// </summary>
        public void UpdateItemTimer(HOSMediator mediator)
        {
            if(!m_isRunning || mediator.IsTimeFreezeActive())
            {
                return;
            }

            m_timeRemainingSeconds -= Time.deltaTime;
            if(m_timeRemainingSeconds <= 0f)
            {
                m_timeRemainingSeconds = 0f;
                m_isRunning = false;
                mediator.OnItemTimerRanOut(this);
            }
        }

        /// <summary>
        /// A timer that has not been started shows a full bar. For example 1.5 seconds left of 6
        /// gives a fill of 0.25.
        /// </summary>
        public void UpdateVisualState(HOSMediator mediator, int chainCount)
        {
            float fillAmount = 1f;
            if(m_timeLimitSeconds > 0f)
            {
                fillAmount = Mathf.Clamp01(m_timeRemainingSeconds / m_timeLimitSeconds);
            }

            if(fillAmount != m_lastFillAmount)
            {
                m_lastFillAmount = fillAmount;
                m_fillSprite.fillAmount = fillAmount;
            }

            if(chainCount != m_lastChainCount)
            {
                m_lastChainCount = chainCount;
                if(m_chainLabel != null)
                {
                    m_chainLabel.text = chainCount.ToString();
                }
            }
        }
    }
}
