using System;
using UnityEngine;

namespace RsDebugMenu
{
    /// <summary>
    /// Carries the debug menu's events (such as DebugPanelEvent.DrawElementRequested, sent while
    /// the menu is drawn) to the handlers registered with DebugMenuSubscribers.
    /// </summary>
    public class DebugMenuEventRouter
    {
        public delegate void EventHandler(Enum eventType, GameObject sender, params object[] arguments);

        /// <summary>
        /// Calls every registered handler, in the order they registered.
        /// </summary>
        public static void SendEvent(Enum eventType, GameObject sender, params object[] arguments)
        {
            foreach (EventHandler handler in DebugMenuSubscribers.GetSubscribers())
            {
                handler(eventType, sender, arguments);
            }
        }
    }
}
