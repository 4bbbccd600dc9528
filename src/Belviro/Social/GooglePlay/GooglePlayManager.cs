/*
 * Exposes the Google Play provider through the shared score-provider manager base and the social
 * and share interfaces. It supplies the manager's names and forwards both PostShare overloads to
 * Provider.
 */
using UnityEngine;

namespace Belviro.Social.GooglePlay
{
	public class GooglePlayManager : 
		Belviro.Social.Common.SocialScoreProviderManagerBase<GoogleGooglePlayProvider>,
		Belviro.Social.Common.ISocialProvider,
		Belviro.Social.Common.ISocialShareProvider
	{
		#region constructor

		public GooglePlayManager(){}
		
		#endregion

		#region ISocialProviderManager implementation

		public override string PlayerPrefsAuthenticationKey 
		{
			get { return "GooglePlayHasAuthenticated"; }
		}

		public override string ProviderName 
		{
			get { return "GooglePlayManager"; }
		}
		
		/// <summary>
		/// Returns false without calling anything when no Provider is set; otherwise it returns the
		/// provider's own result.
		/// </summary>
		public bool PostShare (string message, string photoUrl, string localImageDataPath, string reference, System.Collections.Generic.Dictionary<string, string[]> properties, Belviro.Social.Common.OnSharePostedHandler callback)
		{
			return (Provider != null) && Provider.PostShare(message, photoUrl, localImageDataPath, reference, properties, callback);
		}
		
		public bool PostShare (string[] userIds, string message, string photoUrl, string localImageDataPath, string reference, System.Collections.Generic.Dictionary<string, string[]> properties, Belviro.Social.Common.OnSharePostedHandler callback)
		{
			return (Provider != null) && Provider.PostShare(userIds, message, photoUrl, localImageDataPath, reference, properties, callback);		
		}
		
		#endregion
	}
}
