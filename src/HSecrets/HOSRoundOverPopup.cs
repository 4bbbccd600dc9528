/*
 * Shows one of two end-of-round banners. The clean-sweep banner is used when isTimeUp is false and
 * the time-up banner when it is true. The chosen banner pops in, holds, then shrinks away before
 * the finish callback runs. Awake hides both banners, and Initialise stores the callback and
 * starts the coroutine that picks and animates one of them.
 */
using HSecrets;
using System.Collections;
using UnityEngine;

namespace HSecrets
{
    public class HOSRoundOverPopup : MonoBehaviour
    {
        #region Serialized Variables
        [SerializeField] private GameObject m_cleanSweepRoot;
        [SerializeField] private GameObject m_cleanSweepScaleRoot;
        
        [SerializeField] private GameObject m_timeUpRoot;
        [SerializeField] private GameObject m_timeUpScaleRoot;
        #endregion
        
        #region Callbacks
        public delegate void FinishedHandler();
        private FinishedHandler m_callback = null;
        #endregion

        #region Initialisation
        private void Awake()
        {
            iTween.Init(gameObject);
            
            m_cleanSweepRoot.SetActive(false);
            m_timeUpRoot.SetActive(false);
        }
        
        public void Initialise(bool isTimeUp, HOSMediator mediator, FinishedHandler callback)
        {
            m_callback = callback;
            StartCoroutine(TransitionCoroutine(isTimeUp));
        }
        #endregion

        #region Transition
        private IEnumerator TransitionCoroutine(bool isTimeUp)
        {
            // Exactly one root is active, chosen by isTimeUp.
            m_cleanSweepRoot.SetActive(!isTimeUp);
            m_timeUpRoot.SetActive(isTimeUp);
            
            // The scale root is picked with the same flag, so it always belongs to the active
            // root.
            GameObject scaleRoot = !isTimeUp ? m_cleanSweepScaleRoot : m_timeUpScaleRoot;
            scaleRoot.SetActive(true);
            scaleRoot.transform.localScale = Vector3.one * 0.005f;
            
            float scaleUpTime = 0.1f;
            float waitTime = 2.0f;
            float scaleDownTime = 0.1f;
            
            iTween.ScaleTo(scaleRoot, iTween.Hash(
                "scale", Vector3.one * 1.2f,
                "time", scaleUpTime,
                "easetype", iTween.EaseType.linear)
                );
            yield return new WaitForSeconds(scaleUpTime);

            // Settling to 1.0 takes 0.4 s, which runs inside the 2.0 s hold that follows.
            iTween.ScaleTo(scaleRoot, iTween.Hash(
                "scale", Vector3.one * 1.0f,
                "time", scaleUpTime * 4.0f,
                "easetype", iTween.EaseType.easeOutExpo)
                );
            yield return new WaitForSeconds(waitTime);

            // The banner shrinks back to 0.005 and is left at that scale. Up to the callback, the
            // sequence lasts about 0.1 + 2.0 + 0.1 = 2.2 s.
            iTween.ScaleTo(scaleRoot, iTween.Hash(
                "scale", Vector3.one * 0.005f,
                "time", scaleDownTime,
                "easetype", iTween.EaseType.linear)
                );
            yield return new WaitForSeconds(scaleDownTime);
            
            if(m_callback != null)
            {
                m_callback();
            }
        }
        #endregion
    }
}
