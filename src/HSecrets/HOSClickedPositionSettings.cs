/*
 * Stores the tunable pool size, scale, vertical offset and timing values for a clicked-position
 * effect in a ScriptableObject asset that is read only through getters. It holds the same fields
 * as HOSChainedPositionSettings plus m_narratorWaitTime, so the two effects can be tuned
 * separately.
 */
using Belviro;
using UnityEngine;

namespace HSecrets
{
    public class HOSClickedPositionSettings : ScriptableObject
    {
        #region Serialised Attributes

        /// <summary>
        /// Values serialised in the asset replace these initialisers, which apply only when the
        /// asset is first created.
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
        /// <summary>
        /// This is the only field with no counterpart in the chained-position settings.
        /// </summary>
        [SerializeField]
        private float m_narratorWaitTime = 0.3f;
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

        public float GetNarratorWaitTime()
        {
            return m_narratorWaitTime;
        }

        public float GetFadeOutTime()
        {
            return m_fadeOutTime;
        }
    }
}
