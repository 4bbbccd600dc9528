/*
 * Defines the data exchanged with the game-data server. ServerGameData is a versioned payload of
 * per-platform string tables, with a lookup that falls back to a caller default.
 * GameDataDownloadParameter carries a download's results from the worker thread back to the
 * waiting coroutine and signals completion through its event. The request builder formats the
 * download URL, the request content describes the device and install, and the response describes
 * where the file data lives.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Belviro.Data;
using UnityEngine;

namespace Belviro
{
    [Serializable]
    public class ServerGameData
    {
        /// <summary>
        /// New instances carry this as their Version.
        /// </summary>
        public const int ExpectedVersion = 1;
        public int Version = ExpectedVersion;

        /// <summary>
        /// The outer key is a RuntimePlatform name such as "Android", and the inner dictionary maps
        /// string keys to values.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> SafeDictionaryPlatformSpecificStrings;

        public ServerGameData()
        {
        }

        /// <summary>
        /// Builds a single Android table with one entry, FE_PLATFORM_STRING set to "25".
        /// </summary>
        public static ServerGameData CreateTestData()
        {
            var serverGameData = new ServerGameData();

            serverGameData.SafeDictionaryPlatformSpecificStrings = new Dictionary<string, Dictionary<string, string>>
            {
                { RuntimePlatform.Android.ToString(), new Dictionary<string, string>
                    {
                        { "FE_PLATFORM_STRING", "25" }
                    }
                }
            };

            return serverGameData;
        }

        /// <summary>
        /// Returns defaultValue when the table, the platform or the key is missing. With test data,
        /// (Android, "FE_PLATFORM_STRING", "0") gives "25", and any other platform gives "0".
        /// </summary>
        public string GetPlatformSpecificString(RuntimePlatform platform, string key, string defaultValue)
        {
            if (SafeDictionaryPlatformSpecificStrings == null)
            {
                return defaultValue;
            }

            string platformString = platform.ToString();
            if (!SafeDictionaryPlatformSpecificStrings.ContainsKey(platformString))
            {
                return defaultValue;
            }

            Dictionary<string, string> platformSpecifics = SafeDictionaryPlatformSpecificStrings[platformString];
            return platformSpecifics.ContainsKey(key) ? platformSpecifics[key] : defaultValue;
        }

        public override string ToString()
        {
            return JSONSerialiserAlternative.AsString(this);
        }
    }

    public class GameDataDownloadParameter
    {
        /// <summary>
        /// The event starts unsignalled. The worker thread sets it in a finally block and the
        /// coroutine polls it.
        /// </summary>
        public readonly System.Threading.ManualResetEvent FinishedEvent = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// This is typed as object so the class stays non-generic, and CloudProvider casts it back
        /// to T.
        /// </summary>
        public object BlobData
        {
            get;
            set;
        }

        public string DownloadedFilename
        {
            get;
            set;
        }

        public int? ABTestCohort
        {
            get;
            set;
        }

        public bool DownloadSucceeded
        {
            get;
            set;
        }
    }

    #region Server Response

    #region Input

    [Serializable]
    public class GameDataServerRequestBuilder
    {
        public StaticRequestDetails StaticRequestDetails;
        public Platforms OS;
        public string OSVer = "6";

        public override string ToString()
        {
            return string.Format("{0}://{1}/api/{2}/gamedata/{3}/{4}/{5}", StaticRequestDetails.Protocol, StaticRequestDetails.ServerName, StaticRequestDetails.ApiVersion, StaticRequestDetails.GameVersion, OS, OSVer);
        }
    }

    [Serializable]
    public class GameDataServerRequestContent
    {
        public string RequestId;
        public string DeviceId;
        public string SessionId;

        public ProfileFriendlyName ProfileFriendlyName;
        public ProfileType ProfileType;
        public Resolution Resolution;

        // Custom Dimensions

        /// <summary>
        /// name=FE_PHYSICAL_MEM , value=2048
        /// name=FE_MARKET_ID , value=google play
        /// name=FE_MOD_STAT , value=-10,17,0,0,33,6
        /// name=FE_REMOTE_LZO_VER , value=1.01
        /// </summary>
        public string SysInfo;

        // e.g. 1.13.11
        public string VersionNumber;

        /// <summary>
        /// Time of the install/game-first-time-run
        /// </summary>
        public string InstallDateTimeStringUtc;
    }

    #endregion

    #region Output

    [Serializable]
    public class GameDataServerResponse
    {
        public string RequestId = string.Empty;

        /// <summary>
        /// -1 is the value a response has when no cohort was set.
        /// </summary>
        public int Cohort = -1;

        // The filename we downloaded from Azure blob
        // Empty string if not known ("Data" property used maybe)
        public string Filename = string.Empty;

        /// <summary>
        /// These are alternative ways of pointing at the file, used alongside Filename or the
        /// inline Data field.
        /// </summary>
        public string FileUrl = string.Empty;
        public string FileUrlBase64 = string.Empty;

        public string Data;         // JSON data if no file

        /// <summary>
        /// e.g. "Blob" or "JSON" indicating the method in which file data was contained
        /// </summary>
        public string DataType;

        #endregion
    }
    #endregion
}
