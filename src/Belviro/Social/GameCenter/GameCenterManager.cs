/*
 * Score provider manager that only overrides two string properties, the PlayerPrefs authentication
 * key and the provider name, both returning constants.
 */
using Belviro.Social.Common;

namespace Belviro.Social.GameCenter
{
    public class GameCenterManager : SocialScoreProviderManagerBase<SocialScoreProviderBase>
    {
        public override string PlayerPrefsAuthenticationKey
        {
            get { return "GameCenterHasAuthenticated"; }
        }

        public override string ProviderName
        {
            get { return "GameCenterManager"; }
        }
    }
}
