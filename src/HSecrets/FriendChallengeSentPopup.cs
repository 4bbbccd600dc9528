/*
 * Fills in the confirmation popup shown after a friend challenge is sent, and works with the
 * hidden-object mediator rather than the map one. The caller sets the recipient's picture and
 * name, the location, the challenge text and the game mode icon through separate setters. The OK
 * button goes to the mediator's close handler, so Initialise must run first. Localised text is
 * read from the shared localisation singleton on each call.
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
	public class FriendChallengeSentPopup : MonoBehaviour
	{
		#region Serialized Data

		[SerializeField]
		private UITexture m_profileTexture;

		[SerializeField]
		private UILabel m_profileNameLabel;

		[SerializeField]
		private UILabel m_locationLabel;

		[SerializeField]
		private UILabel m_challengeLabel;

		[SerializeField]
		private GameModeIcon[] m_gameModeIcons;

		#endregion // Serialized Data

		#region Fields

		private HOSMediator m_mediator;

		#endregion // Fields

		#region Public Methods

		public void Initialise(HOSMediator mediator)
		{
			m_mediator = mediator;
		}

		public void OnOKButtonClicked()
		{
			m_mediator.OnPopupCloseButtonClicked();
		}

		public void SetProfilePicture(UserProfile userProfile)
		{
			// A missing profile picture or texture leaves the current texture in place.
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
			// Used only for the challenge label. Its single substitution string fills the
			// localised text's placeholder.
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

		/// <summary>
		/// Enables only the entries whose mode equals the given mode and disables the rest, so a
		/// mode with no matching entry hides every icon.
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

		#endregion // Public Methods

		#region Classes - GameModeIcon

		/// <summary>
		/// Inspector pairing of a game mode with its sprite. SetupGameModeIcon toggles these
		/// pairings.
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
