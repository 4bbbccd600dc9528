/*
 * Abstract base for Facebook providers, declaring login state, user identity, request and share
 * operations for subclasses to implement. It owns a profile dictionary that subclasses fill and
 * Logout clears. Its protected helpers raise the user-info, profile and request events only when
 * they have subscribers.
 */
using System.Collections.Generic;

using Belviro.Social.Common;

namespace Belviro.Social.Facebook
{
	public abstract class FacebookProviderBase : ProviderBase, ISocialProvider, ISocialShareProvider
	{
		public event OnUserInfoUpdatedHandler OnUserInfoUpdated;
		public event OnProfilesUpdatedHandler OnProfilesUpdated;
		public event FacebookManager.OnFacebookRequestsReceivedHandler OnRequestsReceived;

		public abstract bool IsInitialised { get; protected set; }
		
		public abstract bool IsLoggedIn { get; }
		
		public abstract string UserId { get; }
		public abstract string Username { get; protected set; }

		/// <summary>
		/// Handed by reference to OnProfilesUpdated subscribers, so anyone holding it sees later
		/// changes, including the clear on Logout.
		/// </summary>
		protected readonly Dictionary<string, UserInfo> m_profileInfo = new Dictionary<string, UserInfo>();

		public abstract void Login(SocialProviderDelegate callback);
		/// <summary>
		/// Subclasses overriding Logout must call this base version, or cached profiles survive a
		/// logout.
		/// </summary>
		public virtual void Logout() 
		{
			m_profileInfo.Clear();
		}

		public abstract bool RefreshInfo(SocialProviderDelegate callback);

		public abstract void CheckForRequests();

		public abstract bool GetProfilePicFor(string userId, PictureDownloadedDelegate callback);

		public abstract bool SendRequest(string[] to, string message, RequestFilters filters, string[] excludeIds, int? maxRecipients, string data, string title, OnRequestsSentHandler callback);
		public abstract void AcceptRequests(List<FacebookRequest> requests);
		public abstract void AcceptAllRequests();

		public abstract bool PostShare(string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback);
		public abstract bool PostShare(string[] userIds, string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback);

		protected void FireOnUserInfoUpdated(UserInfo userInfo, bool picOnly)
		{
			if (OnUserInfoUpdated != null)
			{
				OnUserInfoUpdated(userInfo, picOnly);
			}
		}
		
		/// <summary>
		/// Takes no argument because it publishes the shared m_profileInfo dictionary itself.
		/// </summary>
		protected void FireOnProfilesUpdated()
		{
			if (OnProfilesUpdated != null)
			{
				OnProfilesUpdated(m_profileInfo);
			}
		}
		
		protected void FireOnRequestsReceived(List<FacebookRequest> requests)
		{
			if (OnRequestsReceived != null)
			{
				OnRequestsReceived(requests);
			}
		}
	}
}
