using System;

namespace Belviro
{
    /// <summary>
    /// TCP protocol
    /// </summary>
    [Serializable]
    public enum Protocol
    {
        /// <summary>
        /// The names are lower-case, so ToString() yields exactly "http" and "https".
        /// </summary>
        http,
        https
    }
}
