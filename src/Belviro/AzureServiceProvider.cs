using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using Belviro.Core;
using Belviro.Data;
using Belviro.Network.Analytics;
using Belviro.Network.Security;
using CoreBehaviour.SharedDllSourceCode.CoreBehaviour;
using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// A CloudProvider whose data comes from the studio's game data service. The download asks
    /// the service (POST of a GameDataServerRequestContent to the GameDataServerRequestBuilder URL
    /// of m_server) which data this device gets; the answer carries the data itself or the URL of
    /// the file holding it. The data is decrypted with Key like the bundled default, and is only
    /// taken if it is valid and not older than the default.
    /// </summary>
    public abstract class AzureServiceProvider<T> : CloudProvider<T>
        where T : class, new()
    {
        private const string PlayerPrefsKey_InstallDateTimeUtc = "AzureServiceProvider_InstallDateTimeUtc";

        private static readonly HttpClient HttpClient = new HttpClient();

        [SerializeField]
        private Servers m_server = Servers.Impala;

        /// <summary>
        /// Set on the main thread in Initialise; the download reads it on its own thread.
        /// </summary>
        private GameDataServerRequestContent m_requestContent;
        private Platforms m_platform;

        /// <summary>
        /// Ready once the default data is loaded; downloading is up to the manager.
        /// </summary>
        public override void Initialise(SingletonBehaviour.WaitingFor waitingFor)
        {
            base.Initialise(waitingFor);

            if (!UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKey_InstallDateTimeUtc))
            {
                UnityEngine.PlayerPrefs.SetString(PlayerPrefsKey_InstallDateTimeUtc, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                UnityEngine.PlayerPrefs.Save();
            }

            ApplicationSettings applicationSettings = null;
            if (SingletonManager.IsReady<ApplicationSettingsBehaviour>())
            {
                applicationSettings = SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings;
            }

            m_requestContent = new GameDataServerRequestContent
            {
                DeviceId = DeviceIdManager.DeviceId,
                SessionId = TelemetryManager.SessionId,
                ProfileFriendlyName = applicationSettings != null ? applicationSettings.friendlyProfileName : ProfileFriendlyName.Invalid,
                ProfileType = applicationSettings != null ? applicationSettings.profileType : ProfileType.Invalid,
                Resolution = applicationSettings != null ? applicationSettings.resolution : Resolution.Invalid,
                SysInfo = NetworkHelper.GetSysInfo(),
                VersionNumber = applicationSettings != null ? applicationSettings.bundleVersion : string.Empty,
                InstallDateTimeStringUtc = UnityEngine.PlayerPrefs.GetString(PlayerPrefsKey_InstallDateTimeUtc)
            };

            // The service has data for the two store platforms; any other platform (the editor)
            // gets the Android data.
            m_platform = Application.platform == RuntimePlatform.IPhonePlayer ? Platforms.iOS : Platforms.Android;

            IsReady = true;
        }

        protected override bool DownloadBlobDataWorker(GameDataDownloadParameter gameDataDownloadParameter)
        {
            StaticRequestDetails serverDetails = SetupNetworking.GetServerDetails(m_server);
            if (serverDetails == null)
            {
                Logging.LogError(ProviderName + ": No address for the game data server " + m_server);
                return false;
            }

            GameDataServerRequestBuilder requestBuilder = new GameDataServerRequestBuilder
            {
                StaticRequestDetails = serverDetails,
                OS = m_platform
            };

            GameDataServerRequestContent requestContent = new GameDataServerRequestContent
            {
                RequestId = Guid.NewGuid().ToString(),
                DeviceId = m_requestContent.DeviceId,
                SessionId = m_requestContent.SessionId,
                ProfileFriendlyName = m_requestContent.ProfileFriendlyName,
                ProfileType = m_requestContent.ProfileType,
                Resolution = m_requestContent.Resolution,
                SysInfo = m_requestContent.SysInfo,
                VersionNumber = m_requestContent.VersionNumber,
                InstallDateTimeStringUtc = m_requestContent.InstallDateTimeStringUtc
            };

            string responseText;
            using (StringContent content = new StringContent(JSONSerialiserAlternative.AsString(requestContent), Encoding.UTF8, "application/json"))
            using (HttpResponseMessage response = HttpClient.PostAsync(requestBuilder.ToString(), content).GetAwaiter().GetResult())
            {
                if (!response.IsSuccessStatusCode)
                {
                    Logging.LogError(ProviderName + ": The game data server answered " + (int)response.StatusCode);
                    return false;
                }
                responseText = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }

            GameDataServerResponse serverResponse = JSONSerialiserAlternative.Parse<GameDataServerResponse>(responseText);
            if (serverResponse == null || serverResponse.RequestId != requestContent.RequestId)
            {
                Logging.LogError(ProviderName + ": The game data server's answer is not for this request");
                return false;
            }

            string data = serverResponse.Data;
            if (!string.IsNullOrEmpty(serverResponse.FileUrl))
            {
                data = HttpClient.GetStringAsync(serverResponse.FileUrl).GetAwaiter().GetResult();
            }

            if (string.IsNullOrEmpty(data))
            {
                Logging.LogError(ProviderName + ": The game data server sent no data");
                return false;
            }

            string json = new DataCypher(true, Key).Decrypt(data);
            T blobData = ParseData(json);
            if (blobData == null || !IsDataVersionValid(blobData, true, "Downloaded"))
            {
                return false;
            }

            gameDataDownloadParameter.BlobData = blobData;
            gameDataDownloadParameter.DownloadedFilename = serverResponse.Filename;
            gameDataDownloadParameter.ABTestCohort = serverResponse.Cohort >= 0 ? (int?)serverResponse.Cohort : null;
            return true;
        }
    }
}
