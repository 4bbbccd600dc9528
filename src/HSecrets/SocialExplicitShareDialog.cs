/*
 * Shows a title and a message taken from an explicit share source, with SimpleSharePostToSocial
 * buttons for the sharing itself. Initialise hands the same source to the buttons and sets
 * OnCloseButton as their close callback. The dialog's own callback therefore fires either when the
 * user closes it or after every share button has been hidden, and it is cleared after the first
 * call.
 */
using Belviro.Social.Common;
using UnityEngine;

namespace HSecrets
{
	public class SocialExplicitShareDialog : MonoBehaviour
	{
		[SerializeField] private UILabel m_titleLabel;
		[SerializeField] private UILabel m_messageLabel;
		[SerializeField] private SimpleSharePostToSocial m_simpleSharePostToSocial;
		
		public delegate void SocialExplicitShareDialogHandler();

		private SocialExplicitShareDialogHandler m_closeCallback;
		private IExplicitSharePostToSocial m_explicitShare;

		private void OnDestroy()
		{
			this.m_closeCallback = null;
			this.m_simpleSharePostToSocial = null;
		}

		public void Initialise(IExplicitSharePostToSocial explicitSharePostToSocial, SocialExplicitShareDialogHandler closeCallback)
		{
			this.m_closeCallback = closeCallback;
			this.m_explicitShare = explicitSharePostToSocial;

			if (this.m_simpleSharePostToSocial != null)
			{
				// Without a serialized share component, only the labels are filled and the close
				// button remains the only way to fire the callback.
				this.m_simpleSharePostToSocial.Initialise(explicitSharePostToSocial, delegate { this.OnCloseButton(); });
			}
			
			// Runs after m_explicitShare is stored, because UpdateUI returns early while it is
			// null.
			this.UpdateUI();
		}

		public void OnCloseButton()
		{
			if (this.m_closeCallback != null)
			{
				this.m_closeCallback();
				// Clearing it makes a second close, whether from the button or from the share
				// component, do nothing.
				this.m_closeCallback = null;
			}
		}

		private void UpdateUI()
		{
			if (this.m_explicitShare == null)
			{
				return;
			}
			
			if (this.m_titleLabel != null) { this.m_titleLabel.text = this.m_explicitShare.TitleText; }
			if (this.m_messageLabel != null) { this.m_messageLabel.text = this.m_explicitShare.MessageText; }
		}
	}
}
