/*
 * Drives the fatal error screen. Awake finds the ShowFatalError object that survives scene loads,
 * reads its FatalErrorParameters, toggles the four buttons and fills the error label, keeping a
 * generic message when no parameters are found. Start is a coroutine that waits frame by frame for
 * the ApplicationSettingsBehaviour singleton, then builds a hidden support string from device,
 * version, build, user and data details, hides the delete button in QA profiles and re-lays out
 * the grid. The support and email handlers reveal that string and open external URLs.
 * DeleteSavedGame clears progress through SocialManager and then restarts the game.
 */
namespace Belviro
{
    using System.Collections;
    using System.Text;
    using Core;
    using Network.Analytics;
    using Belviro.Social;
    using UnityEngine;

    /// <summary>
    /// Eg: [LocalisedErrorMessage="localisation://game.menu/fatalerrormediator.ts_DeviceOffline", "ShowDeleteSaveGameButton"]
    /// </summary>
    public class FatalErrorMediator : MonoBehaviour
    {
        // Serialised fields

        // The error label also appears in the Console.log.  The support label does not.
        [SerializeField]
        private UILabel m_errorMessageLabel;
        [SerializeField]
        private UILabel m_supportLabel;

        // Additional build information
        [SerializeField]
        private PropertiesMap m_buildInformation;

        // Buttons
        [SerializeField]
        private GameObject m_deleteSavedGameButton;
        [SerializeField]
        private GameObject m_storeLinkButton;
        [SerializeField]
        private GameObject m_websiteButton;
        [SerializeField]
        private GameObject m_supportButton;

        [SerializeField]
        private UIGrid m_grid;

        // Non-serialised fields
        private FatalErrorParameters m_fatalErrorParameters;

        /// <summary>
        /// Keys looked up in m_buildInformation in this order. Each value is appended after a
        /// comma, so the support text lists them in exactly this sequence.
        /// </summary>
        private static string[] BuildInfoTags =
        {
            "BUILD_CHANGELIST",
            "BUILD_DATE",
            "BUILD_TIME",
            "BUILD_BRANCH"
        };

        private void Awake()
        {
            // This stays as the label text only when no FatalErrorParameters were found. Otherwise
            // the parameters' message replaces it, even if that message is null.
            string errorString = "An error occurred.";

            // Get the FatalErrorParameters
            ShowFatalError showFatalError = FindObjectOfType(typeof(ShowFatalError)) as ShowFatalError;
            if (showFatalError != null)
            {
                this.m_fatalErrorParameters = showFatalError.FatalErrorParameters;
            }
            else
            {
                Logging.LogError("FatalErrorMediator: Failed to find ShowFatalError");
            }

            // Each button is toggled only if it is assigned in the inspector. Unassigned buttons
            // are skipped silently, unlike a missing error label, which is logged.
            if (this.m_fatalErrorParameters != null)
            {
                if (this.m_deleteSavedGameButton != null)
                {
                    this.m_deleteSavedGameButton.SetActive(this.m_fatalErrorParameters.ShowDeleteSaveGameButton);
                }

                if (this.m_websiteButton != null)
                {
                    this.m_websiteButton.SetActive(this.m_fatalErrorParameters.ShowWebsiteButton);
                }

                if (this.m_storeLinkButton != null)
                {
                    this.m_storeLinkButton.SetActive(this.m_fatalErrorParameters.ShowStoreLinkButton);
                }

                if (this.m_supportButton != null)
                {
                    this.m_supportButton.SetActive(this.m_fatalErrorParameters.ShowSupportButton);
                }

                errorString = this.m_fatalErrorParameters.LocalisedErrorMessage;
            }

            if (this.m_errorMessageLabel != null)
            {
                this.m_errorMessageLabel.text = errorString;
            }
            else
            {
                Logging.LogError("FatalErrorMediator: m_errorMessageLabel == null");
            }
        }

