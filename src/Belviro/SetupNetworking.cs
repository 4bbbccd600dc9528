using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Belviro.Core;
using Belviro.Network.Security;
using HSecrets;
using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// Knows the studio's servers and whether the game is online. The game counts as online while
    /// the time server answers: it is asked at start-up and then again at the intervals the
    /// settings give (shorter while offline), and OnConnectionStateChanged reports each change.
    /// The answer's Date header gives the server's clock, so ServerTimeUtcNow follows the server
    /// rather than the device (until the first answer it is the device's UTC time).
    /// Servers are known only from m_servers; with the time server not among them the game stays
    /// offline and uses its default data.
    /// </summary>
    public class SetupNetworking : SingletonBehaviour
    {
        /// <summary>
        /// Address of one server, as set up with the service.
        /// </summary>
        [Serializable]
        public class ServerAddress
        {
            public Servers Server = Servers.None;
            public Protocol Protocol = Protocol.https;
            public SslProtocols ServerProtocol = SslProtocols.Tls12;
            public string ServerName;
        }

        private static readonly object Lock = new object();
        private static readonly Dictionary<Servers, StaticRequestDetails> ServerDetails = new Dictionary<Servers, StaticRequestDetails>();
        private static readonly HttpClient HttpClient = new HttpClient();
        private static bool NetworkReady;
        private static TimeSpan ServerTimeOffset = TimeSpan.Zero;

        [SerializeField]
        private ServerAddress[] m_servers = new ServerAddress[0];

        [SerializeField]
        private Servers m_timeServer = Servers.Impala;

        [SerializeField]
        private GameMessageBox m_connectionErrorMessageBox;

        // Used until the settings are ready.
        private float m_timeRequestTimeoutInSeconds = 8.0f;
        private float m_timeRequestRetryWhenOnlineInSeconds = 380.0f;
        private float m_timeRequestRetryWhenOfflineInSeconds = 60.0f;

        private bool m_isShowingConnectionErrorDialog;

        /// <summary>
        /// Called with the new state whenever the game goes online or offline.
        /// </summary>
        public event Action<bool> OnConnectionStateChanged;

        public static bool IsNetworkReady
        {
            get
            {
                lock (Lock)
                {
                    return NetworkReady;
                }
            }
        }

        public static DateTime ServerTimeUtcNow
        {
            get
            {
                lock (Lock)
                {
                    return DateTime.UtcNow + ServerTimeOffset;
                }
            }
        }

        /// <summary>
        /// ServerTimeUtcNow in the form of an HTTP Date header (RFC 1123).
        /// </summary>
        public static string ServerTimeFormattedForHttpHeader
        {
            get { return ServerTimeUtcNow.ToString("r", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Null for a server that is not set up (or before the service has started). Safe to call
        /// from any thread.
        /// </summary>
        public static StaticRequestDetails GetServerDetails(Servers server)
        {
            lock (Lock)
            {
                StaticRequestDetails serverDetails;
                if (ServerDetails.TryGetValue(server, out serverDetails))
                {
                    return serverDetails;
                }
            }

            Logging.LogWarning("SetupNetworking: GetServerDetails: No address for server " + server);
            return null;
        }

        public override IEnumerator CoroutineInitialise()
        {
            WaitingFor.SetIsWaitingFor<ApplicationSettingsBehaviour>();
            while (!SingletonManager.IsReady<ApplicationSettingsBehaviour>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<SetupNetworking>();
            string gameVersion = SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings.bundleVersion;
            lock (Lock)
            {
                ServerDetails.Clear();
                foreach (ServerAddress serverAddress in m_servers)
                {
                    if (serverAddress == null || string.IsNullOrEmpty(serverAddress.ServerName))
                    {
                        continue;
                    }

                    ServerDetails[serverAddress.Server] = new StaticRequestDetails
                    {
                        Protocol = serverAddress.Protocol,
                        ServerProtocol = serverAddress.ServerProtocol,
                        ServerName = serverAddress.ServerName,
                        ApiVersion = ApiVersion.v1,
                        GameVersion = gameVersion
                    };
                }
            }

            yield return StartCoroutine(CheckConnectionCoroutine());

            IsReady = true;

            StartCoroutine(MonitorConnectionCoroutine());
        }

        /// <summary>
        /// True if the back button closed the connection error dialog.
        /// </summary>
        public bool HandleBackButton()
        {
            if (!m_isShowingConnectionErrorDialog)
            {
                return false;
            }

            m_isShowingConnectionErrorDialog = false;
            if (m_connectionErrorMessageBox != null)
            {
                m_connectionErrorMessageBox.Hide();
            }
            return true;
        }

        /// <summary>
        /// Tells the player that this needs a connection to the internet.
        /// </summary>
        public void ShowConnectionErrorDialog()
        {
            Logging.LogWarning("SetupNetworking: No connection");

            if (m_connectionErrorMessageBox != null)
            {
                m_connectionErrorMessageBox.Show();
                m_isShowingConnectionErrorDialog = true;
            }
        }

        private IEnumerator MonitorConnectionCoroutine()
        {
            while (true)
            {
                if (SingletonManager.IsReady<SettingData>())
                {
                    SettingData settingData = SingletonManager.Get<SettingData>();
                    m_timeRequestTimeoutInSeconds = settingData.TimeRequestTimeoutInSeconds;
                    m_timeRequestRetryWhenOnlineInSeconds = settingData.TimeRequestRetryWhenOnlineInSeconds;
                    m_timeRequestRetryWhenOfflineInSeconds = settingData.TimeRequestRetryWhenOfflineInSeconds;
                }

                yield return new WaitForSeconds(IsNetworkReady ? m_timeRequestRetryWhenOnlineInSeconds : m_timeRequestRetryWhenOfflineInSeconds);

                yield return StartCoroutine(CheckConnectionCoroutine());
            }
        }

        /// <summary>
        /// Asks the time server for its time; any HTTP answer within the timeout counts as online.
        /// </summary>
        private IEnumerator CheckConnectionCoroutine()
        {
            StaticRequestDetails serverDetails = GetServerDetails(m_timeServer);
            if (serverDetails == null)
            {
                SetConnectionState(false);
                yield break;
            }

            string url = string.Format("{0}://{1}/", serverDetails.Protocol, serverDetails.ServerName);
            CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(m_timeRequestTimeoutInSeconds));
            HttpRequestMessage request = new HttpRequestMessage(System.Net.Http.HttpMethod.Head, url);
            DateTime requestedAtUtc = DateTime.UtcNow;
            Task<HttpResponseMessage> response = HttpClient.SendAsync(request, timeout.Token);

            while (!response.IsCompleted)
            {
                yield return null;
            }

            if (response.Status != TaskStatus.RanToCompletion)
            {
                Exception exception = response.Exception != null ? response.Exception.GetBaseException() : null;
                Logging.LogWarning("SetupNetworking: No answer from " + url + (exception != null ? ": " + exception.Message : " in time"));
                SetConnectionState(false);
            }
            else
            {
                using (HttpResponseMessage answer = response.Result)
                {
                    if (answer.Headers.Date.HasValue)
                    {
                        // The server's clock at the middle of the round trip.
                        DateTime answeredAtUtc = DateTime.UtcNow;
                        DateTime localTimeUtc = requestedAtUtc + TimeSpan.FromTicks((answeredAtUtc - requestedAtUtc).Ticks / 2);
                        lock (Lock)
                        {
                            ServerTimeOffset = answer.Headers.Date.Value.UtcDateTime - localTimeUtc;
                        }
                    }
                }
                SetConnectionState(true);
            }

            request.Dispose();
            timeout.Dispose();
        }

        private void SetConnectionState(bool isNetworkReady)
        {
            lock (Lock)
            {
                if (NetworkReady == isNetworkReady)
                {
                    return;
                }
                NetworkReady = isNetworkReady;
            }

            Logging.Log("SetupNetworking: " + (isNetworkReady ? "Online" : "Offline"));
            if (OnConnectionStateChanged != null)
            {
                OnConnectionStateChanged(isNetworkReady);
            }
        }
    }
}
