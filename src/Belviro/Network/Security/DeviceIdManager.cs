using Belviro.Core;
using Belviro.Networking.DeviceId;

namespace Belviro.Network.Security
{
    /// <summary>
    /// The id of this device, as the secure device id gives it for the build's profile (Invalid
    /// until the application settings are ready).
    /// </summary>
    public static class DeviceIdManager
    {
        public static string DeviceId
        {
            get
            {
                ProfileFriendlyName profile = ProfileFriendlyName.Invalid;
                if (SingletonManager.IsReady<ApplicationSettingsBehaviour>())
                {
                    profile = SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings.friendlyProfileName;
                }
                return RSSecureDeviceId.GetDeviceId(profile);
            }
        }
    }
}
