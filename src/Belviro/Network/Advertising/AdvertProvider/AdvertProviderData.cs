namespace Belviro.Network.Advertising.AdvertProvider
{
    /// <summary>
    /// The account details of one advert provider for this platform, from the game data.
    /// </summary>
    public class AdvertProviderData
    {
        /// <summary>
        /// The provider's name as the game data lists it, e.g. "Fuseboxx".
        /// </summary>
        public string Name;

        public string APIKey;

        /// <summary>
        /// The ad space (placement) the game shows adverts in.
        /// </summary>
        public string AdSpaceID;
    }
}
