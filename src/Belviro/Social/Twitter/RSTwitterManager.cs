using System.Collections.Generic;

using Belviro.Social.Common;

namespace Belviro.Social.Twitter
{
	/// <summary>
	/// Twitter manager: the common login handling over the first TwitterProviderBase found, plus
	/// sharing. With no provider, both share overloads return false without calling anything.
	/// </summary>
	public class RSTwitterManager : SocialProviderManagerBase<TwitterProviderBase>, ISocialShareProvider
	{
		public RSTwitterManager()
		{
		}

		/// <summary>
		/// Name of the PlayerPrefs key the base manager uses to remember an earlier authentication.
		/// </summary>
		public override string PlayerPrefsAuthenticationKey
		{
			get { return "TwitterHasAuthenticated"; }
		}

		public override string ProviderName
		{
			get { return "RSTwitterManager"; }
		}

		public bool PostShare(string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback)
		{
			return (Provider != null) && Provider.PostShare(message, photoUrl, localImageDataPath, reference, properties, callback);
		}

		public bool PostShare(string[] userIds, string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback)
		{
			return (Provider != null) && Provider.PostShare(userIds, message, photoUrl, localImageDataPath, reference, properties, callback);
		}
	}
}
