using System;
using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// The studio's log: writes to the engine's console, filtered by CurrentLoggingLevel. Errors
    /// and exceptions are always written.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// How much is written: All writes every message, Warnings only warnings and errors.
        /// </summary>
        public enum LoggingLevel
        {
            All,
            Warnings
        }

        public static LoggingLevel CurrentLoggingLevel = LoggingLevel.All;

        public static void Log(object message)
        {
            if (CurrentLoggingLevel == LoggingLevel.All)
            {
                Debug.Log(message);
            }
        }

        public static void Log(object message, UnityEngine.Object context)
        {
            if (CurrentLoggingLevel == LoggingLevel.All)
            {
                Debug.Log(message, context);
            }
        }

        public static void LogWarning(object message)
        {
            Debug.LogWarning(message);
        }

        public static void LogWarning(object message, UnityEngine.Object context)
        {
            Debug.LogWarning(message, context);
        }

        public static void LogError(object message)
        {
            Debug.LogError(message);
        }

        public static void LogError(object message, UnityEngine.Object context)
        {
            Debug.LogError(message, context);
        }

        public static void LogException(Exception exception)
        {
            Debug.LogException(exception);
        }
    }
}
