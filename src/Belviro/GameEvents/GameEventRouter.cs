using System;
using System.Collections.Generic;
using UnityEngine;

namespace Belviro.GameEvents
{
    /// <summary>
    /// Service that delivers game events (values of any enum) to the receivers in the game, each
    /// of which runs the reactions it holds for that event. Delivery is immediate, in the order the
    /// receivers woke. The router needs nothing else, so it is ready as soon as it wakes.
    /// </summary>
    public class GameEventRouter : SingletonBehaviour
    {
        /// <summary>
        /// Receivers add themselves when they wake, which may be before the router exists.
        /// </summary>
        private static readonly List<GameEventReceiver> Receivers = new List<GameEventReceiver>();

        public static void AddReceiver(GameEventReceiver receiver)
        {
            if (!Receivers.Contains(receiver))
            {
                Receivers.Add(receiver);
            }
        }

        public static void RemoveReceiver(GameEventReceiver receiver)
        {
            Receivers.Remove(receiver);
        }

        public void SendEvent(Enum eventType, GameObject eventSender, params object[] paramlist)
        {
            SendEvent(eventType, eventSender, null, paramlist);
        }

        /// <summary>
        /// Sends the event to every receiver. Reactions that finish later call reactionFinished
        /// (which may be null) when they are done.
        /// </summary>
        public void SendEvent(Enum eventType, GameObject eventSender, GameEventReceiver.ReactionFinishedHandler reactionFinished, params object[] paramlist)
        {
            if (paramlist == null)
            {
                paramlist = new object[0];
            }

            // A reaction may create or destroy receivers, so the current ones are copied first.
            GameEventReceiver[] receivers = Receivers.ToArray();
            foreach (GameEventReceiver receiver in receivers)
            {
                // A receiver destroyed by an earlier reaction compares equal to null.
                if (receiver != null)
                {
                    receiver.ReceiveEvent(eventType, eventSender, reactionFinished, paramlist);
                }
            }
        }
    }
}
