using System;
using System.Collections.Generic;

namespace Belviro.Data
{
    /// <summary>
    /// Settings data contract
    /// </summary>
    public interface ISettingData
    {
        /// <summary>
        /// Should log telemetry?
        /// </summary>
        bool ShouldLogTelemetry
        {
            get;
        }

        /// <summary>
        /// The list of telemetry event names to ignore when filtering is enabled
        /// </summary>
        List<String> TelemetryFilterIgnoreEvents
        {
            // Only getters are declared here and below, but the returned List objects can still be
            // changed in place.
            get;
        }
        
        /// <summary>
        /// List of disabled telemetry provider types
        /// </summary>
        List<string> DisabledProviderTypes
        {
            get;
        }
        
        /// <summary>
        /// List of disabled telemetry provider names
        /// </summary>
        List<string> DisabledProviderNames
        {
            get;
        }
    }
}
