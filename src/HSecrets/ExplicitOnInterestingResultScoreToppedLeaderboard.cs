/*
 * Supplies the content for sharing a result that topped a leaderboard. It feeds both the share
 * buttons' per-provider text and the title and body shown by the explicit share dialog. It
 * attaches the result screenshot kept under HOSScorePanel.ResultScreenshotUniqueId, and it
 * supplies no image URL or image bytes. The share text is a provider-specific template filled with
 * the localised name of the save game's current location.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Social;
using Belviro.Social.Common;

namespace HSecrets
{
	public class ExplicitOnInterestingResultScoreToppedLeaderboard : ISimpleSharePostToSocial, IExplicitSharePostToSocial
	{
		public ExplicitOnInterestingResultScoreToppedLeaderboard()
		{
		}
		
		public string ImageUrl
		{
			get { return null; }
		}
		
		public SharingContext SharingContext
		{
			get { return SharingContext.ExplicitOnInterestingResultScoreToppedLeaderboard; }
		}

		public bool ShouldAttachScreenShot
		{
			get { return true; }
		}

		public string ScreenshotUniqueIdentifier
		{
			get { return HOSScorePanel.ResultScreenshotUniqueId; }
		}

		public string LoginContext
		{
			get { return "ExplicitOnInterestingResultScoreToppedLeaderboard"; }
		}

		public byte[] ImageData
		{
			get { return null; }
		}

		public string TitleText
		{
			get { return SingletonManager.Get<LocalisationBehaviour>().GetText("SOCIAL_ScoreTop_Title"); }
		}

		public string MessageText
		{
			get { return SingletonManager.Get<LocalisationBehaviour>().GetText("SOCIAL_ScoreTop_Body"); }
		}

		public string GetShareText(SocialProviderType providerType)
		{
			string textId = null;
			switch (providerType)
			{
				case SocialProviderType.Facebook: textId = "Facebook_ScoreTop_Body"; break;
				case SocialProviderType.GooglePlay: textId = "Google_ScoreTop_Body"; break;
				case SocialProviderType.Twitter: textId = "Twitter_ScoreTop_Body"; break;
			}
			// Providers other than Facebook, GooglePlay and Twitter get null.
			// SimpleSharePostToSocial treats a null result as a failure and drops the share before
			// any event is sent.
			if (string.IsNullOrEmpty(textId))
			{
				return null;
			}

			string locationId = SingletonManager.Get<SaveGameBehaviour>().Data.CurrentLocationName;
			LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
			// The stored location name is itself a localisation key. Its translated text fills the
			// single placeholder of the provider template.
			string locationName = localisation.GetText(locationId);
			string result = localisation.GetFormattedText(textId, locationName);
			return result;
		}
	}
}
