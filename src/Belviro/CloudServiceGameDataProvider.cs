/*
 * Reads downloaded game data through the AzureServiceProvider base and decides whether it should
 * replace the bundled default data. IsDataVersionValid reads the ("Version", "Version") integer
 * and the ("Version", "LastUpdated") timestamp from the default data and from the received data.
 * It rejects received data whose version, or optionally whose timestamp, is lower than the
 * defaults'. GameDataDescription and AddDefaultVersionInfo read the same two fields to build a
 * one-line summary and a set of telemetry parameters. The key for the stored data comes from a
 * serialized string that is decoded on each access.
 */
using System;
using System.Text;
using System.Globalization;

using UnityEngine;

using Belviro.Data.GameData;

namespace Belviro
{
    /// <summary>
    /// Provides Azure implementation of the read aspect of the game data service.
    /// </summary>
    public class CloudServiceGameDataProvider : AzureServiceProvider<GameDataTable>
    {
        /// <summary>
        /// Set through the Unity inspector and read only by the Key getter below.
        /// </summary>
        [SerializeField]
        private string m_dataStoreKey;
        /// <summary>
        /// Overrides the base class key. Each read calls DataCypher.DecodeKey on m_dataStoreKey
        /// again and nothing is cached, so a changed serialized string changes the key on the next
        /// read.
        /// </summary>
        protected override byte[] Key
        {
            get
            {
                byte[] dataKey = Belviro.Data.DataCypher.DecodeKey( m_dataStoreKey );
                return dataKey;
            }
        }

        protected override string ProviderName
        { 
            get
            {
                return "CloudServiceGameDataProvider";
            }
        }

        /// <summary>
        /// Gets the game data description.
        /// </summary>
        /// <value>The game data description.</value>
        public override string GameDataDescription
        {
            get
            {
                // When BlobData is null the description is an empty string rather than a partial
                // one.
                var tableValues = BlobData;
                if ( tableValues == null )
                {
                    return string.Empty;
                }

                var sb = new StringBuilder();
                // Produces text such as "GameData v3, 44000.5, <base description>,
                // <DownloadedFilename>, <GameDataId>". The timestamp is printed as the raw day
                // number, and AppendFormat uses the current culture, so a comma-decimal locale
                // prints 44000,5.
                sb.AppendFormat( "GameData v{0}", tableValues.GetValueAs<string>( "Version", "Version" ) );
                var timeFloat = tableValues.GetValueAs<double>( "Version", "LastUpdated" );
                sb.AppendFormat( ", {0}", timeFloat );
                sb.Append( ", " );
                sb.Append( base.GameDataDescription );
                sb.AppendFormat( ", {0}", DownloadedFilename );
                sb.AppendFormat( ", {0}", tableValues.GameDataId );
                return sb.ToString();
            }
        }

                
        /// <summary>
        /// Determines whether the data version is valid.
        /// </summary>
        /// <returns><c>true</c> if this instance is data version valid; otherwise, <c>false</c>.</returns>
        /// <param name="receivedData">Received data.</param>
        /// <param name="checkTimestamp">If set to <c>true</c> check the timestamp.</param>
        /// <param name="context">Context of the IsDataVersionValid check.</param>
        protected override bool IsDataVersionValid(GameDataTable receivedData, bool checkTimestamp, string context )
        {
            // These stay at 0 and MinValue when there is no default data. In that case any
            // received version above 0 passes the final comparison, and with checkTimestamp set,
            // any received timestamp above 0.0 passes too.
            var defaultVersion = 0;
            double defaultTimestampFloat = 0.0;
            DateTime defaultTimestamp = DateTime.MinValue;

            // If default data is expected but GetDefaultData returns null, defaultVersion stays 0
            // and the check below rejects the received data outright.
            if ( HasDefaultData )
            {
                var defaultData = GetDefaultData();
                if ( defaultData != null )
                {
                    defaultVersion = defaultData.GetValueAs<int>( "Version", "Version" );
                    defaultTimestampFloat = defaultData.GetValueAs<double>( "Version", "LastUpdated" );
                    // LastUpdated is an OLE Automation date: days since 30 December 1899, with the
                    // time of day as the fraction, so 1.5 is 31 December 1899 12:00. The DateTime
                    // form only appears in log text.
                    defaultTimestamp = System.DateTime.FromOADate( defaultTimestampFloat );
                }

                if ( defaultVersion <= 0 )
                {
                    Logging.LogError( "CloudServiceGameDataProvider: IsDataVersionValid: Test Failed: defaultVersion <= 0" );
                    return false;
                }
                if ( checkTimestamp && defaultTimestampFloat <= 0.0 )
                {
                    Logging.LogError( "CloudServiceGameDataProvider: IsDataVersionValid: Test Failed: defaultData TimestampFloat <= 0" );
                    return false;
                }
            }

            var version = 0;
            double timestampFloat = 0.0;
            DateTime timestamp = DateTime.MinValue;

            // The default data is checked first, so a broken default set fails the test even when
            // receivedData is null.
            if ( receivedData == null )
            {
                Logging.LogError( "CloudServiceGameDataProvider: IsDataVersionValid: Test Failed: receivedData == null" );
                return false;
            }

            version = receivedData.GetValueAs<int>( "Version", "Version" );
            timestampFloat = receivedData.GetValueAs<double>( "Version", "LastUpdated" );
            timestamp = System.DateTime.FromOADate( timestampFloat );

            if ( version <= 0 )
            {
                Logging.LogError( "CloudServiceGameDataProvider: IsDataVersionValid: Test Failed: " + context + " <= 0" );
                return false;
            }
            if ( checkTimestamp && timestampFloat <= 0.0 )
            {
                Logging.LogError( "CloudServiceGameDataProvider: IsDataVersionValid: Test Failed: " + context + " TimestampFloat <= 0" );
                return false;
            }

            // we don't want to revert to default settings    
            if ( defaultVersion <= version )
            {
                // Trace with defaults at v3 and 44000.5. Received v3 at 44001.0 returns true.
                // Received v5 at 43999.0 still returns false when checkTimestamp is set, because
                // once the version passes only the timestamp decides. Received v2 returns false at
                // any timestamp.
                if ( checkTimestamp )
                {
                    if ( defaultTimestampFloat <= timestampFloat )
                    {
                        var debugString = string.Format( "CloudServiceGameDataProvider: IsDataVersionValid: Not using default data: defaultData TimestampFloat (v{0} {1:F11} or {2}) <= " + context + " TimestampFloat (v{3} {4:F11} or {5})", defaultVersion, defaultTimestampFloat, defaultTimestamp, version, timestampFloat, timestamp );
                        Logging.Log( debugString );
                        return true;
                    }
                    else
                    {
                        var debugString = string.Format( "CloudServiceGameDataProvider: IsDataVersionValid: Using default data: defaultData TimestampFloat (v{0} {1:F11} or {2}) > " + context + " TimestampFloat (v{3} {4:F11} or {5})", defaultVersion, defaultTimestampFloat, defaultTimestamp, version, timestampFloat, timestamp );
                        // This branch does not return; it falls through to the final return false.
                        Logging.LogError( debugString );
                    }
                }
                else
                {
                    var debugString = string.Format( "CloudServiceGameDataProvider: IsDataVersionValid: Not using default data: defaultData Version (v{0}) <= " + context + " Version (v{1})", defaultVersion, version );
                    Logging.Log( debugString );
                    return true;
                }
            }
            else
            {
                // A lower received version lands here whatever the timestamps are, and is
                // rejected.
                var debugString = string.Format( "CloudServiceGameDataProvider: IsDataVersionValid: Using default data: defaultVersion (v{0} {1:F11} or {2}) > " + context + " DataVersion (v{3} {4:F11} or {5})", defaultVersion, defaultTimestampFloat, defaultTimestamp, version, timestampFloat, timestamp );
                Logging.LogError( debugString );
            }

            return false;                            
        }

