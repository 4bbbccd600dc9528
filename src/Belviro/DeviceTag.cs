using UnityEngine;
using Belviro.Network.Security;

namespace Belviro
{
    /// <summary>
    /// Developer tag with device ID
    /// </summary>
    public class DeviceTag : TagBase
    {
        /// <summary>
        /// Get text
        /// </summary>
        protected override string GetLabelText()
        {
            // The id is read from DeviceIdManager each time the label text is built.
            return "DeviceId: " + DeviceIdManager.DeviceId;
        }
    }
}
