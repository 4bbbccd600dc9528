using System;
using UnityEngine;

namespace Belviro.GameEvents
{
    /// <summary>
    /// Receives game events and runs every reaction of its event table that is set to the event
    /// sent, in table order.
    /// </summary>
    public abstract class GameEventTranslator<TReaction> : GameEventReceiver where TReaction : GameEventReaction
    {
        protected abstract TReaction[] EventTable { get; }

        public override void ReceiveEvent(Enum eventType, GameObject eventSender, GameEventReceiver.ReactionFinishedHandler reactionFinished, object[] paramlist)
        {
            TReaction[] eventTable = EventTable;
            if (eventTable == null)
            {
                return;
            }

            foreach (TReaction reaction in eventTable)
            {
                if (reaction != null && reaction.ReactsTo(eventType))
                {
                    reaction.React(gameObject, eventSender, reactionFinished, paramlist);
                }
            }
        }
    }
}
