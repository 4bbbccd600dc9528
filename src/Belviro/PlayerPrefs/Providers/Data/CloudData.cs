using System;
using System.Collections.Generic;

namespace Belviro.PlayerPrefs.Providers.Data
{
    /// <summary>
    /// The player prefs as they are kept in the cloud: every key with its value as text.
    /// </summary>
    [Serializable]
    public class CloudData
    {
        /// <summary>
        /// When the data was last changed (UTC); DateTime.MinValue for data never changed.
        /// </summary>
        public DateTime LastModified;

        /// <summary>
        /// The bundle version of the game that saved the data, e.g. "1.13".
        /// </summary>
        public string GameVersionUsedForSave;

        public Dictionary<string, string> DataStore = new Dictionary<string, string>();
    }
}
