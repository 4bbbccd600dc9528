/*
 * Shows one clue slot either as a locked graphic or as an unlocked slider with a percent label,
 * fill sprite and particle object, and plays the Animation components found under the locked or
 * unlocked part. UpdateClueSlots sets the locked state first and the amount second, because
 * SetUnlockedAmount may hide the label that SetLockedState has just shown.
 */
using Belviro;
using UnityEngine;

namespace HSecrets
{
    public class ClueSlot : MonoBehaviour
    {
        #region Serialised Fields

        [SerializeField]
        private GameObject      m_clueLocked        = null;
        [SerializeField]
        private UISlider        m_clueUnlocked      = null;
        [SerializeField]
        private UILabel         m_cluePercentLabel  = null;
        [SerializeField]
        private UISprite        m_filledClue        = null;
        [SerializeField]
        private GameObject      m_particleSystem    = null;

        #endregion

        #region Public Interface

        /// <summary>
        /// Both branches switch the particle object off; only SetUnlockedAmount switches it on, and
        /// only once the amount reaches 1.
        /// </summary>
        public void SetLockedState(bool isUnlocked)
        {
            if (isUnlocked)
            {
                m_clueLocked.SetActive(false);
                m_clueUnlocked.gameObject.SetActive(true);
                m_cluePercentLabel.gameObject.SetActive(true);
                m_particleSystem.SetActive(false);
            }
            else
            {
                m_clueLocked.SetActive(true);
                m_clueUnlocked.gameObject.SetActive(false);
                m_cluePercentLabel.gameObject.SetActive(false);
                m_particleSystem.SetActive(false);
            }
        }

        public void SetUnlockedAmount(float unlockedAmount)
        {
            // Out-of-range input is clamped, so a negative amount from a later slot shows as empty
            // and anything over 1 shows as full.
            float clampedUnlockedAmount = Mathf.Clamp01(unlockedAmount);
            m_clueUnlocked.value        = clampedUnlockedAmount;
            if (clampedUnlockedAmount >= 1.0f)
            {
                m_filledClue.color = Color.white;
            }
            else
            {
                m_filledClue.color = Color.black;
                // Alpha is set after the colour because assigning Color.black also resets alpha to
                // 1.
                m_filledClue.alpha = 0.5f;
            }

            if (clampedUnlockedAmount >= 1.0f)
            {
                m_cluePercentLabel.gameObject.SetActive(false);
                m_particleSystem.SetActive(true);
            }
            else
            {
                // Flooring keeps a nearly full slot such as 0.996 at 99%; the 100% text is written
                // only by PlayBecameFullAnimation.
                int unlockedAmountAsPercent = Mathf.FloorToInt(clampedUnlockedAmount * 100.0f);
                m_cluePercentLabel.text = string.Format("{0}%", unlockedAmountAsPercent);
            }
        }

        public bool PlayUnlockingAnimation()
        {
            bool animationPlayed = false;
            // Returns true if at least one Animation under the locked object reports a successful
            // Play, and false when none is found or none starts.
            Animation[] animations = m_clueLocked.GetComponentsInChildren<Animation>();
            foreach (Animation animation in animations)
            {
                if (animation.Play())
                {
                    animationPlayed = true;
                }
            }
            return animationPlayed;
        }

        public bool PlayBecameFullAnimation()
        {
            // The label and fill colour are put in their full state before the animations run,
            // whether or not any animation plays.
            m_cluePercentLabel.text = "100%";
            m_filledClue.color = Color.white;
            bool animationPlayed = false;
            Animation[] animations = m_clueUnlocked.gameObject.GetComponentsInChildren<Animation>();
            foreach (Animation animation in animations)
            {
                if (animation.Play())
                {
                    animationPlayed = true;
                }
            }
            return animationPlayed;
        }

        #endregion

    }
}
