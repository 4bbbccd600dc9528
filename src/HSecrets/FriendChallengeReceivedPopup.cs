/*
 * Fills in the popup for a received friend challenge. The caller sets the title, the sender's
 * picture and name, the location, the challenge text, the energy cost and the game mode through
 * separate setters. Accept, decline and close presses go to the map mediator's button 01, button
 * 02 and close handlers, so Initialise must run before any button handler. Localised text comes
 * from the shared localisation singleton, which is fetched on each call.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Social;
using Belviro.Social.Data;
using System;
using UnityEngine;

namespace HSecrets
{
	public class FriendChallengeReceivedPopup : MonoBehaviour
	{
		#region Serialized Data

		[SerializeField]
		private UILabel m_titleLabel;

		[SerializeField]
		private UITexture m_profileTexture;

		[SerializeField]
		private UILabel m_profileNameLabel;

		[SerializeField]
		private UILabel m_locationLabel;

		[SerializeField]
		private UILabel m_challengeLabel;

		[SerializeField]
		private UILabel m_energyAmountLabel;

		[SerializeField]
		private UISprite m_energyIcon;

		[SerializeField]
		private GameModeIcon[] m_gameModeIcons;

		#endregion // Serialized Data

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

		public void OnAcceptButtonClicked()
		{
			m_mediator.OnPopupButton01Clicked();
		}

		public void OnDeclineButtonClicked()
		{
			m_mediator.OnPopupButton02Clicked();
		}

		public void SetTitleTextLocalised(string textKey)
		{
			SetLocalisedText(m_titleLabel, textKey);
		}

		public void SetProfilePicture(UserProfile userProfile)
		{
			// When no picture is available, or the picture has no texture yet, the texture keeps
			// whatever it showed before.
			UserProfilePic userProfilePic = SingletonManager.Get<SocialManager>().GetProfilePicFor(userProfile);
			if (userProfilePic != null && userProfilePic.ProfilePic != null)
			{
				m_profileTexture.mainTexture = userProfilePic.ProfilePic;
			}
		}

		public void SetProfileNameLabelText(string text)
		{
			m_profileNameLabel.text = text;
		}

		private void SetLocalisedText(UILabel label, string textKey)
		{
			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
			// Replaces the label's text with the localised text for the key.
			label.text = localisationBehaviour.GetText(textKey);
		}

		private void SetLocalisedTextWithSubstitution(UILabel label, string textKey, params object[] substitution)
		{
			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
			// The substitution values fill the placeholders of the localised text.
			// SetChallengeLabelTextLocalisedWithSubstitution passes a single string.
			label.text = localisationBehaviour.GetFormattedText(textKey, substitution);
		}

		public void SetLocationLabelTextLocalised(string textKey)
		{
			SetLocalisedText(m_locationLabel, textKey);
		}

		public void SetChallengeLabelTextLocalisedWithSubstitution(string textKey, string substitution)
		{
			SetLocalisedTextWithSubstitution(m_challengeLabel, textKey, substitution);
		}

		public void SetEnergyAmountLabelText(string text)
		{
			m_energyAmountLabel.text = text;
		}

		/// <summary>
		/// Activates only the icons whose mode matches and hides every other one. With two entries
		/// of which one matches, one is shown and one is hidden. If no entry matches, all icons are
		/// hidden.
		/// </summary>
		public void SetupGameModeIcon(HOSMediator.GameMode gameMode)
		{
			foreach (GameModeIcon icon in m_gameModeIcons)
			{
				if (icon.GameMode == gameMode)
				{
					icon.Icon.gameObject.SetActive(true);
				}
				else
				{
					icon.Icon.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Returns the world-space position of the energy icon's transform at the time of the call.
		/// </summary>
		public Vector3 GetEnergyIconPosition()
		{
			return m_energyIcon.transform.position;
		}

		#endregion // Public Methods

		#region Classes - GameModeIcon

		/// <summary>
		/// One inspector-set pairing of a game mode with the sprite shown for it. SetupGameModeIcon
		/// toggles these pairings.
		/// </summary>
		[Serializable]
		public class GameModeIcon
		{
			public HOSMediator.GameMode GameMode;
			public UISprite Icon;
		}

		#endregion // Classes - GameModeIcon
	}
}
