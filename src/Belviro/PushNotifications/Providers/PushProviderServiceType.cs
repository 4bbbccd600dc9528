namespace Belviro.PushNotifications.Providers
{
    /// <summary>
    /// Service type
    /// </summary>
    public enum PushProviderServiceType
    {
        /// <summary>
        /// Apple push notifications
        /// </summary>
        ApplePushNotification = 1,
        /// <summary>
        /// Google cloud messaging
        /// </summary>
        GoogleCloudMessage = 2,
    }
}
