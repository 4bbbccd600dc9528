/*
 * Gives the base GameEventTranslator its inspector-set table of FabricGameEventReaction entries,
 * and also holds a serialized prefab reference.
 */
namespace Belviro.GameEvents
{
    using UnityEngine;

    public class FabricGameEventTranslator2 : GameEventTranslator<FabricGameEventReaction>
    {
        [SerializeField]
        private FabricGameEventReaction[] m_eventTable;

        [SerializeField]
        public GameObject m_fabricPrefab;

        protected override FabricGameEventReaction[] EventTable
        {
            get
            {
                return m_eventTable;
            }
        }
    }
}
