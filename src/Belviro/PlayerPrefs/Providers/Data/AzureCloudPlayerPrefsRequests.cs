using System;

namespace Belviro.PlayerPrefs.Providers.Data
{
    #region Input

    [Serializable]
    public class AzureCloudPlayerPrefsRequestBuilder
    {
        public StaticRequestDetails StaticRequestDetails;

        /// <summary>
        /// Pattern {Protocol}://{ServerName}/api/{ApiVersion}/savegame/{GameVersion}/load.
        /// </summary>
        public string UrlForGet()
        {
            return string.Format("{0}://{1}/api/{2}/savegame/{3}/load", StaticRequestDetails.Protocol, StaticRequestDetails.ServerName, StaticRequestDetails.ApiVersion, StaticRequestDetails.GameVersion);
        }

        /// <summary>
        /// Pattern {Protocol}://{ServerName}/api/{ApiVersion}/savegame/{GameVersion}/save.
        /// </summary>
        public string UrlForPut()
        {
            return string.Format("{0}://{1}/api/{2}/savegame/{3}/save", StaticRequestDetails.Protocol, StaticRequestDetails.ServerName, StaticRequestDetails.ApiVersion, StaticRequestDetails.GameVersion);
        }
    }

    /// <summary>
    /// Asks for the player's cloud save; the player is known by the device and by the ids of the
    /// social networks the player is signed in to (empty for the others).
    /// </summary>
    [Serializable]
    public class AzureGetSaveGameServiceRequestContent
    {
        public string RequestId;
        public string SessionId;
        public string DeviceId;

        public ProfileFriendlyName ProfileFriendlyName;
        public ProfileType ProfileType;
        public Resolution Resolution;

        public string SysInfo;

        /// <summary>
        /// The RuntimePlatform name, e.g. "Android".
        /// </summary>
        public string DevicePlatform;

        public string FacebookId;
        public string TwitterId;
        public string GooglePlusId;
        public string GameCenterId;
        public string GameCircleId;
    }

    /// <summary>
    /// Saves the player's cloud save.
    /// </summary>
    [Serializable]
    public class AzurePutSaveGameServiceRequestContent
    {
        public string RequestId;
        public string SessionId;
        public string DeviceId;

        public ProfileFriendlyName ProfileFriendlyName;
        public ProfileType ProfileType;
        public Resolution Resolution;

        public string SysInfo;
        public string DevicePlatform;

        public string FacebookId;
        public string TwitterId;
        public string GooglePlusId;
        public string GameCenterId;
        public string GameCircleId;

        /// <summary>
        /// The player's id on the server, as its last answer gave it; Guid.Empty if none yet.
        /// </summary>
        public Guid UserId;

        /// <summary>
        /// The CloudData as Base64 of its JSON.
        /// </summary>
        public string SaveData;
    }

    #endregion

    #region Output

    /// <summary>
    /// The player's cloud save: in Data (Base64 of the CloudData's JSON), or in the file at
    /// FileUrl (FileUrlBase64 is the same URL as Base64, to check it); neither when the player has
    /// none yet.
    /// </summary>
    [Serializable]
    public class AzureGetSaveGameServiceRequestResponse
    {
        public string RequestId = string.Empty;
        public Guid UserId;
        public string Data;
        public string FileUrl;
        public string FileUrlBase64;
    }

    [Serializable]
    public class AzurePutSaveGameServiceRequestResponse
    {
        public string RequestId = string.Empty;
        public Guid UserId;
        public bool HasSaved;

        /// <summary>
        /// True when saved under the player's id, false when under the device's.
        /// </summary>
        public bool SavedAsUserId;
    }

    #endregion
}
