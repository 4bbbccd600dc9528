using System.Collections.Generic;
using UnityEngine;

namespace RsDebugMenu
{
    /// <summary>
    /// The handlers that draw their own panels in the debug menu. The debug menu exists only in
    /// debug builds.
    /// </summary>
    public static class DebugMenuSubscribers
    {
        private static readonly List<DebugMenuEventRouter.EventHandler> Subscribers = new List<DebugMenuEventRouter.EventHandler>();

        /// <summary>
        /// Adds the handler. False, and nothing added, when the debug menu is not available in this
        /// build or the handler is already registered.
        /// </summary>
        public static bool Register(DebugMenuEventRouter.EventHandler handler)
        {
            if (!Debug.isDebugBuild || Subscribers.Contains(handler))
            {
                return false;
            }

            Subscribers.Add(handler);
            return true;
        }

        /// <summary>
        /// Removes the handler (a delegate to the same method of the same object).
        /// </summary>
        public static void Deregister(DebugMenuEventRouter.EventHandler handler)
        {
            Subscribers.Remove(handler);
        }

        /// <summary>
        /// A copy of the registered handlers, so a handler may register or deregister while they
        /// are being called.
        /// </summary>
        public static DebugMenuEventRouter.EventHandler[] GetSubscribers()
        {
            return Subscribers.ToArray();
        }
    }
}
