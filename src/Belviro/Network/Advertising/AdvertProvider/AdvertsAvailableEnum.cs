using System.ComponentModel;

namespace Belviro.Network.Advertising.AdvertProvider
{
    /// <summary>
    /// Reasons for whether an advert is available to show
    /// </summary>
    public enum AdvertsAvailableEnum
    {
        /// <summary>
        /// Advert is available to show
        /// </summary>
        [Description("Available to show")] Available,

        /// <summary>
        /// An advert has been shown but playback has not yet completed
        /// </summary>
        [Description("Waiting for 5s stream time to finish")] WaitingOnTimeout,

        /// <summary>
        /// An advert can be shown, but there is no network connection
        /// </summary>
        [Description("No network available")] NoNetwork,

        /// <summary>
        /// An advert cannot be shown for some unknown reason
        /// </summary>
        [Description("Unavailable for some other reason")] Unavailable,

        /// <summary>
        /// Provider is disabled
        /// </summary>
        [Description("Advertising is disabled")] Disabled,

        /// <summary>
        /// Player has run out of watches
        /// </summary>
        [Description("Player has run out of watches")] OutOfWatches,

        /// <summary>
        /// Advert manager itself is disabled
        /// </summary>
        [Description("Advert Provider is disabled")] ManagerDisabled
    }
}
