namespace Belviro.Telemetry
{
    /// <summary>
    /// Feature for providing notifications when the game is paused/un-paused
    /// </summary>
    public interface IGamePauseDetection
    {
        /// <summary>
        /// Add the additional details to the telemetry
        /// </summary>
        void AddOnApplicationPauseParams(bool pauseStatus, Network.Analytics.TelemetryParams parameters);
    }
}
