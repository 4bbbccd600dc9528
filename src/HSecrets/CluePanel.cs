/*
 * Builds a horizontal row of ClueSlot children from a prefab and keeps each slot's locked state
 * and fill in step with an upgrade level and a fractional clue total. Initialise must run before
 * any other method, because every other public method reads m_clueSlots. The row is built only
 * once, and later calls just refresh it. Slot-facing public methods take 1-based slot numbers and
 * subtract one to get the array index.
 */
using Belviro;
using UnityEngine;

namespace HSecrets
{
    public class CluePanel : MonoBehaviour
    {
        #region Serialised Fields

        [SerializeField]
        private GameObject         m_clueSlotPrefab        = null;
        [SerializeField]
        private float              m_centreCluePositionX   = 73.0f;
        [SerializeField]
        private float              m_cluePositionOffsetX   = 146.0f;

        #endregion

        #region Private Data

        private ClueSlot[]         m_clueSlots         = null;

        #endregion

        #region Public Methods

        /// <summary>
        /// The slot count is fixed by the first call; later calls ignore numberOfClueSlots and only
        /// refresh the existing slots.
        /// </summary>
        public void Initialise(int numberOfClueSlots, int locationUpgradeLevel, float cluesEarnt)
        {
            if (m_clueSlots == null)
            {
                InstantiateClueSlots(numberOfClueSlots);
            }
            UpdateClueSlots(locationUpgradeLevel, cluesEarnt);
        }

        private void InstantiateClueSlots(int numberOfClueSlots)
        {
            // The first x is the centre value minus half of count times offset. With 3 slots,
            // centre 73 and offset 146 this gives 73 - 3*146*0.5 = -146, so the slots land at
            // -146, 0 and 146.
            float cluePositionX = m_centreCluePositionX - ((float)numberOfClueSlots * m_cluePositionOffsetX * 0.5f);

            m_clueSlots = new ClueSlot[numberOfClueSlots];
            for (int i=0; i<numberOfClueSlots; i++)
            {
                GameObject newClueSlotObject    = NGUITools.AddChild(gameObject, m_clueSlotPrefab);

                Vector3 clueSlotPosition         = newClueSlotObject.transform.localPosition;
                clueSlotPosition.x              = cluePositionX;
                newClueSlotObject.transform.localPosition = clueSlotPosition;

                cluePositionX += m_cluePositionOffsetX;

                m_clueSlots[i]                  = newClueSlotObject.GetComponent<ClueSlot>();
                if (m_clueSlots[i] == null)
                {
                    Logging.LogError("CluePanel: Failed to get ClueSlot from prefab");
                }
            }
        }

        public void UpdateClueSlots(int locationUpgradeLevel, float cluesEarnt)
        {
            int numberClueSlots = m_clueSlots.Length;
            for(int i=0; i<numberClueSlots; i++)
            {
                ClueSlot clueSlot = m_clueSlots[i];
                // Slot i is unlocked when the level exceeds i, and its fill is the clue total
                // minus i, which ClueSlot clamps to 0..1. With level 2 and 1.5 clues, slot 0 is
                // unlocked and full, slot 1 is unlocked at 50%, and slot 2 is locked at 0.
                bool isUnlocked = (locationUpgradeLevel > i)? true : false;
                clueSlot.SetLockedState(isUnlocked);
                clueSlot.SetUnlockedAmount(cluesEarnt - i);
            }
        }

        public bool PlayUnlockingAnimation(int clueSlot)
        {
            // Valid numbers run from 1 to Length; anything else returns false without touching a
            // slot.
            if (clueSlot > m_clueSlots.Length || clueSlot < 1)
            {
                return false;
            }
            return m_clueSlots[clueSlot - 1].PlayUnlockingAnimation();
        }

        public bool PlayBecameFullAnimation(int clueSlot)
        {
            if (clueSlot > m_clueSlots.Length || clueSlot < 1)
            {
                return false;
            }
            return m_clueSlots[clueSlot - 1].PlayBecameFullAnimation();
        }

        public Vector3 GetCluePosition(int clueSlot)
        {
            // An out-of-range number returns Vector3.zero, the world origin, rather than a slot
            // position.
            if (clueSlot > m_clueSlots.Length || clueSlot < 1)
            {
                return Vector3.zero;
            }
            return m_clueSlots[clueSlot - 1].transform.position;
        }

        #endregion
    }
}
