/*
 * Base for HUD elements that can pulse by scaling up to a configured size and back. Awake prepares
 * iTween on the scale object. Initialise reads the scale target and duration from the mediator's
 * GUI settings and records the current scale as the one to return to. It must run before PulseNow,
 * which needs both.
 */
using System.Collections;
using UnityEngine;

namespace HSecrets
{
    public abstract class HOSHUDDisplay : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_scaleObject;
        private Vector3 m_scaleAmount;
        private Vector3 m_originalScaleAmount;

        private bool m_isPulsing;
        /// <summary>
        /// Used for each half of the pulse, so one full pulse takes twice this; 0.2 gives 0.4 s.
        /// </summary>
        private float m_scaleTime = 1f;

        protected GameObject ScaleRoot
        {
            get
            {
                return m_scaleObject;
            }
        }

        protected virtual void Awake()
        {
            iTween.Init(m_scaleObject);
        }

        public void Initialise(HOSMediator mediator)
        {
            m_scaleAmount = mediator.GetGUISettings().ScoreGUISettings.ScaleAmount;
            m_scaleTime = mediator.GetGUISettings().ScoreGUISettings.ScaleTimeInSeconds;
            m_originalScaleAmount = m_scaleObject.transform.localScale;
        }

        public IEnumerator PulseNow()
        {
            // The flag drops overlapping requests instead of restarting the animation, and a null
            // scale object skips the pulse.
            if (!m_isPulsing && m_scaleObject != null)
            {
                m_isPulsing = true;
                iTween.ScaleTo(m_scaleObject, iTween.Hash("scale", m_scaleAmount, "time", m_scaleTime, "easetype", iTween.EaseType.easeOutExpo));
                yield return new WaitForSeconds(m_scaleTime);
                iTween.ScaleTo(m_scaleObject, iTween.Hash("scale", m_originalScaleAmount, "time", m_scaleTime, "easetype", iTween.EaseType.easeInExpo));
                yield return new WaitForSeconds(m_scaleTime);
                m_isPulsing = false;
            }

            yield return null;
        }
    }
}
