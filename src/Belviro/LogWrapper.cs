namespace Belviro
{
    /// <summary>
    /// Older entry point to the log, kept for the code that still calls it; the same as Logging.
    /// </summary>
    public static class LogWrapper
    {
        public static void LogError(string message)
        {
            Logging.LogError(message);
        }
    }
}
