/*
 * Holds tunable values for a chained-position effect as a ScriptableObject asset and exposes each
 * one through a getter, so other code can read the values but not change them. The field
 * initialisers only act as defaults for a newly created asset; values serialised in the asset
 * replace them.
 */
using UnityEngine;

namespace HSecrets
{
    public class HOSChainedPositionSettings : ScriptableObject
    {
        #region Serialised Attributes

        /// <summary>
        /// Pool size is an int count; the other fields are float scales, offsets and durations
        /// whose units depend on the code that reads them.
        /// </summary>
        [SerializeField]
        private int m_poolSize = 4;
        [SerializeField]
        private float m_initialScale = 2.0f;
        [SerializeField]
        private float m_moveToTime = 2.0f;
        [SerializeField]
        private float m_moveOffsetY = 0.2f;
        [SerializeField]
        private float m_scaleUpTime = 2.0f;
        [SerializeField]
        private float m_scaleUpSize = 4.0f;
        [SerializeField]
        private float m_fadeWaitTime = 1.0f;
        [SerializeField]
        private float m_fadeOutTime = 1.0f;

        #endregion

        public int GetPoolSize()
        {
            return m_poolSize;
        }

        public float GetInitialScale()
        {
            return m_initialScale;
        }

        public float GetMoveToTime()
        {
            return m_moveToTime;
        }

        public float GetMoveOffsetY()
        {
            return m_moveOffsetY;
        }

        public float GetScaleUpTime()
        {
            return m_scaleUpTime;
        }

        public float GetScaleUpSize()
        {
            return m_scaleUpSize;
        }

        public float GetFadeWaitTime()
        {
            return m_fadeWaitTime;
        }

        public float GetFadeOutTime()
        {
            return m_fadeOutTime;
        }
    }
}
