/*
 * Holds inspector-editable scoring and timing values for four game modes, and can run an automatic
 * tester that plays rounds through the HOSMediator. Start is a coroutine, and when
 * m_ShouldRunAutoTester is set it hands control to AutoTesterCoroutine. That coroutine polls the
 * mediator's state each frame. It starts round anticipation while waiting for a round, clicks the
 * active item while playing, and while results are showing it skips and destroys the scoring
 * screen before waiting for the next round. ShouldUseGameBalancingData returns false.
 */
using System.Collections;
using UnityEngine;

using Belviro;

public class GameBalancingHelper : MonoBehaviour 
{
    [SerializeField]
    private bool m_ShouldUseThisDataInEditor = false;

    [SerializeField]
    private bool m_ShouldRunAutoTester = false;

    [SerializeField]
    private HSecrets.HOSMediator m_Mediator;

    [SerializeField]
	public ComboBalancingData ComboBalancingHelperData;

    [SerializeField]
    public ChainReactionBalancingData ChainReactionBalancingHelperData;

    [System.Serializable]
    public class ComboBalancingData
    {
        public int BaseScore = 4000;

        public int ComboScore = 1500;

        public int ComboLimit = 5;

        public int ComboTimeSeconds = 6;

        public int TimeRemainingBonusPerSecond = 1500;

        public int RoundTimeLimitSeconds5 = 120;
    }

    [System.Serializable]
    public class ChainReactionBalancingData
    {
        public int BaseScore = 4500;

        public int ComboScore = 1500;

        public int FirstItemTimeSeconds = 10;

        public float ItemTimeDropSeconds = 1f;

        public int TimeRemainingBonusPerSecond = 2000;

        public int RoundTimeLimitSeconds5 = 120;
    }

    [System.Serializable]
	public class SelectionBalancingData
	{
		public int BaseScore = 2000;

        public int TimeItemAwardedSeconds = 5;

        public int BigScore = 12000;

		public int ComboScore = 1000;

		public int TimeRemainingBonusPerSecond = 1000;

        /// <summary>
        /// These four default probabilities add up to exactly 1.0 (0.3 + 0.25 + 0.15 + 0.3).
        /// </summary>
        public float ScoreProbability = 0.3f;
        public float BigScoreProbability = 0.25f;
        public float TimeProbability = 0.15f;
        public float ComboProbability = 0.3f;

        public int RoundTimeLimitSeconds5 = 120;
    }

    [System.Serializable]
    public class CascadeBalancingData
    {
        /// <summary>
        /// ScoreProbability defaults to 0, and the other four defaults below add up to 1.0 (0.4 +
        /// 0.35 + 0.2 + 0.05).
        /// </summary>
        public float ScoreProbability = 0f;
        public int BaseScore = 4000;

        public int TimeItemAwardedSeconds = 5;

        public int BigScore = 12000;

        public int SuperScore = 36000;

        public int TimeRemainingBonusPerSecond = 1000;

        public float BigScoreProbability = 0.4f;
        public float TimeProbability = 0.35f;
        public float SuperScoreProbability = 0.2f;
        public float PremiumCurrencyProbability = 0.05f;

        public int RoundTimeLimitSeconds5 = 120;
    }

    [SerializeField]
    public SelectionBalancingData SelectionBalancingHelperData;

    [SerializeField]
    public CascadeBalancingData CascadeBalancingHelperData;

    public bool ShouldUseGameBalancingData()
    {
        return false;
    }

    [SerializeField]
    private float m_AutoTesterClickTimeSeconds = 1.0f;

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so yielding on the tester keeps Start alive
    /// for as long as the tester loops.
    /// </summary>
    private IEnumerator Start()
    {
        if (m_ShouldRunAutoTester)
        {
            yield return StartCoroutine(AutoTesterCoroutine());
        }
    }

    private IEnumerator AutoTesterCoroutine()
    {
        // Without a mediator the tester ends at once and has no effect.
        if (m_Mediator == null)
        {
            yield break;
        }

        // The loop never exits by itself and ends only when Unity stops the coroutine.
        while (true)
        {
            if (m_Mediator.IsInWaitingForRoundStartState())
            {
                m_Mediator.StartRoundAnticipation();
            }

            if (m_Mediator.IsInPlayingGameState())
            {
                // This delay paces the simulated clicks, with one click per
                // m_AutoTesterClickTimeSeconds while in the playing state.
                yield return new WaitForSeconds(m_AutoTesterClickTimeSeconds);

                HSecrets.HOSItem targetItem = m_Mediator.GetActiveItemForAutoPlayer();

                // The mediator may have no active item, for example between items, so the click is
                // skipped and the loop retries on a later frame.
                if (targetItem != null)
                {
                    // The true argument flags the click as automatic for the state handling it.
                    m_Mediator.OnItemClicked(targetItem, true);
                }
            }

            if (m_Mediator.IsInShowingResultsState())
            {
                m_Mediator.AutoSkipScoringScreen();
                // Half-second pauses separate skipping, destroying the scoring screen and
                // restarting the wait for the next round.
                yield return new WaitForSeconds(0.5f);

                m_Mediator.DestroyScoringScreen();
                yield return new WaitForSeconds(0.5f);

                m_Mediator.StartWaitingForRoundStart();
            }

            // Yielding one frame per pass keeps the endless loop from blocking the frame.
            yield return null;
        }
    }
}
