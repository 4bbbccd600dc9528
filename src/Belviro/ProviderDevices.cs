namespace Belviro
{
    /// <summary>
    /// The kind of device the game runs on, as far as store and service providers care: an Android
    /// device with Google Play, or an Amazon Kindle (Fire), which is Android with Amazon's store
    /// and services. Kindle, KindleFire and Android_Kindle are names for the same device.
    /// </summary>
    public enum ProviderDevices
    {
        /// <summary>
        /// Not an Android device (iOS, the editor, desktop).
        /// </summary>
        Other,
        AndroidPlayStore,
        Kindle,
        KindleFire = Kindle,
        Android_Kindle = Kindle
    }
}
