using UnityEngine;

namespace Belviro.GameEvents
{
    /// <summary>
    /// Translator of the GameEvent to specific unity reaction.
    /// You can make multiple translators for each GameObject.
    /// </summary>
	public class ActivateObjectGameEventTranslator : GameEventTranslator<ActivateObjectReaction>
	{
		public ActivateObjectReaction[] m_eventTable;

        /// <summary>
        /// Returns the Inspector-filled array itself, not a copy.
        /// </summary>
        protected override ActivateObjectReaction[] EventTable
		{
			get
			{
				return m_eventTable;
			}
		}
	}
}
