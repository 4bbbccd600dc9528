/*
 * Shows the popup for an unlocked border point: a message, the skip cost, a count of friends
 * helping against friends needed, and an optional social share. Initialise stores the map mediator
 * and decides whether the share widget stays visible. The numbered buttons and the close button
 * forward to the mediator.
 */
using HSecrets.Shop;
using Belviro;
using Belviro.Core;
using Belviro.Social;
using System;
using UnityEngine;

namespace HSecrets
{
	public class MapUnlockedBorderPointPopup : MonoBehaviour
	{
		#region Serialized Data

		[SerializeField]
		private UILabel m_messageLabel;

		[SerializeField]
		private UILabel m_friendNumLabel;

		[SerializeField]
		private UILabel m_skipAmountLabel;

		[SerializeField]
		private SimpleSharePostToSocial m_socialShare;

		#endregion // Serialized Data

		#region Fields

		private MapMediator m_mediator;

		#endregion // Fields

		#region Public Methods

		public void Initialise(MapMediator mediator)
		{
			m_mediator = mediator;

			if (m_socialShare != null)
			{
				// Starts as true, so every path that skips the share set-up below hides the
				// widget, such as missing save data or an empty location name.
				bool disableSocialShare = true;
				SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;

				if (saveGame != null && !string.IsNullOrEmpty(saveGame.CurrentLocationName))
				{
					// A null or empty code also leaves the share widget hidden.
					string code = MapMediator.GetCountryForLocation(saveGame.CurrentLocationName);
					// Do NOT show the social share when the current location's country is ENG.
					if (!string.IsNullOrEmpty(code) && code.CompareTo("ENG") != 0)
					{
						disableSocialShare = false;
						// The callback hides the share widget when the share component invokes it,
						// checking the reference again in case the widget has been destroyed.
						m_socialShare.Initialise(new ExplicitOnCompletingCountry(), () =>
						{
							if (m_socialShare != null)
							{
								m_socialShare.gameObject.SetActive(false);
							}
						});
					}
				}

				if (disableSocialShare)
				{
					m_socialShare.gameObject.SetActive(false);
				}
			}
		}

		public void UpdateFriendLabel()
		{
			if (m_friendNumLabel != null)
			{
				// Show the current number of friends helping and needed rather than the values stored in the save file,
				// as the number of friends needed may have changed since they were saved.
				int numberOfFriendsHelping = BorderPointHelper.GetNumberOfFriendsHelpingAtBorder();
				int numberOfFriendsNeeded = BorderPointHelper.GetNumberOfFriendsNeededAtBorder();

				// For example, 2 friends helping and 5 needed shows "2/5".
				m_friendNumLabel.text = string.Format("{0}/{1}", numberOfFriendsHelping, numberOfFriendsNeeded);
			}
		}

		public void SetMessageText(string text)
		{
			m_messageLabel.text = text;
		}

		public void SetSkipAmountText(string text)
		{
			m_skipAmountLabel.text = text;
		}

		/// <summary>
		/// Each button handler needs Initialise to have stored the mediator first.
		/// </summary>
		public void OnCloseButtonClicked()
		{
			m_mediator.OnPopupCloseButtonClicked();
		}

		public void OnPopupButton01Clicked()
		{
			m_mediator.OnPopupButton01Clicked();
		}

		public void OnPopupButton02Clicked()
		{
			m_mediator.OnPopupButton02Clicked();
		}

		public void OnPopupButton03Clicked()
		{
			m_mediator.OnPopupButton03Clicked();
		}
		#endregion // Public Methods
	}
}
