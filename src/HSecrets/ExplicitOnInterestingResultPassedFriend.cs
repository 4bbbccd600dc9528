/*
 * Describes a share post for passing a friend's score. The friend name is supplied at construction
 * and placed into both the in-game message and the per-provider share text. It attaches the result
 * panel's screenshot through the shared HOSScorePanel identifier. Every text is localised at the
 * moment it is read.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Social;
using Belviro.Social.Common;

namespace HSecrets
{
    public class ExplicitOnInterestingResultPassedFriend : ISimpleSharePostToSocial, IExplicitSharePostToSocial
    {
        /// <summary>
        /// Stored exactly as given and inserted as a format argument without further processing.
        /// </summary>
        private string m_friendName;

        public ExplicitOnInterestingResultPassedFriend(string friendName)
        {
            m_friendName = friendName;
        }

        public string ImageUrl { get { return null; } }
        public SharingContext SharingContext { get { return SharingContext.ExplicitOnInterestingResultPassedFriend; } }
        public bool ShouldAttachScreenShot { get { return true; } }
        public string ScreenshotUniqueIdentifier { get { return HOSScorePanel.ResultScreenshotUniqueId; } }
        public string LoginContext { get { return "ExplicitOnInterestingResultPassedFriend"; } }
        /// <summary>
        /// No link or image data; the screenshot is the only picture.
        /// </summary>
        public byte[] ImageData { get { return null; } }

        public string TitleText { get { return SingletonManager.Get<LocalisationBehaviour>().GetText("SOCIAL_ScorePassedFriend_Title"); } }
        /// <summary>
        /// The friend name is the only format argument in the in-game message.
        /// </summary>
        public string MessageText { get { return SingletonManager.Get<LocalisationBehaviour>().GetFormattedText("SOCIAL_ScorePassedFriend_Body", m_friendName); } }

        public string GetShareText(SocialProviderType providerType)
        {
            // figure out the correct text
            string textID = null;
            switch (providerType)
            {
                case SocialProviderType.Facebook:
                    textID = "Facebook_ScorePassedFriend_Body";
                    break;
                case SocialProviderType.GooglePlay:
                    textID = "Google_ScorePassedFriend_Body";
                    break;
                case SocialProviderType.Twitter:
                    textID = "Twitter_ScorePassedFriend_Body";
                    break;
            }

            // Providers other than Facebook, GooglePlay and Twitter leave textID null and get no
            // share text.
            if (string.IsNullOrEmpty(textID))
            {
                return null;
            }

            // get the current location name
            var currentLocationName = SingletonManager.Get<SaveGameBehaviour>().Data.CurrentLocationName;

            // get the text
            var locBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            var locationText = locBehaviour.GetText(currentLocationName);
            // The friend name is the first format argument and the localised location the second,
            // matching the order the high-score post uses for score and location.
            var shareText = locBehaviour.GetFormattedText(textID, m_friendName, locationText);

            return shareText;
        }
    }
}
