using System;
using UnityEngine;

namespace Belviro.GameEvents
{
    /// <summary>
    /// Base of the components that react to game events. A receiver is known to the router from
    /// Awake until OnDestroy, whether or not its object is active, so a reaction that hides an
    /// object can be undone by a later event.
    /// </summary>
    public abstract class GameEventReceiver : MonoBehaviour
    {
        /// <summary>
        /// Called by a reaction when it has finished (for example when its sound has played out),
        /// with the audio clock time at which it finished. Reactions that finish at once never call
        /// it.
        /// </summary>
        public delegate void ReactionFinishedHandler(double time);

        protected virtual void Awake()
        {
            GameEventRouter.AddReceiver(this);
        }

        protected virtual void OnDestroy()
        {
            GameEventRouter.RemoveReceiver(this);
        }

        /// <summary>
        /// Handles one event sent through the router; receivers that do not listen for the event
        /// type ignore it.
        /// </summary>
        public abstract void ReceiveEvent(Enum eventType, GameObject eventSender, ReactionFinishedHandler reactionFinished, object[] paramlist);
    }
}
