using UnityEngine;

/// <summary>
/// Debug checks and coloured console output, reachable from every namespace.
/// </summary>
public static class DebugUtils
{
    /// <summary>
    /// Colours understood by the console's rich text.
    /// </summary>
    public enum LogColor
    {
        blue
    }

    /// <summary>
    /// Logs an error when the condition does not hold; execution goes on.
    /// </summary>
    public static void Assert(bool condition, string message)
    {
        if (!condition)
        {
            Debug.LogError("Assert failed: " + message);
        }
    }

    public static void Log_InColor(LogColor color, string message)
    {
        Debug.Log("<color=" + color + ">" + message + "</color>");
    }
}
