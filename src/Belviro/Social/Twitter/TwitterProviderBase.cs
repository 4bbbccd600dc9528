using System.Collections.Generic;

using Belviro.Social.Common;

namespace Belviro.Social.Twitter
{
	/// <summary>
	/// Base for Twitter providers: a social provider that can also post shares (tweets, or direct
	/// messages when recipients are given).
	/// </summary>
	public abstract class TwitterProviderBase : SocialProviderBase, ISocialShareProvider
	{
		protected TwitterProviderBase()
		{
		}

		#region ISocialShareProvider implementation

		public abstract bool PostShare(string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback);
		public abstract bool PostShare(string[] userIds, string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback);

		#endregion
	}
}
