using System;

namespace Belviro
{
    /// <summary>
    /// The build's settings, read by ApplicationSettingsBehaviour from the settings file that
    /// ships with the build (Resources/ApplicationSettings.json). Field names are the file's keys.
    /// </summary>
    [Serializable]
    public class ApplicationSettings
    {
        /// <summary>
        /// Android-only build settings.
        /// </summary>
        [Serializable]
        public class AndroidSettings
        {
            /// <summary>
            /// Texture compression the Android build was made with, e.g. "ETC".
            /// </summary>
            public string AndroidBuildSubtarget;
            public int androidVersionCode;
        }

        /// <summary>
        /// The version players see, e.g. "1.4.2".
        /// </summary>
        public string bundleVersion;
        public ProfileFriendlyName friendlyProfileName;
        public ProfileType profileType;
        public Resolution resolution;

        /// <summary>
        /// The game's page, opened by the store link and rate-us buttons.
        /// </summary>
        public string applicationURL;

        /// <summary>
        /// Whether all messages are logged when running in the editor (otherwise only warnings
        /// and errors).
        /// </summary>
        public bool EnableLoggingInEditor;

        public AndroidSettings Android;
    }
}
