/*
 * Shows a prompt to connect a social network for friend challenges and forwards its button presses
 * to the map mediator. Initialise must run before any button handler, because each handler
 * dereferences the stored mediator. After a connect attempt, the popup closes through the same
 * path as the close button, but only if login succeeded.
 */
using Belviro.Social;
using UnityEngine;

namespace HSecrets
{
	public class FriendChallengeConnectPopup : SocialMediatorBase
	{
		#region Fields

		private MapMediator m_mediator;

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

		public void SocialHelperConnectCallback(bool result)
		{
			// The callback's result flag is ignored and the login state is queried again, so the
			// popup stays open when the user cancels or the connection fails.
			if (SocialHelper.IsLoggedIntoASocialNetwork())
			{
				OnCloseButtonClicked();
			}
		}

		public void OnConnectButtonClicked()
		{
			m_mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
			// The source string is a fixed prefix with the current location name appended.
			// SocialHelperConnectCallback receives the outcome.
			SocialHelper.ShowSocialConnectionPopup("FrCh" + LocationHelper.GetCurrentLocationName(), string.Empty, SocialHelperConnectCallback);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			m_mediator = null;
		}

		#endregion // Public Methods
	}
}
