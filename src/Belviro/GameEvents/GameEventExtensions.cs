using System;
using UnityEngine;
using Belviro.Core;

namespace Belviro.GameEvents
{
    public static class GameEventExtensions
    {
        /// <summary>
        /// Sends the event from this object through the GameEventRouter. Before the router is ready
        /// the event is dropped and only an assertion reports it.
        /// </summary>
        public static void SendGameEvent(this GameObject eventSender, Enum eventType)
        {
            if (SingletonManager.IsReady<GameEventRouter>())
            {
                SingletonManager.Get<GameEventRouter>().SendEvent(eventType, eventSender);
            }
            else
            {
                DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
            }
        }
    }
}
