/*
 * Configures the shared score provider manager for GameCircle by supplying its player-prefs
 * authentication key and provider name; a small class pairs a user id with a picture URL.
 */
using UnityEngine;

namespace Belviro.Social.GameCircle
{
	public class AmazonGameCircleManager : Common.SocialScoreProviderManagerBase<Common.SocialScoreProviderBase>
	{
		public AmazonGameCircleManager() { }

		public override string PlayerPrefsAuthenticationKey
		{
			get { return "GameCircleHasAuthenticated"; }
		}

		public override string ProviderName
		{
			get { return "AmazonGameCircleManager"; }
		}
	}

    public class GetProfilePicCoroutineParameters
    {
        public string UserId;
        public string ProfilePicUrl;
    }
}
