using System;
using Belviro.Core;
using Belviro.Network.Security;
using HSecrets;

namespace Belviro.Network.Analytics
{
    /// <summary>
    /// The telemetry service: game code reports named events with their values here. Events are
    /// written to the log; no telemetry server is configured, so nothing is sent anywhere. Once
    /// the settings are ready, their telemetry switch and the list of ignored event names
    /// (lower case) decide which events are reported.
    /// </summary>
    public class TelemetryManager : SingletonBehaviour
    {
        private static readonly string SessionIdentifier = Guid.NewGuid().ToString();

        /// <summary>
        /// Identifies this run of the game; a new one is made each time the game starts.
        /// </summary>
        public static string SessionId
        {
            get { return SessionIdentifier; }
        }

        public static string DeviceId
        {
            get { return DeviceIdManager.DeviceId; }
        }

        public void LogEvent(string eventName)
        {
            LogEvent(eventName, null);
        }

        public void LogEvent(string eventName, TelemetryParams parameters)
        {
            if (!ShouldReport(eventName))
            {
                return;
            }

            Logging.Log("Telemetry: " + eventName + (parameters != null ? " (" + parameters + ")" : string.Empty));
        }

        /// <summary>
        /// Reports an error as the event "Error", naming the part of the game it came from.
        /// </summary>
        public void LogError(string source, string error)
        {
            TelemetryParams parameters = new TelemetryParams("Source", source);
            parameters.Add("Error", error);
            LogEvent("Error", parameters);
        }

        private bool ShouldReport(string eventName)
        {
            if (!SingletonManager.IsReady<SettingData>())
            {
                return true;
            }

            SettingData settingData = SingletonManager.Get<SettingData>();
            if (!settingData.ShouldLogTelemetry)
            {
                return false;
            }

            return !settingData.TelemetryFilterIgnoreEvents.Contains(eventName.ToLower());
        }
    }
}
