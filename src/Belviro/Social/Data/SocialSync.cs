/*
 * Defines the data exchanged with the server for social sync and clear-progress calls.
 * SocialRequestBuilder forms both endpoint URLs from StaticRequestDetails. Request content classes
 * carry device, session and profile details, and response classes carry the server's results. The
 * parameter classes pair a request, or its flags, with a ManualResetEvent that a waiting caller
 * can block on until the result is filled in.
 */
using System;
using System.Threading;
using HSecrets;
using JsonFx.Json;
using Belviro.Data;
using UnityEngine;
using Shared;

namespace Belviro.Social.Data
{
    [Serializable]
    public class SocialRequestBuilder
    {
        public StaticRequestDetails StaticRequestDetails;

        public string UrlForSync()
        {
            // The path is built from protocol and server, then api, ApiVersion, social and
            // GameVersion. StaticRequestDetails must be set first, or this throws
            // NullReferenceException.
            return string.Format("{0}://{1}/api/{2}/social/{3}", StaticRequestDetails.Protocol, StaticRequestDetails.ServerName, StaticRequestDetails.ApiVersion, StaticRequestDetails.GameVersion);
        }

        public string UrlForClearProgress()
        {
            // Uses the same prefix as the sync URL but ends in clearprogress, GameVersion and
            // savegame.
            return string.Format("{0}://{1}/api/{2}/clearprogress/{3}/savegame", StaticRequestDetails.Protocol, StaticRequestDetails.ServerName, StaticRequestDetails.ApiVersion, StaticRequestDetails.GameVersion);
        }

    }

    public class SocialSyncParameter
    {
        public ServerSocialDataRequest SocialData_Sent;
        public ServerSocialDataResponse SocialData_Received;
        /// <summary>
        /// Created unsignalled, so WaitOne blocks until Set is called.
        /// </summary>
        public ManualResetEvent FinishedEvent = new ManualResetEvent(false);
    }

    public class ClearProgressParameter
    {
        /// <summary>
        /// All four flags default to false, so nothing is cleared unless a caller opts in.
        /// </summary>
        public bool DeleteDeviceIdFile                  = false;
        public bool DeleteUserIdFile                    = false;
        public bool ClearDbProgress                     = false;
        public bool ClearDbHighScores                   = false;
        public AzureClearProgressServiceResponse Response;

        public ManualResetEvent FinishedEvent = new ManualResetEvent(false);
    }

    [Serializable]
    public class AzureSocialSyncRequestContent
    {
        public string RequestId;
        public string DeviceId;
        public string SessionId;
        public ProfileFriendlyName ProfileFriendlyName;
        public ServerSocialDataRequest SocialData;

        /// <summary>
        /// Defaults to 1 unless the caller sets another value.
        /// </summary>
        public int Version = 1;
    }

    [Serializable]
    public class AzureSocialSyncResponse
    {
        /// <summary>
        /// A fresh instance has an empty RequestId rather than null, and Guid.Empty as its UserId.
        /// </summary>
        public string RequestId     = string.Empty;
        public Guid UserId          = Guid.Empty;
        public bool HasMergedUserIds;
        public ServerSocialDataResponse SocialData;
    }

    [Serializable]
    public class AzureClearProgressServiceRequestContent
    {
        public string RequestId;
        public string DeviceId;
        public string SessionId;
        public ProfileFriendlyName ProfileFriendlyName;
        public Guid UserId;
        public bool DeleteDeviceIdFile;
        public bool DeleteUserIdFile;
        public bool ClearDbProgress;
        public bool ClearDbHighScores;
    }

    [Serializable]
    public class AzureClearProgressServiceResponse
    {
        public string RequestId = string.Empty;
        public Guid UserId      = Guid.Empty;
        public bool HasUserIdChanged;
        public bool HasDeletedDeviceIdFile;
        public bool HasDeletedUserIdFile;
        public bool HasDeletedDbProgress;
        public bool HasClearedDbHighScores;
    }
}
