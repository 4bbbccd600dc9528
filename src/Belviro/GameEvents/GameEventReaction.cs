using System;
using UnityEngine;

namespace Belviro.GameEvents
{
    /// <summary>
    /// One row of a translator's event table: the game event it answers, and what it does then.
    /// </summary>
    [Serializable]
    public abstract class GameEventReaction
    {
        [SerialisableType.ValidTypes(SerialisableType.ValidTypes.StandardTypeSets.GameEventEnums)]
        public SerialisableEnum GameEventType = new SerialisableEnum();

        /// <summary>
        /// True when this reaction is set to the given event (same enum type and value). A reaction
        /// with no event set answers nothing.
        /// </summary>
        public bool ReactsTo(Enum eventType)
        {
            Enum gameEventType = GameEventType.Value;
            return gameEventType != null && gameEventType.Equals(eventType);
        }

        /// <summary>
        /// Carries out the reaction. eventTranslator is the object of the translator holding this
        /// reaction, eventSender the object the event was sent from (may be null).
        /// </summary>
        public abstract void React(GameObject eventTranslator, GameObject eventSender, GameEventReceiver.ReactionFinishedHandler reactionFinished, params object[] paramlist);
    }
}
