/*
 * Confirmation dialog shown before a post goes out. InitialiseShare and InitialisePost fill the
 * title, a provider-specific warning and the text to be shared, and they store the callback.
 * InitialiseWait shows a connecting message with the OK button hidden. OnOkButton reports true and
 * switches to the connecting message, and OnCloseButton reports false. The stored callback is kept
 * after each call.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Social.Common;
using UnityEngine;

namespace HSecrets
{
	public class SocialShareConfirmDialog : MonoBehaviour
	{
		public delegate void SocialShareConfirmDialogHandler(bool shouldShare);
		
		[SerializeField] private UILabel m_confirmTitleLabel;
		[SerializeField] private UILabel m_confirmMessageLabel;
		[SerializeField] private UILabel m_shareTextLabel;
		[SerializeField] private GameObject m_okButton;
		
		private SocialShareConfirmDialogHandler m_callback;

		public void InitialiseShare(SocialProviderType providerType, string shareText, SocialShareConfirmDialogHandler closeCallback)
		{
			this.m_callback = closeCallback;
			
			// Filled before the provider check, so even an unknown provider leaves the share text
			// shown when the callback reports false.
			if (this.m_shareTextLabel != null) { this.m_shareTextLabel.text = shareText; }
			
			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
			
			if (this.m_confirmTitleLabel != null) { this.m_confirmTitleLabel.text = localisationBehaviour.GetText("GUI_ShareOption"); }
			string providerName = null;
			switch (providerType)
			{
				case SocialProviderType.Facebook: providerName = localisationBehaviour.GetText("GUI_SocialNetwork_Facebook"); break;
				case SocialProviderType.GooglePlay: providerName = localisationBehaviour.GetText("GUI_SocialNetwork_GooglePlus"); break;
				case SocialProviderType.Twitter: providerName = localisationBehaviour.GetText("GUI_SocialNetwork_Twitter"); break;
			}
			// An unknown provider, or an empty localised name, reports false at once and leaves
			// the message label unchanged. m_callback stays set, so later button presses call it
			// again.
			if (string.IsNullOrEmpty(providerName))
			{
				if (closeCallback != null) { closeCallback(false); }
				return;
			}
			if (this.m_confirmMessageLabel != null) { this.m_confirmMessageLabel.text = localisationBehaviour.GetFormattedText("GUI_ShareWarn_Body", providerName); }
		}

		public void InitialisePost(string[] names, SocialProviderType providerType, string shareText, SocialShareConfirmDialogHandler closeCallback)
		{
			this.m_callback = closeCallback;
			
			if (this.m_shareTextLabel != null) { this.m_shareTextLabel.text = shareText; }

			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
			
			if (this.m_confirmTitleLabel != null) { this.m_confirmTitleLabel.text = localisationBehaviour.GetText("GUI_ShareOption"); }
			string providerName = null;
			string confirmString = null;
			switch (providerType)
			{
				case SocialProviderType.Facebook: providerName = localisationBehaviour.GetText("GUI_SocialNetwork_Facebook"); break;
				case SocialProviderType.GooglePlay: providerName = localisationBehaviour.GetText("GUI_SocialNetwork_GooglePlus"); break;
				// Twitter gets its own direct-message warning instead of the generic text
				// formatted with the provider name.
				case SocialProviderType.Twitter: providerName = localisationBehaviour.GetText("GUI_SocialNetwork_Twitter"); confirmString = localisationBehaviour.GetText("GUI_DMShareWarn_Body"); break;
			}
			// For Twitter, confirmString is already set, so this block is skipped. For Facebook,
			// confirmString is null, and the localised "GUI_SocialNetwork_Facebook" text fills
			// "GUI_ShareWarn_Body".
			if (string.IsNullOrEmpty(confirmString))
			{
				if (string.IsNullOrEmpty(providerName))
				{
					// Reached only for providers outside the three cases, or when the name lookup
					// returns empty.
					if (closeCallback != null) { closeCallback(false); }
					return;
				}
				confirmString = localisationBehaviour.GetFormattedText("GUI_ShareWarn_Body", providerName);
			}
			if (this.m_confirmMessageLabel != null) { this.m_confirmMessageLabel.text = confirmString; }
		}

		/// <summary>
		/// Leaves m_callback as any earlier Initialise call set it, and ignores providerType.
		/// </summary>
		public void InitialiseWait(SocialProviderType providerType)
		{
			if (this.m_okButton != null) { this.m_okButton.SetActive(false); }

			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
			
			if (this.m_confirmTitleLabel != null) { this.m_confirmTitleLabel.text = localisationBehaviour.GetText("GUI_ShareOption"); }
			if (this.m_confirmMessageLabel != null) { this.m_confirmMessageLabel.text = localisationBehaviour.GetText("GUI_ConnectingWithStore"); }
			if (this.m_shareTextLabel != null) { this.m_shareTextLabel.text = string.Empty; }
		}

		public void OnOkButton()
		{
			// The OK button is hidden before the callback runs, so it cannot be pressed again
			// while connecting.
			if (this.m_okButton != null) { this.m_okButton.SetActive(false); }

			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
			if (this.m_confirmMessageLabel != null) { this.m_confirmMessageLabel.text = localisationBehaviour.GetText("GUI_ConnectingWithStore"); }
			if (this.m_callback != null) { this.m_callback(true); }
		}

		/// <summary>
		/// Reports false without changing any label and without clearing the callback.
		/// </summary>
		public void OnCloseButton()
		{
			if (this.m_callback != null) { this.m_callback(false); }
		}
	}
}
