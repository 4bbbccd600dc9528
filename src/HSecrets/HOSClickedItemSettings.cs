/*
 * Stores the pool size, scale sizes and timings for a clicked-item effect in a ScriptableObject
 * asset that is read only through getters. Values serialised in the asset override these
 * initialisers, which only seed new assets.
 */
using Belviro;
using UnityEngine;

namespace HSecrets
{
    public class HOSClickedItemSettings : ScriptableObject
    {
        #region Serialised Attributes

        [SerializeField]
        private int m_poolSize = 4;
        [SerializeField]
        private float m_scaleUpTime = 0.2f;
        [SerializeField]
        private float m_scaleUpSize = 3.0f;
        /// <summary>
        /// One value covers both the move and the scale down, as its single getter shows.
        /// </summary>
        [SerializeField]
        private float m_moveAndScaleDownTime = 1.0f;
        [SerializeField]
        private float m_scaleDownSize = 1.0f;

        #endregion

        public int GetPoolSize()
        {
            return m_poolSize;
        }

        public float GetScaleUpTime()
        {
            return m_scaleUpTime;
        }

        public float GetScaleUpSize()
        {
            return m_scaleUpSize;
        }

        public float GetMoveAndScaleDownTime()
        {
            return m_moveAndScaleDownTime;
        }

        public float GetScaleDownSize()
        {
            return m_scaleDownSize;
        }
    }
}
