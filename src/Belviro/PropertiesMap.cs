using System.Collections.Generic;
using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// Build information (BUILD_CHANGELIST, BUILD_DATE ...) read from a properties file written by
    /// the build: one "KEY=value" a line; empty lines and lines starting with '#' are skipped.
    /// </summary>
    public class PropertiesMap : MonoBehaviour
    {
        [SerializeField]
        private TextAsset m_propertiesFile;

        private Dictionary<string, string> m_properties;

        /// <summary>
        /// The value for the key, or an empty string when the file does not have it.
        /// </summary>
        public string GetString(string key)
        {
            if (m_properties == null)
            {
                m_properties = Read(m_propertiesFile);
            }

            string value;
            if (m_properties.TryGetValue(key, out value))
            {
                return value;
            }
            return string.Empty;
        }

        private static Dictionary<string, string> Read(TextAsset propertiesFile)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            if (propertiesFile == null || string.IsNullOrEmpty(propertiesFile.text))
            {
                return properties;
            }

            foreach (string rawLine in propertiesFile.text.Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                int separator = line.IndexOf('=');
                if (separator <= 0)
                {
                    continue;
                }

                properties[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
            return properties;
        }
    }
}
