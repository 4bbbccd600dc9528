using System;
using System.Collections;
using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// Service holding the build's ApplicationSettings. They are read from the settings file the
    /// boot scene hands over in m_settingsFile, or, when none is set, from the resource
    /// "ApplicationSettings". Ready once the file has been read, even if it could not be (the
    /// settings then stay at their defaults, with an Invalid profile).
    /// </summary>
    public class ApplicationSettingsBehaviour : SingletonBehaviour
    {
        private const string SettingsResourceName = "ApplicationSettings";

        [SerializeField]
        private TextAsset m_settingsFile;

        private ApplicationSettings m_applicationSettings;

        /// <summary>
        /// Null until the settings file has been read.
        /// </summary>
        public ApplicationSettings ApplicationSettings
        {
            get { return m_applicationSettings; }
        }

        public override IEnumerator CoroutineInitialise()
        {
            WaitingFor.SetIsWaitingFor<ApplicationSettingsBehaviour>();

            // One frame, so the object that holds this service has been set up completely.
            yield return null;

            TextAsset settingsFile = m_settingsFile;
            if (settingsFile == null)
            {
                settingsFile = Resources.Load(SettingsResourceName, typeof(TextAsset)) as TextAsset;
            }

            ApplicationSettings applicationSettings = null;
            if (settingsFile == null || string.IsNullOrEmpty(settingsFile.text))
            {
                Logging.LogError("ApplicationSettingsBehaviour: No settings file");
            }
            else
            {
                try
                {
                    applicationSettings = JSONSerialiserAlternative.Parse<ApplicationSettings>(settingsFile.text);
                }
                catch (Exception ex)
                {
                    Logging.LogError("ApplicationSettingsBehaviour: Failed to read the settings file: " + ex.Message);
                }
            }

            m_applicationSettings = applicationSettings ?? new ApplicationSettings();

            Logging.Log(string.Format("ApplicationSettingsBehaviour: v{0}, profile {1} {2} {3}",
                m_applicationSettings.bundleVersion,
                m_applicationSettings.friendlyProfileName,
                m_applicationSettings.profileType,
                m_applicationSettings.resolution));

            IsReady = true;
        }
    }
}
