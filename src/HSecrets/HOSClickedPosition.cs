using System.Collections;
using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Pooled reward text shown where an item was tapped ("+1,200", "+5s", "x3" ...). It floats up
    /// while growing, shows the item's narrator line under it after a short wait, fades out, and
    /// then tells the mediator it has finished.
    /// </summary>
    public class HOSClickedPosition : MonoBehaviour
    {
        [SerializeField]
        private UILabel m_label;

        /// <summary>
        /// Optional second line for the item's narrator text.
        /// </summary>
        [SerializeField]
        private UILabel m_narratorLabel;

        private HOSItem m_item;
        private HOSMediator m_mediator;

        private void Awake()
        {
            iTween.Init(gameObject);
        }

        /// <summary>
        /// The text uses the combo state at the moment of the tap, which is the one the item's
        /// score is counted with.
        /// </summary>
        public void Initialise(HOSItem item, Vector3 position, HOSGUISettings guiSettings, HOSMediator mediator)
        {
            m_item = item;
            m_mediator = mediator;

            HOSClickedPositionSettings settings = guiSettings.ClickedPositionSettings;

            Color textColour = m_label.color;
            m_label.text = item.GetClickedPositionText(ref textColour, mediator.GetComboMultiplier(), mediator.GetComboLimit(), mediator.GetComboScore(), guiSettings);
            m_label.color = textColour;
            m_label.alpha = 1f;

            if(m_narratorLabel != null)
            {
                m_narratorLabel.gameObject.SetActive(false);
                m_narratorLabel.alpha = 1f;
            }

            transform.position = position;
            transform.localScale = Vector3.one * settings.GetInitialScale();

            StartCoroutine(TransitionCoroutine(position, settings));
        }

        /// <summary>
        /// Stops the effect and puts it back to its start state, ready for the pool.
        /// </summary>
        public void Shutdown()
        {
            StopAllCoroutines();
            transform.localScale = Vector3.one;
            m_label.alpha = 1f;
            if(m_narratorLabel != null)
            {
                m_narratorLabel.gameObject.SetActive(false);
            }
            m_item = null;
        }

        /// <summary>
        /// The waits count from the tap: the narrator line appears after the narrator wait and the
        /// fade starts after the fade wait, while the move and the scale-up run on.
        /// </summary>
        private IEnumerator TransitionCoroutine(Vector3 position, HOSClickedPositionSettings settings)
        {
            Vector3 targetPosition = position;
            targetPosition.y += settings.GetMoveOffsetY();
            iTween.MoveTo(gameObject, iTween.Hash(
                "position", targetPosition,
                "time", settings.GetMoveToTime(),
                "easetype", iTween.EaseType.easeOutExpo)
                );
            iTween.ScaleTo(gameObject, iTween.Hash(
                "scale", Vector3.one * settings.GetScaleUpSize(),
                "time", settings.GetScaleUpTime(),
                "easetype", iTween.EaseType.easeOutExpo)
                );

            float narratorWaitTime = settings.GetNarratorWaitTime();
            yield return new WaitForSeconds(narratorWaitTime);

            HOSNarratorLine narratorLine = m_item.NarratorLine;
            if(m_narratorLabel != null && narratorLine != null && !string.IsNullOrEmpty(narratorLine.LocalisedText))
            {
                m_narratorLabel.text = narratorLine.LocalisedText;
                m_narratorLabel.gameObject.SetActive(true);
            }

            float remainingFadeWaitTime = settings.GetFadeWaitTime() - narratorWaitTime;
            if(remainingFadeWaitTime > 0f)
            {
                yield return new WaitForSeconds(remainingFadeWaitTime);
            }

            float fadeOutTime = settings.GetFadeOutTime();
            TweenAlpha.Begin(m_label.gameObject, fadeOutTime, 0f);
            if(m_narratorLabel != null)
            {
                TweenAlpha.Begin(m_narratorLabel.gameObject, fadeOutTime, 0f);
            }
            yield return new WaitForSeconds(fadeOutTime);

            m_mediator.OnClickedPositionFinished(this);
        }
    }
}
