using System.Collections.Generic;
using System.Text;

namespace Belviro.Network.Analytics
{
    /// <summary>
    /// The named values sent with one telemetry event, kept in the order they were first added.
    /// Adding a name that is already present replaces its value, so a caller can overwrite what a
    /// base class added before it.
    /// </summary>
    public class TelemetryParams
    {
        private readonly List<string> m_names = new List<string>();
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

        public TelemetryParams()
        {
        }

        public TelemetryParams(string name, string value)
        {
            Add(name, value);
        }

        public void Add(string name, string value)
        {
            if (!m_values.ContainsKey(name))
            {
                m_names.Add(name);
            }
            m_values[name] = value;
        }

        /// <summary>
        /// The values as "name=value" pairs, in the order the names were first added.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach (string name in m_names)
            {
                if (text.Length > 0)
                {
                    text.Append(", ");
                }
                text.Append(name).Append('=').Append(m_values[name]);
            }
            return text.ToString();
        }
    }
}
