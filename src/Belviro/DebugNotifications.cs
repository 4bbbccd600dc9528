using System;

namespace Belviro
{
    /// <summary>
    /// Short messages for the people testing a build (for example "Failed to save to cloud"),
    /// written to the log.
    /// </summary>
    public static class DebugNotifications
    {
        public static void AddNotification(string message, TimeSpan duration)
        {
            Logging.Log("DebugNotifications: " + message);
        }
    }
}
