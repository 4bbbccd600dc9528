/*
 * Forwards a named event and its parameters to the TelemetryManager singleton, and skips logging
 * when the lookup returns null.
 */
using System;
using Belviro.Core;
using Belviro.Network.Analytics;

public static class TelemetryHelper
{
    #region Telemetry Logging
    public static void LogTelemetryEvent(String eventName, TelemetryParams parameters)
    {
        TelemetryManager telemetryManager = SingletonManager.Get<TelemetryManager>();
        if(telemetryManager != null)
        {
            telemetryManager.LogEvent(eventName, parameters);
        }
    }
    #endregion Telemetry Logging
}
