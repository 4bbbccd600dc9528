using System;

namespace Belviro
{
    /// <summary>
    /// Supported Unity3D platforms
    /// </summary>
    [Serializable]
    public enum Platforms
    {
        /// <summary>
        /// iOS is 0, so an unset platform reads as iOS.
        /// </summary>
        iOS,
        OSX,
        Windows32,
        Android,
        WebPlayer,
        NaCl
    }
}
