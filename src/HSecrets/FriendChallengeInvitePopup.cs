/*
 * Shows a prompt to invite friends to challenges and forwards close and invite presses to the map
 * mediator set by Initialise. A flag blocks a second invite popup until the social helper's
 * callback reports that the first one has finished.
 */
using Belviro;
using Belviro.Social;
using UnityEngine;
namespace HSecrets
{
	public class FriendChallengeInvitePopup : SocialMediatorBase
	{
		#region Fields

		private MapMediator m_mediator;
		private bool m_inviteFriendsClicked;

		#endregion // Fields

		#region Public Methods

		public void Initialise(MapMediator mediator)
		{
			m_mediator = mediator;
		}

		public void OnCloseButtonClicked()
		{
			m_mediator.OnPopupCloseButtonClicked();
		}

		public void SocialHelperInviteFriendsCallback(bool result)
		{
			// Clears the guard whatever the result, so the invite button works again once the
			// invite popup has closed.
			m_inviteFriendsClicked = false;
		}

		public void OnInviteButtonClicked()
		{
			m_mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
			if (m_inviteFriendsClicked)
			{
				Logging.Log("FriendChallengeInvitePopup: OnInviteButtonClicked: m_inviteFriendsClicked = true");
				return;
			}
			// Set before the invite popup is shown, so repeated taps while it is open only log and
			// return.
			m_inviteFriendsClicked = true;
			SocialHelper.ShowSocialInviteFriendsPopup(string.Format("FriendChallengeConnect( {0} )", LocationHelper.GetCurrentLocationName()), string.Empty, SocialHelperInviteFriendsCallback);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			m_mediator = null;
		}

		#endregion // Public Methods
	}
}
