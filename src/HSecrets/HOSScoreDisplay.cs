using UnityEngine;
using Belviro.Core;

namespace HSecrets
{
    /// <summary>
    /// Score HUD of a hidden-object round. It keeps the round's score, time bonus and items found,
    /// shows the total on its label and records a better total as the location's high score.
    /// </summary>
    public class HOSScoreDisplay : HOSHUDDisplay
    {
        [SerializeField]
        private UILabel m_scoreLabel;

        private int m_roundScore = 0;
        private int m_timeBonus = 0;
        private int m_itemsFound = 0;

        /// <summary>
        /// Start value that no real total matches, so the first update always writes the label.
        /// </summary>
        private int m_lastDisplayedScore = -1;

        public void Reset(HOSMediator mediator)
        {
            m_roundScore = 0;
            m_timeBonus = 0;
            m_itemsFound = 0;
            m_lastDisplayedScore = -1;
        }

        public void UpdateVisualState(HOSMediator mediator)
        {
            int totalScore = GetTotalScore();
            if(totalScore != m_lastDisplayedScore)
            {
                m_lastDisplayedScore = totalScore;
                // "#,0" adds group separators, as the clicked-position texts do.
                m_scoreLabel.text = totalScore.ToString("#,0");
            }
        }

        /// <summary>
        /// Adds the item's score at the current combo. Premium currency and the toad logo score
        /// nothing.
        /// </summary>
        public void UpdateRoundScore(HOSMediator mediator, HOSItem item, int comboMultiplier, int comboScore)
        {
            m_roundScore += item.GetRoundScore(comboMultiplier, comboScore);
            RecordHighScore();
        }

        public void GiveListCompletionReward(HOSMediator mediator, int listCompletionReward)
        {
            m_roundScore += listCompletionReward;
            RecordHighScore();
        }

        /// <summary>
        /// The time bonus is given once the round is over, so the total read afterwards is the
        /// round's final score.
        /// </summary>
        public void IncreaseTimeBonus(HOSMediator mediator, int increase)
        {
            m_timeBonus += increase;
            RecordHighScore();
        }

        public void IncreaseItemsFound()
        {
            m_itemsFound++;
        }

        public int GetItemsFound()
        {
            return m_itemsFound;
        }

        public int GetRoundScore()
        {
            return m_roundScore;
        }

        public int GetTimeBonus()
        {
            return m_timeBonus;
        }

        public int GetTotalScore()
        {
            return m_roundScore + m_timeBonus;
        }

        /// <summary>
        /// The current location's high score, including this round once it beats the old one.
        /// </summary>
        public int GetHighScore()
        {
            return SingletonManager.Get<SaveGameBehaviour>().Data.GetHighScore();
        }

        public Vector3 GetParticleTargetPosition()
        {
            return m_scoreLabel.transform.position;
        }

        /// <summary>
        /// Only a higher total replaces the stored high score; it is written to storage with the
        /// next save of the game.
        /// </summary>
        private void RecordHighScore()
        {
            SingletonManager.Get<SaveGameBehaviour>().Data.SetHighScore(GetTotalScore(), false);
        }
    }
}
