using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// Tells which ProviderDevices the game runs on.
    /// </summary>
    public static class ProviderDevicesHelper
    {
        /// <summary>
        /// Amazon's devices report their maker at the start of the model, e.g. "Amazon KFTHWI".
        /// </summary>
        private const string AmazonDeviceModelPrefix = "Amazon";

        public static ProviderDevices GetDevice()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return ProviderDevices.Other;
            }

            string deviceModel = SystemInfo.deviceModel;
            if (!string.IsNullOrEmpty(deviceModel) && deviceModel.StartsWith(AmazonDeviceModelPrefix, System.StringComparison.OrdinalIgnoreCase))
            {
                return ProviderDevices.Kindle;
            }

            return ProviderDevices.AndroidPlayStore;
        }
    }
}
