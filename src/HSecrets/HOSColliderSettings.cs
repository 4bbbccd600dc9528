/*
 * Keeps collider sizing values in a ScriptableObject asset behind getters: a wrong-click
 * collider's width and height, a scale multiplier and a minimum size. Values serialised in the
 * asset override these defaults.
 */
using UnityEngine;

namespace HSecrets
{
    public class HOSColliderSettings : ScriptableObject
    {
        #region Serialised Attributes

        [SerializeField]
        private float m_wrongClickColliderWidth = 2048.0f;
        [SerializeField]
        private float m_wrongClickColliderHeight = 1536.0f;
        [SerializeField]
        private float m_colliderScaleMultiplier = 1.5f;
        /// <summary>
        /// Unlike the three float fields, the minimum size is stored as an int.
        /// </summary>
        [SerializeField]
        private int m_colliderMinimumSize = 44;

        #endregion

        public float GetWrongClickColliderWidth()
        {
            return m_wrongClickColliderWidth;
        }

        public float GetWrongClickColliderHeight()
        {
            return m_wrongClickColliderHeight;
        }

        public float GetColliderScaleMultiplier()
        {
            return m_colliderScaleMultiplier;
        }

        public int GetColliderMinimumSize()
        {
            return m_colliderMinimumSize;
        }
    }
}
