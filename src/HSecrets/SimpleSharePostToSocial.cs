/*
 * Drives a set of share buttons, one per provider. Initialise takes a content source and a close
 * callback, and shows each button only when its provider manager reports that it is initialised. A
 * press goes through ShareTo, which fetches the provider's text, picks the provider's options and
 * hands everything to SocialManager.SharePostTo. Whether posting finishes through the callback or
 * never starts, the OnAfterSharePost coroutine sends a success or failure event and hides the
 * button of a provider that succeeded. It calls the close callback once no button is still active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Social;
using Belviro.Social.Common;
using Belviro.Social.Facebook;
using Belviro.Social.GooglePlay;
using Belviro.Social.Twitter;
using UnityEngine;

namespace HSecrets
{
	/// <summary>
	/// Carries the provider and the result into the coroutine, which receives them as a single
	/// object argument when it is started by name.
	/// </summary>
	public class HideShareButtonParams
	{
		public bool Result;
		public SocialProviderType ProviderType;
	}

	public class StaticImageDetails
	{
		public string Context { get; set; }
		public string ShortUrl { get; set; }
	}

	public class SimpleSharePostToSocial : MonoBehaviour
	{
		public delegate void SocialSimpleShareDialogHandler();
		
		[SerializeField] private GameObject m_facebookButton;
		[SerializeField] private GameObject m_googlePlusButton;
		[SerializeField] private GameObject m_twitterButton;

		/// <summary>
		/// Set at the start of ShareTo. It is cleared only when the text lookup fails or at the end
		/// of OnAfterSharePost, so presses while a post is pending are ignored.
		/// </summary>
		private bool m_isSharing = false;
		private ISimpleSharePostToSocial m_simpleSharePostToSocial;
		private SocialSimpleShareDialogHandler m_closeCallback;

		
		private void OnDestroy()
		{
			this.m_closeCallback = null;
			this.m_simpleSharePostToSocial = null;
		}

		public void ShareToFacebook()
		{
			this.ShareTo(SocialProviderType.Facebook);
		}

		public void ShareToTwitter()
		{
			this.ShareTo(SocialProviderType.Twitter);
		}

		public void ShareToGooglePlus()
		{
			this.ShareTo(SocialProviderType.GooglePlay);
		}

		/// <summary>
		/// Uses the source's screenshot id, so the capture is stored under the same id that ShareTo
		/// later passes to SharePostTo.
		/// </summary>
		public void TakeScreenShotNow()
		{
			if (this.m_simpleSharePostToSocial != null)
			{
				Logging.Log("SimpleSharePostToSocialBase: TakeScreenShotNow");
				SingletonManager.Get<SocialManager>().TakeScreenshotForPosting(this.m_simpleSharePostToSocial.ScreenshotUniqueIdentifier);
			}
			else
			{
				Logging.LogError("SimpleSharePostToSocialBase: m_simpleSharePostToSocial == null");
			}
		}

		/// <summary>
		/// Must be called before any button works, because ShareTo ignores presses while the source
		/// is null. Button references that are null are skipped.
		/// </summary>
		public void Initialise(ISimpleSharePostToSocial simpleSharePostToSocial, SocialSimpleShareDialogHandler closeCallback)
		{
			this.m_simpleSharePostToSocial = simpleSharePostToSocial;
			this.m_closeCallback = closeCallback;
			
			if (SingletonManager.Get<FacebookManager>().IsInitialised)
			{
				if (this.m_facebookButton != null) { m_facebookButton.SetActive(true); }
			}
			else
			{
				if (this.m_facebookButton != null) { this.m_facebookButton.SetActive(false); }
			}
			
			if (SingletonManager.Get<GooglePlayManager>().IsInitialised)
			{
				if (this.m_googlePlusButton != null) { this.m_googlePlusButton.SetActive(true); }
			}
			else
			{
				if (this.m_googlePlusButton != null) { this.m_googlePlusButton.SetActive(false); }
			}
			
			if (SingletonManager.Get<RSTwitterManager>().IsInitialised)
			{
				if (this.m_twitterButton != null) { this.m_twitterButton.SetActive(true); }
			}
			else
			{
				if (this.m_twitterButton != null) { this.m_twitterButton.SetActive(false); }
			}
		}

		private void ShareTo(SocialProviderType providerType)
		{
			Logging.Log("SimpleSharePostToSocialBase: ShareTo: " + providerType);
			if (m_simpleSharePostToSocial == null)
			{
				Logging.LogError("SimpleSharePostToSocialBase: Not initialised. Ignoring.");
				return;
			}
			if (this.m_isSharing)
			{
				Logging.LogError("SimpleSharePostToSocialBase: Already sharing. Ignoring.");
				return;
			}
			this.m_isSharing = true;
			
			string messageText = this.m_simpleSharePostToSocial.GetShareText(providerType);
			if (string.IsNullOrEmpty(messageText))
			{
				Logging.LogError("SimpleSharePostToSocialBase: Failed to get message text. Ignoring.");
				this.m_isSharing = false;
				return;
			}
			SendGameEvent(ShareGameEvent.ShareButtonPressed);
			
			// Facebook and any other provider keep the forced confirm dialog. Twitter turns it off
			// and asks for the shortened-to-absolute URL, and GooglePlay only turns confirmation
			// off.
			bool shouldForceConfirmDialog = true;
			bool shouldUseShortenedToAbsoluteUrl = false;
			switch (providerType)
			{
				case SocialProviderType.Twitter:
				{
					shouldForceConfirmDialog = false;
					shouldUseShortenedToAbsoluteUrl = true;
					break;
				}
				case SocialProviderType.GooglePlay:
				{
					shouldForceConfirmDialog = false;
					break;
				}
			}

			// Result stays false unless the completion callback sets it, so a post that never
			// starts is reported as failed.
			HideShareButtonParams parameters = new HideShareButtonParams();
			parameters.ProviderType = providerType;

			OnSocialPostShareCompletedHandler callback = delegate(bool result)
			{
				parameters.Result = result;
				StartCoroutine("OnAfterSharePost", parameters);
			};
			
			bool postingStarted = SingletonManager.Get<SocialManager>().SharePostTo(providerType, messageText, this.m_simpleSharePostToSocial.ShouldAttachScreenShot, this.m_simpleSharePostToSocial.ScreenshotUniqueIdentifier, 
				shouldUseShortenedToAbsoluteUrl,
				this.m_simpleSharePostToSocial.ImageUrl, this.m_simpleSharePostToSocial.ImageData, this.m_simpleSharePostToSocial.LoginContext, shouldForceConfirmDialog, null, callback);
			
			// Without this call, a post that fails to start would leave m_isSharing true and lock
			// out every later press. Running the coroutine with Result false sends ShareFailed and
			// clears the flag.
			if (!postingStarted)
			{
				StartCoroutine("OnAfterSharePost", parameters);
			}
		}

		private IEnumerator OnAfterSharePost(object hideShareButtonParamsObject)
		{
			HideShareButtonParams hideShareButtonParams = (HideShareButtonParams)hideShareButtonParamsObject;
			
			// For example, a Facebook success hides the Facebook button. If the Google and Twitter
			// buttons are already inactive, the close callback then fires below.
			if (hideShareButtonParams.Result)
			{
				SendGameEvent(ShareGameEvent.ShareSucceeded);
				
				switch (hideShareButtonParams.ProviderType)
				{
					case SocialProviderType.Facebook:
						if (this.m_facebookButton != null) { this.m_facebookButton.SetActive(false); }
						break;
					case SocialProviderType.GooglePlay:
						if (this.m_googlePlusButton != null) { this.m_googlePlusButton.SetActive(false); }
						break;
					case SocialProviderType.Twitter:
						if (this.m_twitterButton != null) { this.m_twitterButton.SetActive(false); }
						break;
				}
			}
			else
			{
				SendGameEvent(ShareGameEvent.ShareFailed);
			}

			// activeInHierarchy also takes the parents into account, so a button under an inactive
			// parent counts as finished.
			bool isFinishedSharing = true;
			if (this.m_facebookButton != null && this.m_facebookButton.activeInHierarchy) { isFinishedSharing = false; }
			if (this.m_googlePlusButton != null && this.m_googlePlusButton.activeInHierarchy) { isFinishedSharing = false; }
			if (this.m_twitterButton != null && this.m_twitterButton.activeInHierarchy) { isFinishedSharing = false; }
			if (isFinishedSharing && this.m_closeCallback != null)
			{
				this.m_closeCallback();
				// Cleared after the call, so the close callback fires at most once per Initialise.
				this.m_closeCallback = null;
			}
			this.m_isSharing = false;
			// All of the work runs before this first yield, so it happens as soon as
			// StartCoroutine is called.
			yield return null;
		}

		/// <summary>
		/// When the router is not ready, an assert fires and no event is sent. Exceptions raised
		/// while routing are logged and swallowed, so the share flow carries on.
		/// </summary>
		public void SendGameEvent(Enum eventType)
		{
			try
			{
				if (SingletonManager.IsReady<GameEventRouter>())
				{
					SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
				}
				else
				{
					DebugUtils.Assert(false, string.Format("SimpleSharePostToSocialBase: SendGameEvent: Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
				}
			}
			catch (Exception ex)
			{
				Logging.LogError("SimpleSharePostToSocialBase: SendGameEvent: exception: " + ex);
			}
		}
	}
}
