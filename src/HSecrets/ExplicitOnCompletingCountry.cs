/*
 * Builds the social share post for finishing a country. Each public member reads the current
 * location from the save game, maps it to a country code through MapMediator, and uses that code
 * to pick a short link, a bundled image and a per-provider localisation key. Nothing is cached, so
 * every access reflects the save data at that moment. An empty country code or a code outside the
 * five handled here gives null. Posts built from this class never ask for a screenshot; the
 * picture comes from ImageData or ImageUrl instead.
 */
using System.Collections.Generic;
using Belviro;
using Belviro.Localisation;
using Belviro.Social;
using Belviro.Social.Common;
using Belviro.Social.Data;
using UnityEngine;

namespace HSecrets
{
    public class ExplicitOnCompletingCountry : ISimpleSharePostToSocial
    {
        /// <summary>
        /// Resource name template filled with the country code, e.g. "FRA" gives
        /// "SOCIAL_Share_CountryComplete_FRA", which ImageData loads through Resources.Load.
        /// </summary>
        private const string CountryCompleteImagePath = "SOCIAL_Share_CountryComplete_{0}";

        /// <summary>
        /// Shared, static lookup from country code to its short link. ImageUrl indexes it only with
        /// the five codes its switch lists, so each lookup there hits an existing key. Adding a
        /// country needs a new entry here and a new case in that switch.
        /// </summary>
        static Dictionary<string, StaticImageDetails> StaticShortUrls = new Dictionary<string, StaticImageDetails>()
        {
            { "FRA",new StaticImageDetails {Context = "FRA", ShortUrl = "https://share.example/country-fra"} },
            { "SPA",new StaticImageDetails {Context = "SPA", ShortUrl = "https://share.example/country-spa"} },
            { "MOR",new StaticImageDetails {Context = "MOR", ShortUrl = "https://share.example/country-mor"} },
            { "EGY",new StaticImageDetails {Context = "EGY", ShortUrl = "https://share.example/country-egy"} },
            { "ITA",new StaticImageDetails {Context = "ITA", ShortUrl = "https://share.example/country-ita"} },
        };
        public string ImageUrl
        {
            get
            {
                // The location is read again on every get, so the link follows whatever country
                // the save data holds when the sharing code asks.
                SaveGame saveGameData = Belviro.Core.SingletonManager.Get<SaveGameBehaviour>().Data;

                string currentCountryName = MapMediator.GetCountryForLocation(saveGameData.CurrentLocationName);
                // A location with no country mapping is logged and gives no link, and the post
                // goes out without one.
                if (string.IsNullOrEmpty(currentCountryName))
                {
                    Logging.LogError("ExplicitOnCompletingCountry: GetShareText: currentCountryName is null");
                    return null;
                }
                // Any code not listed below falls through to the final return and also gives null.
                switch (currentCountryName)
                {
                    case "FRA":
                        return StaticShortUrls["FRA"].ShortUrl;
                    case "SPA":
                        return StaticShortUrls["SPA"].ShortUrl;
                    case "MOR":
                        return StaticShortUrls["MOR"].ShortUrl;
                    case "EGY":
                        return StaticShortUrls["EGY"].ShortUrl;
                    case "ITA":
                        return StaticShortUrls["ITA"].ShortUrl;
                }
                return null;
            }
        }

        public SharingContext SharingContext { get { return SharingContext.ExplicitOnCompletingCountry; } }
        /// <summary>
        /// No screenshot is attached; the image comes from ImageData or the short link instead.
        /// </summary>
        public bool ShouldAttachScreenShot { get { return false; } }
        /// <summary>
        /// Fixed identifier for this context, used even though no screenshot is taken.
        /// </summary>
        public string ScreenshotUniqueIdentifier { get { return "ExplicitOnCompletingCountry"; } }
        public string LoginContext { get { return "ExplicitOnCompletingCountry"; } }
        
        public byte[] ImageData
        {
            get
            {
                SaveGame saveGameData = Belviro.Core.SingletonManager.Get<SaveGameBehaviour>().Data;

                // Same country lookup as ImageUrl, repeated here so this getter does not depend on
                // ImageUrl having been read first.
                string currentCountryName = MapMediator.GetCountryForLocation(saveGameData.CurrentLocationName);
                if (string.IsNullOrEmpty(currentCountryName))
                {
                    Logging.LogError("ExplicitOnCompletingCountry: ImageData: currentCountryName is null");
                    return null;
                }

                // The country code is inserted as it stands, so each country needs a texture
                // resource with exactly that suffix.
                string resourcePath = string.Format(CountryCompleteImagePath, currentCountryName);

                // Resources.Load returns null when no asset exists at the path. The next check
                // turns that into a null result instead of an exception.
                Texture2D physicalContentsTexture = (Texture2D)Resources.Load(resourcePath, typeof(Texture2D));
                if (physicalContentsTexture == null)
                {
                    return null;
                }
                // The texture is encoded again on every get, so each read returns a new PNG byte
                // array.
                var imageBytes = physicalContentsTexture.EncodeToPNG();
                return imageBytes;
            }
        }

