using System.Collections;
using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Pooled marker for an item found in a Chain Reaction chain. The marker stays at its position
    /// until the chain reaction awards the item there; its bonus message (the chain multiplier,
    /// "x3") pops up, floats to the bonus message position and fades out.
    /// </summary>
    public class HOSChainedPosition : MonoBehaviour
    {
        [SerializeField]
        private UILabel m_bonusLabel;

        private Vector3 m_position;

        private void Awake()
        {
            iTween.Init(m_bonusLabel.gameObject);
        }

        /// <summary>
        /// The multiplier shown is the mediator's current one, which already counts this item.
        /// </summary>
        public void Initialise(HOSItem item, Vector3 position, Vector3 bonusMessagePosition, HOSGUISettings guiSettings, HOSMediator mediator)
        {
            m_position = position;
            transform.position = position;

            HOSChainedPositionSettings settings = guiSettings.ChainedPositionSettings;

            m_bonusLabel.text = "x" + mediator.GetComboMultiplier();
            m_bonusLabel.color = guiSettings.ScoreGUISettings.ComboBarTextColour;
            m_bonusLabel.alpha = 1f;
            m_bonusLabel.gameObject.SetActive(true);
            m_bonusLabel.transform.position = position;
            m_bonusLabel.transform.localScale = Vector3.one * settings.GetInitialScale();

            StartCoroutine(BonusMessageCoroutine(bonusMessagePosition, settings));
        }

        /// <summary>
        /// Where the chain reaction awards the item. It stays readable after Shutdown.
        /// </summary>
        public Vector3 GetPosition()
        {
            return m_position;
        }

        /// <summary>
        /// Stops the bonus message and hides it, ready for the pool.
        /// </summary>
        public void Shutdown()
        {
            StopAllCoroutines();
            m_bonusLabel.gameObject.SetActive(false);
            m_bonusLabel.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// The fade wait counts from the start, while the move and the scale-up run on.
        /// </summary>
        private IEnumerator BonusMessageCoroutine(Vector3 bonusMessagePosition, HOSChainedPositionSettings settings)
        {
            Vector3 targetPosition = bonusMessagePosition;
            targetPosition.y += settings.GetMoveOffsetY();
            iTween.MoveTo(m_bonusLabel.gameObject, iTween.Hash(
                "position", targetPosition,
                "time", settings.GetMoveToTime(),
                "easetype", iTween.EaseType.easeOutExpo)
                );
            iTween.ScaleTo(m_bonusLabel.gameObject, iTween.Hash(
                "scale", Vector3.one * settings.GetScaleUpSize(),
                "time", settings.GetScaleUpTime(),
                "easetype", iTween.EaseType.easeOutExpo)
                );

            yield return new WaitForSeconds(settings.GetFadeWaitTime());

            float fadeOutTime = settings.GetFadeOutTime();
            TweenAlpha.Begin(m_bonusLabel.gameObject, fadeOutTime, 0f);
            yield return new WaitForSeconds(fadeOutTime);

            m_bonusLabel.gameObject.SetActive(false);
        }
    }
}
