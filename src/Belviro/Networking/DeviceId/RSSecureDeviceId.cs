using UnityEngine;

namespace Belviro.Networking.DeviceId
{
    /// <summary>
    /// Class for providing the device id.
    /// </summary>
    public static class RSSecureDeviceId
    {
        /// <summary>
        /// Returns the device id.
        /// </summary>
        /// <param name="profile">The current profile this operation should be executed for.</param>
        /// <returns>The device id</returns>
        public static string GetDeviceId(ProfileFriendlyName profile)
        {
            // The profile argument is not used, so every profile gets Unity's device identifier.
            return UnityEngine.SystemInfo.deviceUniqueIdentifier;
        }
    }
}