        /// <summary>
        /// Chooses a localisation key first by country and then by provider, and returns the
        /// localised text or null.
        /// </summary>
        public string GetShareText(SocialProviderType providerType)
        {
            SaveGame saveGameData = Belviro.Core.SingletonManager.Get<SaveGameBehaviour>().Data;

            string currentCountryName = MapMediator.GetCountryForLocation(saveGameData.CurrentLocationName);
            if (string.IsNullOrEmpty(currentCountryName))
            {
                Logging.LogError("ExplicitOnCompletingCountry: GetShareText: currentCountryName is null");
                return null;
            }

            // Stays null when the country matches no case, so the empty check below covers both
            // unknown countries and unsupported providers.
            string textID = null;
            switch (currentCountryName)
            {
                case "FRA":
                    textID = GetShareTextForFRA(providerType);
                    break;
                case "SPA":
                    textID = GetShareTextForSPA(providerType);
                    break;
                case "MOR":
                    textID = GetShareTextForMOR(providerType);
                    break;
                case "EGY":
                    textID = GetShareTextForEGY(providerType);
                    break;
                case "ITA":
                    textID = GetShareTextForITA(providerType);
                    break;
            }

            // Helpers return an empty string for providers other than Facebook, GooglePlay and
            // Twitter. That case, and an unknown country, give null rather than a lookup of an
            // empty key.
            if (string.IsNullOrEmpty(textID))
            {
                return null;
            }

            // get the text
            var locBehaviour = Belviro.Core.SingletonManager.Get<LocalisationBehaviour>();
            // The key is resolved with no format arguments, so these country texts take no score
            // or name values.
            var shareText = locBehaviour.GetText(textID);


            return shareText;
        }

        /// <summary>
        /// Maps a provider to the France text key. Any other provider, such as GameCenter, gives an
        /// empty string, which GetShareText treats as no text.
        /// </summary>
        private string GetShareTextForFRA(SocialProviderType providerType)
        {
            switch (providerType)
            {
                case SocialProviderType.Facebook:
                    return "Facebook_FranceComplete_Body";
                case SocialProviderType.GooglePlay:
                    return "Google_FranceComplete_Body";
                case SocialProviderType.Twitter:
                    return "Twitter_FranceComplete_Body";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same provider mapping as the France helper, using the Spain keys.
        /// </summary>
        private string GetShareTextForSPA(SocialProviderType providerType)
        {
            switch (providerType)
            {
                case SocialProviderType.Facebook:
                    return "Facebook_SpainComplete_Body";
                case SocialProviderType.GooglePlay:
                    return "Google_SpainComplete_Body";
                case SocialProviderType.Twitter:
                    return "Twitter_SpainComplete_Body";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same provider mapping, using the Morocco keys.
        /// </summary>
        private string GetShareTextForMOR(SocialProviderType providerType)
        {
            switch (providerType)
            {
                case SocialProviderType.Facebook:
                    return "Facebook_MoroccoComplete_Body";
                case SocialProviderType.GooglePlay:
                    return "Google_MoroccoComplete_Body";
                case SocialProviderType.Twitter:
                    return "Twitter_MoroccoComplete_Body";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same provider mapping, using the Egypt keys.
        /// </summary>
        private string GetShareTextForEGY(SocialProviderType providerType)
        {
            switch (providerType)
            {
                case SocialProviderType.Facebook:
                    return "Facebook_EgyptComplete_Body";
                case SocialProviderType.GooglePlay:
                    return "Google_EgyptComplete_Body";
                case SocialProviderType.Twitter:
                    return "Twitter_EgyptComplete_Body";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same provider mapping, using the Italy keys.
        /// </summary>
        private string GetShareTextForITA(SocialProviderType providerType)
        {
            switch (providerType)
            {
                case SocialProviderType.Facebook:
                    return "Facebook_ItalyComplete_Body";
                case SocialProviderType.GooglePlay:
                    return "Google_ItalyComplete_Body";
                case SocialProviderType.Twitter:
                    return "Twitter_ItalyComplete_Body";
                default:
                    return string.Empty;
            }
        }
    }
}
