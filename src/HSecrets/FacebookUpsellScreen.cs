/*
 * Relays the close and Facebook-login clicks of an upsell panel to the MapSocialMediator passed to
 * Initialise; before Initialise, or after OnDestroy clears the reference, clicks do nothing.
 */
namespace HSecrets
{

using Belviro.Localisation;
using UnityEngine;

	public class FacebookUpsellScreen : SocialMediatorBase
	{
		private MapSocialMediator m_controller = null;

		protected override void OnDestroy()
		{
			base.OnDestroy();

			m_controller = null;
		}

		public void Initialise(MapSocialMediator mediator)
		{
			m_controller = mediator;
		}

		public void CloseButtonClicked()
		{
			if (null != m_controller)
			{
				m_controller.CloseSocialRequestScreen();
			}
		}

		public void FacebookLoginClicked()
		{
			if (null != m_controller)
			{
				m_controller.OnFBLoginClicked();
			}
		}
	}
}
