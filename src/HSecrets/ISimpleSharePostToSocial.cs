using Belviro.Social.Common;
using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// ImageData and ImageUrl are separate image sources, and an implementer may supply either.
    /// GetShareText lets the text differ per SocialProviderType.
    /// </summary>
    public interface ISimpleSharePostToSocial
    {
        /// <summary>
        /// Gets the sharing context
        /// </summary>
        SharingContext SharingContext { get; }

        /// <summary>
        /// Whether to attach a screenshot
        /// </summary>
        bool ShouldAttachScreenShot { get; }

        /// <summary>
        /// The screenshot unique identifier
        /// </summary>
        string ScreenshotUniqueIdentifier { get; }

        /// <summary>
        /// Logged-in context, e.g. either when logged into the social provider or when
        /// defer login to user when confirming a share.
        /// </summary>
        string LoginContext { get; }

        /// <summary>
        /// Retrieves the image data to share
        /// </summary>
        byte[] ImageData { get; }

        /// <summary>
        /// Gets an image URL provided to the social provider, typically from a CDN. May choose to give your own ImageData instead.
        /// </summary>
        string ImageUrl { get; }

        /// <summary>
        /// Gets the share text given the provider type
        /// </summary>
        string GetShareText(SocialProviderType providerType);
    }

    /// <summary>
    /// This interface adds only the title and message shown on confirmation, and everything else is
    /// inherited from ISimpleSharePostToSocial.
    /// </summary>
    public interface IExplicitSharePostToSocial : ISimpleSharePostToSocial
    {
        /// <summary>
        /// The title text to show on confirmation
        /// </summary>
        string TitleText { get; }

        /// <summary>
        /// The message to show
        /// </summary>
        string MessageText { get; }
    }
}
