/*
 * Tweens one TweenScale between a minimum and a maximum uniform scale, keeping z at 1:
 * TransitionIn grows from the minimum to the maximum and TransitionOut shrinks back. IsBusy
 * reports whether the tween component is enabled. Each transition stores a callback that runs only
 * when OnFinishedTweening is called.
 */
using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Scales a keyhole image in and out of the screen.
    /// </summary>
    public class KeyholeScaler : MonoBehaviour
	{
		[SerializeField]
		private TweenScale m_scaleIn;
		
		[SerializeField]
		private float m_maxScale = 6.0f;
		[SerializeField]
		private float m_minScale = 0.001f;
		
		public delegate void OnFinishedTweeningHandler();
		private OnFinishedTweeningHandler m_onFinishedTweening;
		
		public bool IsBusy
		{
			get
			{
				return m_scaleIn.enabled;
			}
		}
		
		public void TransitionOut(float lengthInSeconds, OnFinishedTweeningHandler onFinishedTweening)
		{
			// Starting a second transition before the first finishes replaces this callback, so
			// the earlier caller is never notified.
			m_onFinishedTweening = onFinishedTweening;
			
			m_scaleIn.from = new Vector3(m_maxScale, m_maxScale, 1);
			m_scaleIn.to = new Vector3(m_minScale, m_minScale, 1);
			m_scaleIn.duration = lengthInSeconds;
			m_scaleIn.enabled = true;
			m_scaleIn.Reset();
		}
		
		public void TransitionIn(float lengthInSeconds, OnFinishedTweeningHandler onFinishedTweening)
		{
			m_onFinishedTweening = onFinishedTweening;
			
			m_scaleIn.from = new Vector3(m_minScale, m_minScale, 1);
			m_scaleIn.to = new Vector3(m_maxScale, m_maxScale, 1);
			m_scaleIn.duration = lengthInSeconds;
			m_scaleIn.enabled = true;
			m_scaleIn.Reset();
		}
		
		public void OnFinishedTweening()
		{
			if (m_onFinishedTweening != null)
			{
				m_onFinishedTweening();
			}
		}
	}
}
