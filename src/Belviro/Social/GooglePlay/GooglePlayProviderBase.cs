using System.Collections.Generic;

using Belviro.Social.Common;

namespace Belviro.Social.GooglePlay
{
	/// <summary>
	/// Base for Google Play providers: a score provider (achievements and leaderboards) that can
	/// also post shares.
	/// </summary>
	public abstract class GooglePlayProviderBase : SocialScoreProviderBase, ISocialShareProvider
	{
		protected GooglePlayProviderBase()
		{
		}

		#region ISocialShareProvider implementation

		public abstract bool PostShare(string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback);
		public abstract bool PostShare(string[] userIds, string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback);

		#endregion
	}
}