        /// <summary>
        /// Adds the default version info.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        public override void AddDefaultVersionInfo(Belviro.Network.Analytics.TelemetryParams parameters )
        {
            // tell base first so we overwrite specific values in another instance
            base.AddDefaultVersionInfo(parameters);

            // Both GetDefaultData and BlobData are dereferenced without null checks in this
            // method, so both must be present before it is called.
            var defaultData = GetDefaultData();

            var version = defaultData.GetValueAs<int>( "Version", "Version" );
            var timestampFloat = defaultData.GetValueAs<double>( "Version", "LastUpdated" );
            var timestamp = System.DateTime.FromOADate( timestampFloat );
            // LastUpdated is read twice: as a double to build the DateTime, and as a string that
            // is passed through as the Float parameter, so this code never re-formats the number.
            var lastUpdatedString = defaultData.GetValueAs<string>( "Version", "LastUpdated" );

            parameters.Add( "DefaultVersion", version.ToString(CultureInfo.InvariantCulture) );
            // Each timestamp is sent in two forms. ToString() follows the device culture, while
            // the custom pattern gives e.g. "1899/12/31 12:00:00.000" for 1.5, followed by the
            // local offset that zzz reports for a DateTime.
            parameters.Add( "DefaultLastUpdated", timestamp.ToString() );
            parameters.Add( "DefaultLastUpdatedInvariant", timestamp.ToString("yyyy/MM/dd HH:mm:ss.fff zzz") );
            parameters.Add( "DefaultLastUpdatedFloat", lastUpdatedString );
            parameters.Add( "DefaultId", defaultData.GameDataId );

            var tableValues = BlobData;

            // The same fields are then read from BlobData and sent under keys without the Default
            // prefix.
            var serverDataVersion = tableValues.GetValueAs<int>( "Version", "Version" );
            var serverDataTimestampFloat = tableValues.GetValueAs<double>( "Version", "LastUpdated" );
            var serverDataTimestamp = System.DateTime.FromOADate( serverDataTimestampFloat );
            var serverDataLastUpdatedString = tableValues.GetValueAs<string>( "Version", "LastUpdated" );

            parameters.Add( "Version", serverDataVersion.ToString(CultureInfo.InvariantCulture) );
            parameters.Add( "LastUpdated", serverDataTimestamp.ToString() );
            parameters.Add( "LastUpdatedInvariant", serverDataTimestamp.ToString("yyyy/MM/dd HH:mm:ss.fff zzz") );
            parameters.Add( "LastUpdatedFloat", serverDataLastUpdatedString );
            parameters.Add( "Id", tableValues.GameDataId );

            parameters.Add( "DownloadedFilename", DownloadedFilename );
            // ABTestCohort is optional. With no value the parameter is still added as an empty
            // string, so the set of keys is the same either way.
            parameters.Add( "ABTestCohort", ABTestCohort.HasValue ? ABTestCohort.Value.ToString(CultureInfo.InvariantCulture) : string.Empty );
        }
    }
}
