/*
 * Specializes the social provider manager for a Facebook provider, adding app requests and share
 * posts. Initialise lets the base set up first, then subscribes to the provider's incoming-request
 * event. Request, accept and share calls are forwarded to the provider when one exists. Incoming
 * requests go to OnRequestsReceived subscribers; when there are none, all requests are accepted on
 * the next frame instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Belviro.Core;
using Belviro.Social.Common;

namespace Belviro.Social.Facebook
{
	public class FacebookManager : SocialProviderManagerBase<FacebookProviderBase>, ISocialShareProvider
	{
		public delegate void OnFacebookRequestsReceivedHandler(List<FacebookRequest> requests);

		public event OnFacebookRequestsReceivedHandler OnRequestsReceived;

		/// <summary>
		/// The base class stores the last login outcome under this PlayerPrefs key, so changing it
		/// discards the saved state from earlier sessions.
		/// </summary>
		public override string PlayerPrefsAuthenticationKey { get { return "FacebookHasAuthenticated"; } }
		public override string ProviderName { get { return "FacebookManager"; } }

		public FacebookManager()
		{
		}

        protected override void Initialise()
		{
            base.Initialise();

            // Checked after base.Initialise; with no provider, incoming requests are never relayed
            // to this manager's subscribers.
            if (Provider == null)
			{
				Logging.LogError("FacebookManager: Failed to find a FB provider");
				return;
			}

			Provider.OnRequestsReceived += m_provider_OnRequestsReceived;
		}

		public bool SendRequest(string[] to, string message, RequestFilters filters, string[] excludeIds, int? maxRecipients, string data, string title, OnRequestsSentHandler callback)
		{
			if (Provider != null)
			{
				return Provider.SendRequest(to, message, filters, excludeIds, maxRecipients, data, title, callback);
			}
			
			return false;
		}

		public void AcceptRequests(List<FacebookRequest> requests)
		{
			if (Provider != null)
			{
				Provider.AcceptRequests(requests);
			}
		}

		public void AcceptAllRequests()
		{
			if (Provider != null)
			{
				Provider.AcceptAllRequests();
			}
		}

		public void CheckForRequests()
		{
			if (Provider != null)
			{
				Provider.CheckForRequests();
			}
		}

		public bool PostShare(string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback)
		{
			if (Provider != null)
			{
				return Provider.PostShare(message, photoUrl, localImageDataPath, reference, properties, callback);
			}

			return true;
		}

		public bool PostShare(string[] userIds, string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback)
		{
			if (Provider != null)
			{
				return Provider.PostShare(userIds, message, photoUrl, localImageDataPath, reference, properties, callback);
			}

			return true;
		}

		private void m_provider_OnRequestsReceived(List<FacebookRequest> requests)
		{
		    // When no handler received the requests, a coroutine accepts all of them on the next
		    // frame, outside the provider's event call.
		    if ( !FireOnRequestsReceived(requests) )
		    {
                StartCoroutine(DeleteFacebookRequestsCoroutine());
		    }
		}

		/// <summary>
		/// Returns true only when at least one subscriber existed, which tells the caller someone
		/// else is handling the requests.
		/// </summary>
		protected bool FireOnRequestsReceived(List<FacebookRequest> requests)
		{
            if (OnRequestsReceived != null)
            {
                OnRequestsReceived(requests);
                return true;
            }
		    return false;
		}

		private IEnumerator DeleteFacebookRequestsCoroutine()
		{
			yield return null;
			AcceptAllRequests();
		}

	}
}
