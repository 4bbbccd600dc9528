/*
 * Describes a share post for a new high score. The score is fixed at construction, and the post
 * asks for the result panel's screenshot through the shared HOSScorePanel identifier. Title,
 * message and share text are localised at the moment they are read.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Social;
using Belviro.Social.Common;

namespace HSecrets
{
    public class ExplicitOnInterestingResultNewHighscore : ISimpleSharePostToSocial, IExplicitSharePostToSocial
    {
        /// <summary>
        /// Score captured when the post is created; later score changes do not affect it.
        /// </summary>
        private int m_score;

        public ExplicitOnInterestingResultNewHighscore( int score )
        {
            m_score = score;
        }

        public string ImageUrl { get { return null; } }
        public SharingContext SharingContext { get { return SharingContext.ExplicitOnInterestingResultNewHighscore; } }
        public bool ShouldAttachScreenShot { get { return true; } }
        public string ScreenshotUniqueIdentifier { get { return HOSScorePanel.ResultScreenshotUniqueId; } }
        public string LoginContext { get { return "ExplicitOnInterestingResultNewHighscore"; } }
        /// <summary>
        /// No link or image data; the screenshot is the only picture.
        /// </summary>
        public byte[] ImageData { get { return null; } }

        /// <summary>
        /// Looked up on each read, so the text follows the active language at that moment.
        /// </summary>
        public string TitleText { get { return SingletonManager.Get<LocalisationBehaviour>().GetText("SOCIAL_ScoreNewHigh_Title"); } }
        public string MessageText { get { return SingletonManager.Get<LocalisationBehaviour>().GetText("SOCIAL_ScoreNewHigh_Body"); } }

        public string GetShareText(SocialProviderType providerType)
        {
            // figure out the correct text
            string textID = null;
            switch (providerType)
            {
                case SocialProviderType.Facebook:
                    textID = "Facebook_ScoreNewHigh_Body";
                    break;
                case SocialProviderType.GooglePlay:
                    textID = "Google_ScoreNewHigh_Body";
                    break;
                case SocialProviderType.Twitter:
                    textID = "Twitter_ScoreNewHigh_Body";
                    break;
            }

            // Providers other than the three handled above leave textID null and get no share
            // text.
            if (string.IsNullOrEmpty(textID))
            {
                return null;
            }

            // get the current location name
            var currentLocationName = SingletonManager.Get<SaveGameBehaviour>().Data.CurrentLocationName;

            // get the text
            var locBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            var locationText = locBehaviour.GetText(currentLocationName);
            // The score goes in as the first format argument and the location as the second. "#,0"
            // adds group separators and drops decimals, e.g. 1234567 becomes "1,234,567" under a
            // culture that groups with commas.
            var shareText = locBehaviour.GetFormattedText(textID, m_score.ToString("#,0"), locationText);

            return shareText;
        }
    }
}