        /// <summary>
        /// Start is a coroutine so it can yield one frame at a time until the singleton reports
        /// ready. Nothing below runs until then.
        /// </summary>
        private IEnumerator Start()
        {
            // Wait for the ApplicationSettings to be available
            while (!SingletonManager.IsReady<ApplicationSettingsBehaviour>())
            {
                yield return null;
            }

            ApplicationSettingsBehaviour appSettings = SingletonManager.Get<ApplicationSettingsBehaviour>();

            // The support text is built only when a label exists. It starts disabled and is shown
            // only by the support or email handlers.
            if (this.m_supportLabel != null)
            {
                // Hide the debug text until we need it
                this.m_supportLabel.enabled = false;

                // Create the debug string
                StringBuilder info = new StringBuilder();

                // Device ID
                info.AppendFormat("Device: {0}", Belviro.Network.Security.DeviceIdManager.DeviceId);

                // For example, version 1.2 on Android with version code 34 appends ", v1.2 (34)"
                // after the device entry.
                if (appSettings != null)
                {
                    // Add the version
                    info.AppendFormat(", v{0}", appSettings.ApplicationSettings.bundleVersion);

                    if (Application.platform == RuntimePlatform.Android)
                    {
                        info.AppendFormat(" ({0})", appSettings.ApplicationSettings.Android.androidVersionCode);
                    }
                }

                // Build information
                if (this.m_buildInformation != null)
                {
                    foreach (string s in BuildInfoTags)
                    {
                        info.AppendFormat(", {0}", this.m_buildInformation.GetString(s));
                    }
                }

                // Player (UserId)
                SocialManager socialManager = SingletonManager.Get<SocialManager>();
                // The user id is added only when it is not the empty Guid, so a player without an
                // id gets no User entry.
                if (socialManager != null && socialManager.UserId != System.Guid.Empty)
                {
                    info.AppendFormat(", User: {0}", socialManager.UserId);
                }

                ServerGameDataManager serverGameDataManager = SingletonManager.Get<ServerGameDataManager>();
                if (serverGameDataManager != null)
                {
                    info.AppendFormat(", Data: {0}", serverGameDataManager.GameDataDescription);
                }

                this.m_supportLabel.text = info.ToString();
            }

            // Start runs after Awake, so in a QA profile this hides the button even when the
            // parameters asked to show it.
            if (this.m_deleteSavedGameButton != null)
            {
                if (appSettings.ApplicationSettings.friendlyProfileName == ProfileFriendlyName.QA)
                {
                    // Don't show this button in a QA build, since it does the opposite of
                    // what you expect
                    this.m_deleteSavedGameButton.SetActive(false);
                }
            }

            // Button visibility changed above, so the grid is told to reposition its children on
            // its next update.
            if (this.m_grid != null)
            {
                this.m_grid.repositionNow = true;
            }
        }

        // --------------------------------------------------------------------
        // Button event handling:

        public void OnStoreLinkButtonClicked()
        {
            Logging.Log("FatalErrorMediator: OnStoreLinkButtonClicked");

            ApplicationSettingsBehaviour appSettings = SingletonManager.Get<ApplicationSettingsBehaviour>();

            // *Do* use OpenURL
            // http://blogs.unity3d.com/2014/05/16/store-submission-restrictions-for-governments-using-antifraud-software/
            Application.OpenURL(appSettings.ApplicationSettings.applicationURL);
        }

        /// <summary>
        /// Shows the support text built in Start before opening the support page, so the player can
        /// pass those details on.
        /// </summary>
        public void OnSupportButtonClicked()
        {
            Logging.Log("FatalErrorMediator: OnSupportButtonClicked");

            if (this.m_supportLabel != null)
            {
                // Show the debug string on the screen, to help the player communicate with support
                this.m_supportLabel.enabled = true;
            }

            // *Do* use OpenURL
            // http://blogs.unity3d.com/2014/05/16/store-submission-restrictions-for-governments-using-antifraud-software/
            Application.OpenURL("http://www.game-support.example/");
        }

        public void OnEmailUsButtonClicked()
        {
            Logging.Log("FatalErrorMediator: OnEmailUsButtonClicked");

            // Pass the details on in a base64 string
            string debugMessage = string.Empty;
            if (this.m_supportLabel != null)
            {
                // Alsp show the debug string on the screen, to help support
                this.m_supportLabel.enabled = true;

                // The label text is turned into UTF-8 bytes and then Base64. If the label is
                // missing or its text is empty, debugMessage stays empty and the mail gets no
                // body, only the subject.
                debugMessage = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.m_supportLabel.text));
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("mailto:support@game-support.example?subject=My%20Feedback%20On%20Enigma%20Express");

            if (!string.IsNullOrEmpty(debugMessage))
            {
                sb.Append("&body=");
                sb.Append("From%3A%20%3Cplease%20enter%20your%20name%20here%3E%0A%0A%5Bplease%20enter%20your%20message%20here%5D%0A%0ASupportTracker%3A");
                sb.Append(debugMessage);
            }

            Application.OpenURL(sb.ToString());
        }

        /// <summary>
        /// This is the button entry point. The work runs in a coroutine because it must wait for
        /// SocialManager's clear-progress coroutine.
        /// </summary>
        public void DeleteSavedGame()
        {
            StartCoroutine(this.ClearProgressCoroutine());
        }

        // --------------------------------------------------------------------

        private IEnumerator ClearProgressCoroutine()
        {
            // Waits one frame first, so the telemetry event and the clear start on the frame after
            // the handler returns.
            yield return null;
            SingletonManager.Get<TelemetryManager>().LogEvent("ClearProgress");

            Logging.Log("FatalErrorMediator: About to clear progress");
            // Yields on SocialManager's coroutine, so the restart and destroy below happen only
            // after it finishes.
            yield return StartCoroutine(SingletonManager.Get<SocialManager>().ClearProgressCoroutine(true, true, false, true));

            Logging.Log("FatalErrorMediator: Restarting game");
            HSecrets.RestartGame.Restart();

            Destroy(this.gameObject);
        }
    }
}
