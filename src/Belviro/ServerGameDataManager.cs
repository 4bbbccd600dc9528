using System.Collections;
using Belviro.Core;
using Belviro.Data.GameData;
using Belviro.Network.Analytics;

namespace Belviro
{
    /// <summary>
    /// The service holding the game data, through the game data provider on its object
    /// (CloudServiceGameDataProvider). The provider starts with its default data (the copy last
    /// downloaded, else the one shipped with the game); when the game is online the manager then
    /// downloads the current data, which the provider keeps if it is valid and saves for the next
    /// start. Ready once that is done, with either data.
    /// </summary>
    public class ServerGameDataManager : ProviderManager
    {
        /// <summary>
        /// Null until the manager is ready (or when it has no provider).
        /// </summary>
        public GameDataTable GameData
        {
            get
            {
                CloudServiceGameDataProvider provider = GetProvider();
                return (IsReady && provider != null) ? provider.BlobData : null;
            }
        }

        public string GameDataDescription
        {
            get
            {
                CloudServiceGameDataProvider provider = GetProvider();
                return provider != null ? provider.GameDataDescription : string.Empty;
            }
        }

        public override IEnumerator CoroutineInitialise()
        {
            WaitingFor.SetIsWaitingFor<ApplicationSettingsBehaviour>();
            while (!SingletonManager.IsReady<ApplicationSettingsBehaviour>())
            {
                yield return null;
            }

            // Loads each provider's default data.
            Initialise();

            CloudServiceGameDataProvider provider = GetProvider();
            if (provider == null)
            {
                Logging.LogError("ServerGameDataManager: No game data provider");
                yield break;
            }

            WaitingFor.SetIsWaitingFor<SetupNetworking>();
            while (!SingletonManager.IsReady<SetupNetworking>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<ServerGameDataManager>();
            if (SetupNetworking.IsNetworkReady)
            {
                yield return StartCoroutine(provider.DownloadBlobDataCoroutine());
                if (provider.DownloadSucceeded)
                {
                    provider.SaveDownloadedDataToPlayerPrefs();
                }
            }
            else
            {
                Logging.LogWarning("ServerGameDataManager: Offline, using the default game data");
            }

            TelemetryParams parameters = new TelemetryParams();
            provider.AddDefaultVersionInfo(parameters);
            TelemetryHelper.LogTelemetryEvent("GameDataVersion", parameters);

            IsReady = true;
        }

        private CloudServiceGameDataProvider GetProvider()
        {
            if (m_providers == null)
            {
                return null;
            }

            foreach (ProviderBase provider in m_providers)
            {
                CloudServiceGameDataProvider gameDataProvider = provider as CloudServiceGameDataProvider;
                if (gameDataProvider != null)
                {
                    return gameDataProvider;
                }
            }
            return null;
        }
    }
}
