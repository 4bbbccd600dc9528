/*
 * Supplies the share content after a played game. It attaches a screenshot and fills a
 * provider-specific template with the current save-game location. The screenshot id defaults to
 * the public constant and can be replaced through SetOverrideScreenshotUniqueIdentifier.
 * LoginContext stays on the constant whatever the override holds.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Social;
using Belviro.Social.Common;

namespace HSecrets
{
	public class PassiveHOSPlayedGameShare : ISimpleSharePostToSocial
	{
		public const string ScreenshotUniqueId = "PassiveHOSPlayedGameShare";
		public string m_overrideId;
		
		public string ImageUrl
		{
			get { return null; }
		}

		public SharingContext SharingContext
		{
			get { return SharingContext.PassiveHOSPlayedGameShare; }
		}

		public bool ShouldAttachScreenShot
		{
			get { return true; }
		}

		public string ScreenshotUniqueIdentifier
		{
			get
			{ 
				// A null or empty override falls back to the constant, so passing string.Empty to
				// the setter restores the default id.
				if (string.IsNullOrEmpty(this.m_overrideId))
				{
					return ScreenshotUniqueId;
				}
				return this.m_overrideId;
			}
		}

		public string LoginContext
		{
			get { return ScreenshotUniqueId; }
		}

		public byte[] ImageData
		{
			get { return null; }
		}

		public void SetOverrideScreenshotUniqueIdentifier(string overrideId)
		{
			this.m_overrideId = overrideId;
		}

		public string GetShareText(SocialProviderType providerType)
		{
			string textId = null;
			switch (providerType)
			{
				case SocialProviderType.Facebook: textId = "Facebook_PlayedGame_Body"; break;
				case SocialProviderType.GooglePlay: textId = "Google_PlayedGame_Body"; break;
				case SocialProviderType.Twitter: textId = "Twitter_PlayedGame_Body"; break;
			}
			// An unsupported provider yields null, and the share is dropped.
			if (string.IsNullOrEmpty(textId))
			{
				return null;
			}

			// The location id from the save data is a localisation key. Its text becomes the
			// template's only argument.
			string locationId = SingletonManager.Get<SaveGameBehaviour>().Data.CurrentLocationName;
			LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
			string locationName = localisation.GetText(locationId);
			string result = localisation.GetFormattedText(textId, locationName);
			return result;
		}
	}
}
