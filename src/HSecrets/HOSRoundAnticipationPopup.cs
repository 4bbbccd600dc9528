/*
 * Plays the round-start sequence. The round time limit is shown as m:ss, then moved and shrunk
 * onto the round timer's position. After that, a localised message pops in and the finish callback
 * runs. Initialise caches the timer and callback, hides the timer's own label and starts the
 * coroutine. The coroutine shows that label again once the moving copy lands and sends
 * TimeHitsCorner if the GameEventRouter is ready.
 */
using HSecrets;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Localisation;
using System.Collections;
using UnityEngine;

namespace HSecrets
{
    public class HOSRoundAnticipationPopup : MonoBehaviour
    {
        #region Serialized Variables
        [SerializeField] private UILabel m_messageLabel;
        
        [SerializeField] private GameObject m_messageScaleRoot;
        [SerializeField] private GameObject m_timeScaleRoot;
        [SerializeField] private GameObject m_timePositionRoot;
        [SerializeField] private GameObject m_particlesRoot;
        [SerializeField] private UILabel m_timeText;
        #endregion
        
        #region Callbacks
        public delegate void FinishedHandler();
        /// <summary>
        /// Invoked once, at the very end of the transition coroutine. A null value means nobody is
        /// notified.
        /// </summary>
        private FinishedHandler m_callback = null;
        #endregion
        
        /// <summary>
        /// Despite its name, it holds the timer's particle target position, which is the
        /// destination of the time label's move.
        /// </summary>
        private Vector3 m_originalTextPosition;
        
        private HOSRoundTimer m_roundTimer;

        #region Initialisation
        private void Awake()
        {
            iTween.Init(gameObject);
        }
        
        public void Initialise(HOSRoundTimer roundTimer, HOSMediator mediator, FinishedHandler callback)
        {
            m_callback = callback;
            m_roundTimer = roundTimer;
            
            LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            m_messageLabel.text = localisationBehaviour.GetText("HOS_RoundAnticipation_GO");
            
            m_originalTextPosition = m_roundTimer.GetParticleTargetPosition();
            // Hides the real timer label so only the moving copy is visible until it lands.
            m_roundTimer.ShowTimeLabel(false);
            
            m_timePositionRoot.SetActive(true);
            // The message stays hidden until the time label has finished its flight and the
            // remaining wait has passed.
            m_messageScaleRoot.SetActive(false);
            
            // Rounds to whole seconds and splits into minutes and seconds. For example, 125.4
            // rounds to 125, giving 2 minutes and 5 seconds, and {1:00} pads this to "2:05".
            int totalTimeSeconds = Mathf.RoundToInt(mediator.GetRoundTimeLimitSeconds(true, false, false));
            int minutes = totalTimeSeconds / 60;
            int seconds = totalTimeSeconds - minutes * 60;
            m_timeText.text = string.Format("{0}:{1:00}", minutes, seconds);
            
            StartCoroutine(TransitionCoroutine());
        }
        #endregion
        
        #region Transition
        private IEnumerator TransitionCoroutine()
        {
            // Holds the time label in place for one second before it starts moving.
            yield return new WaitForSeconds(1.0f);
            
            // Time from the start of the move until the message appears. It includes the 1.2 s
            // transition, leaving 0.8 s afterwards.
            float totalWaitTime = 2.0f;
            
            float transitionTime = 1.2f;
            iTween.MoveTo(m_timePositionRoot, iTween.Hash(
                "position", m_originalTextPosition,
                "time", transitionTime,
                "easetype", iTween.EaseType.easeInExpo)
                );
            
            // Scales linearly to 0.37 over the same 1.2 s as the move, so both tweens finish
            // together.
            iTween.ScaleTo(m_timeScaleRoot, iTween.Hash(
                "scale", Vector3.one * 0.37f,
                "time", transitionTime,
                "easetype", iTween.EaseType.linear)
                );

            yield return new WaitForSeconds(transitionTime);
            // Waits one extra frame past the tween duration before the moving copy is swapped for
            // the real label.
            yield return null;

            if (SingletonManager.IsReady<GameEventRouter>())
            {
                SingletonManager.Get<GameEventRouter>().SendEvent(HOSGameEvent.TimeHitsCorner, gameObject);
            }
            
            // The particles root is optional and is only activated when assigned.
            if (m_particlesRoot != null)
            {
                m_particlesRoot.SetActive(true);
            }
            m_timeScaleRoot.SetActive(false);
            m_roundTimer.ShowTimeLabel(true);
            
            // Work out remaining time and wait for the remainder of the wait time
            float waitTime = totalWaitTime - transitionTime;
            // With the values above, this waits 2.0 − 1.2 = 0.8 s.
            yield return new WaitForSeconds(waitTime);
            
            m_messageScaleRoot.SetActive(true);
            // Starts the message at almost zero scale so it can pop in.
            m_messageScaleRoot.transform.localScale = Vector3.one * 0.005f;
            
            {
                float totalMessageTime = 1.0f;
                
                float scaleUpTime = 0.1f;
                // The message overshoots to 1.2 in 0.1 s, then settles to 1.0 over 0.4 s. The
                // coroutine waits 0.1 s and then 0.9 s, so the message phase lasts 1.0 s in total.
                iTween.ScaleTo(m_messageScaleRoot, iTween.Hash(
                    "scale", Vector3.one * 1.2f,
                    "time", scaleUpTime,
                    "easetype", iTween.EaseType.linear)
                    );
                yield return new WaitForSeconds(scaleUpTime);
                
                iTween.ScaleTo(m_messageScaleRoot, iTween.Hash(
                    "scale", Vector3.one * 1.0f,
                    "time", scaleUpTime * 4.0f,
                    "easetype", iTween.EaseType.easeOutExpo)
                    );
                yield return new WaitForSeconds(totalMessageTime - scaleUpTime);
            }

            // Runs only after the whole sequence, about 4 s after Initialise with these values.
            if(m_callback != null)
            {
                m_callback();
            }
        }
        #endregion
    }
}
