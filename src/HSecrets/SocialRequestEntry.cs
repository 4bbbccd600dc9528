/*
 * Fills one row of the social request list from a SocialRequest. Initialise stores the owning
 * screen and request, then sets the message, button label, background colours and sender picture
 * in that order. It marks the row initialised only when both the request and its sender are
 * present. The message is picked by request type, and for border-crossing types also by the
 * Context code, then formatted with the sender name or a fallback. AcceptRequest hands the stored
 * request back to the owning SocialRequestsScreen.
 */
namespace HSecrets
{

using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Localisation;
using Belviro.Social;
using Belviro.Social.Data;
using UnityEngine;

	public class SocialRequestEntry : MonoBehaviour
	{
		[SerializeField]
		private UITexture m_profilePic = null;

		[SerializeField]
		private UILabel m_messageLabel = null;

		[SerializeField]
		private UILabel m_buttonLabel = null;

		[SerializeField]
		private UISprite m_backgroundSprite = null;

		[SerializeField]
		private UISprite m_backgroundFrameSprite = null;

		/// <summary>
		/// Used for every type without its own tint; the two colours below cover character
		/// challenges and both friend challenge types.
		/// </summary>
		[SerializeField]
		private Color m_normalMessageColor = Color.white;

		[SerializeField]
		private Color m_friendChallengeMessageBackgroundColor = Color.white;

		[SerializeField]
		private Color m_characterChallengeBackgroundColor = Color.black;

		private SocialRequest m_socialRequest = null;

		private SocialRequestsScreen m_controller = null;

		/// <summary>
		/// Set true only at the end of a complete Initialise.
		/// </summary>
		private bool m_isInitialised = false;

		#region interface

		public bool IsInitialised
		{
			get { return m_isInitialised; }
		}

		public SocialRequest SocialRequest
		{
			get { return m_socialRequest; }
		}

		/// <summary>
		/// Falls back to the row's own position when no picture widget is assigned.
		/// </summary>
		public Vector3 EmitLocation
		{
			get
			{
				if (null == m_profilePic)
				{
					return transform.position;
				}
				return m_profilePic.gameObject.transform.position;
			}
		}

		#endregion interface

		public void Initialise(SocialRequestsScreen controller, SocialRequest socialRequest)
		{
			// Controller and request are stored before the checks, so AcceptRequest still forwards
			// whatever was given even when the row stays uninitialised.
			m_controller = controller;
			m_socialRequest = socialRequest;

			if (null == m_socialRequest)
			{
				return;
			}

			if (null == socialRequest.From)
			{
				return;
			}

			// UpdateBackgroundSpriteColor reads m_socialRequest without its own null check and
			// relies on the early returns above.
			UpdateMessageText();
			UpdateButtonText();
			UpdateBackgroundSpriteColor();
			UpdateProfilePic();

			m_isInitialised = true;
		}

		private void UpdateMessageText()
		{
			if (null == m_messageLabel)
			{
				Logging.LogError("SocialRequestEntry: m_messageLabel == null");
				return;
			}

			if (null == m_socialRequest)
			{
				Logging.LogError("SocialRequestEntry: m_socialRequest == null");
				return;
			}

			if (null == m_socialRequest.From)
			{
				Logging.LogError("SocialRequestEntry: m_socialRequest.From == null");
				return;
			}

			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();

			// Switch based on SocialRequestType
			switch (m_socialRequest.SocialRequestType)
			{
				case SocialRequestType.CountryCrossingHelpRequest:

					string textToUse;
					// Context carries a code choosing the text; an unknown code gets a fixed error
					// string, which Format returns unchanged since it has no placeholder.
					switch (m_socialRequest.Context)
					{
					case "ENG":
						textToUse = localisationBehaviour.GetText("GUI_Social_BorderRequestENG_Message");
						break;
					case "FRA":
						textToUse = localisationBehaviour.GetText("GUI_Social_BorderRequestFRA_Message");
						break;
					case "SPA":
						textToUse = localisationBehaviour.GetText("GUI_Social_BorderRequestSPA_Message");
						break;
					case "MOR":
						textToUse = localisationBehaviour.GetText("GUI_Social_BorderRequestMOR_Message");
						break;
					case "EGY":
						textToUse = localisationBehaviour.GetText("GUI_Social_BorderRequestEGY_Message");
						break;
					case "ITA":
						textToUse = localisationBehaviour.GetText("GUI_Social_BorderRequestITA_Message");
						break;
					default:
						textToUse = "CountryCrossingHelpRequest NAMED TEXT error";
						break;
					}

					// The localised text is a format string whose argument 0 is the sender name,
					// or the word Friend when the name is null or empty.
					if (string.IsNullOrEmpty(m_socialRequest.From.Name))
					{
						Logging.LogError("CountryCrossingHelpRequest: Friend name is invalid");
						m_messageLabel.text = string.Format (textToUse, "Friend");
					}
					else
					{
						m_messageLabel.text = string.Format (textToUse, m_socialRequest.From.Name);
					}
					break;

				case SocialRequestType.CountryCrossingHelpResponse:

					// Same code table as the request case, but with the acknowledgement texts.
					switch (m_socialRequest.Context)
					{
					case "ENG":
						textToUse = localisationBehaviour.GetText("GUI_Social_BorderRequestAckENG_Message");
						break;
					case "FRA":
						textToUse = localisationBehaviour.GetText("GUI_Social_BorderRequestAckFRA_Message");
						break;
					case "SPA":
						textToUse = localisationBehaviour.GetText("GUI_Social_BorderRequestAckSPA_Message");
						break;
					case "MOR":
						textToUse = localisationBehaviour.GetText("GUI_Social_BorderRequestAckMOR_Message");
						break;
					case "EGY":
						textToUse = localisationBehaviour.GetText("GUI_Social_BorderRequestAckEGY_Message");
						break;
					case "ITA":
						textToUse = localisationBehaviour.GetText("GUI_Social_BorderRequestAckITA_Message");
						break;
					default:
						textToUse = "CountryCrossingHelpResponse NAMED TEXT error";
						break;
					}

					if (string.IsNullOrEmpty(m_socialRequest.From.Name))
					{
						Logging.LogError("CountryCrossingHelpResponse: Friend name is invalid");
						m_messageLabel.text = string.Format (textToUse, "Friend");
					}
					else
					{
						m_messageLabel.text = string.Format (textToUse, m_socialRequest.From.Name);
					}
					break;

				case SocialRequestType.AskForEnergyRequest:
					// For requests the amount always comes from settings; GetFormattedText
					// receives the name and the amount as its arguments.
					int amountOfEnergyToGive = SingletonManager.Get<SettingData>().EnergyGiftAmount;

					if (string.IsNullOrEmpty(m_socialRequest.From.Name))
					{
						Logging.LogError("AskForEnergyRequest: Friend name is invalid");
						m_messageLabel.text = localisationBehaviour.GetFormattedText("GUI_Social_EnergyGiftRequest_Message", "Friend", amountOfEnergyToGive);
					}
					else
					{
						m_messageLabel.text = localisationBehaviour.GetFormattedText("GUI_Social_EnergyGiftRequest_Message", m_socialRequest.From.Name, amountOfEnergyToGive);
					}
					break;

				case SocialRequestType.AskForEnergyResponse:
					int amountOfEnergyGiven = SingletonManager.Get<SettingData>().EnergyGiftAmount;
					// For an NPC sender the amount is read from Context, and TryParse writes 0 on
					// failure, so the settings amount is restored. E.g. an NPC with Context 25
					// shows 25, an NPC with abc shows the setting, and a friend always shows the
					// setting.
					if (m_socialRequest.From.IsNPC && !int.TryParse(m_socialRequest.Context, out amountOfEnergyGiven))
					{
						amountOfEnergyGiven = SingletonManager.Get<SettingData>().EnergyGiftAmount;
					}

					if (string.IsNullOrEmpty(m_socialRequest.From.Name))
					{
						Logging.LogError("AskForEnergyResponse: Friend name is invalid");
						m_messageLabel.text = localisationBehaviour.GetFormattedText("GUI_Social_EnergyGiftResponse_Message", "Friend", amountOfEnergyGiven);
					}
					else
					{
						m_messageLabel.text = localisationBehaviour.GetFormattedText("GUI_Social_EnergyGiftResponse_Message", m_socialRequest.From.Name, amountOfEnergyGiven);
					}
					break;

				case SocialRequestType.PremiumCurrencyGift:
					var data = SingletonManager.Get<SettingData>();
					int amountOfPremiumCurrencyGift = data.DetectiveBonusRewardPGCAmount;
					// Same NPC rule as the energy response, with the detective bonus amount as the
					// default.
					if (m_socialRequest.From.IsNPC && !int.TryParse(m_socialRequest.Context, out amountOfPremiumCurrencyGift))
					{
						amountOfPremiumCurrencyGift = data.DetectiveBonusRewardPGCAmount;
					}

					if (string.IsNullOrEmpty(m_socialRequest.From.Name))
					{
						Logging.LogError("PremiumCurrencyGiftRequest: Friend name is invalid");
						m_messageLabel.text = localisationBehaviour.GetFormattedText("GUI_Social_PremiumCurrencyGift_Message", "Friend", amountOfPremiumCurrencyGift);
					}
					else
					{
						m_messageLabel.text = localisationBehaviour.GetFormattedText("GUI_Social_PremiumCurrencyGift_Message", m_socialRequest.From.Name, amountOfPremiumCurrencyGift);
					}
					break;

				case SocialRequestType.FriendChallengeRequest:

					string message = localisationBehaviour.GetText("GUI_Social_FriendChallengeRequest_Message");
					if (string.IsNullOrEmpty(m_socialRequest.From.Name))
					{
						Logging.LogError("FriendChallengeRequest: Friend name is invalid");
						m_messageLabel.text = string.Format(message, "Friend");
					}
					else
					{
						m_messageLabel.text = string.Format(message, m_socialRequest.From.Name);
					}
					break;

				case SocialRequestType.FriendChallengeResponse:

					ChallengeRequestData challengeRequestData = m_socialRequest.ChallengeRequestData;
					// A B value of -1 selects the decline text and any other value the response
					// text; this needs ChallengeRequestData to be present.
					if (challengeRequestData.B == -1)
					{
						message = localisationBehaviour.GetText("GUI_Social_FriendChallengeDecline_Message");
					}
					else
					{
						message = localisationBehaviour.GetText("GUI_Social_FriendChallengeResponse_Message");
					}

					if (string.IsNullOrEmpty(m_socialRequest.From.Name))
					{
						Logging.LogError("FriendChallengeResponse: Friend name is invalid");
						m_messageLabel.text = string.Format(message, "Friend");
					}
					else
					{
						m_messageLabel.text = string.Format(message, m_socialRequest.From.Name);
					}
					break;

				case SocialRequestType.CharacterChallengeRequest:
                    message = localisationBehaviour.GetText("GUI_FriendChallengeReceived_Body");
					// With no sender name this type logs and leaves the label text unchanged,
					// where the other types fall back to Friend.
					if (string.IsNullOrEmpty(m_socialRequest.From.Name))
					{
						Logging.LogError("CharacterChallengeRequest: Friend name is invalid");
					}
					else
					{
						m_messageLabel.text = string.Format(message, m_socialRequest.From.Name);
					}

					break;

				default:

					// Types not listed above get a fixed, non-localised English message.
					if (string.IsNullOrEmpty(m_socialRequest.From.Name))
					{
						m_messageLabel.text = "You have a request from a friend";
					}
					else
					{
						m_messageLabel.text = string.Format("You have a request from {0}", m_socialRequest.From.Name);
					}
					break;
			}
		}

		private void UpdateButtonText()
		{
			if (null == m_buttonLabel)
			{
				Logging.LogError("SocialRequestEntry: m_buttonLabel == null");
				return;
			}

			if (null == m_socialRequest)
			{
				Logging.LogError("SocialRequestEntry: m_socialRequest == null");
				return;
			}

			// get localised text ...
			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();

			// The three challenge types get the OK label, and every other type gets the share
			// label.
			switch (m_socialRequest.SocialRequestType)
			{
				case SocialRequestType.CharacterChallengeRequest:
				case SocialRequestType.FriendChallengeRequest:
				case SocialRequestType.FriendChallengeResponse:
					m_buttonLabel.text = localisationBehaviour.GetText("MAP_OKButton");
					break;

				default:
					m_buttonLabel.text = localisationBehaviour.GetText("GUI_Social_Share");
					break;
			}
		}

		private void UpdateBackgroundSpriteColor()
		{
			if (null == m_backgroundSprite)
			{
				Logging.LogError("SocialRequestEntry: m_backgroundSprite == null");
				return;
			}

			if (null == m_backgroundFrameSprite)
			{
				Logging.LogError("SocialRequestEntry: m_backgroundFrameSprite == null");
				return;
			}
			// Character challenges and the two friend challenge types each get their own tint, and
			// both sprites receive the same colour in every branch.
			switch (m_socialRequest.SocialRequestType)
			{
				case SocialRequestType.CharacterChallengeRequest:
					m_backgroundSprite.color = m_characterChallengeBackgroundColor;
					m_backgroundFrameSprite.color = m_characterChallengeBackgroundColor;
					break;

				case SocialRequestType.FriendChallengeRequest:
				case SocialRequestType.FriendChallengeResponse:
					m_backgroundSprite.color = m_friendChallengeMessageBackgroundColor;
					m_backgroundFrameSprite.color = m_friendChallengeMessageBackgroundColor;
					break;
				default:
					m_backgroundSprite.color = m_normalMessageColor;
					m_backgroundFrameSprite.color = m_normalMessageColor;
					break;
			}
		}

		/// <summary>
		/// Public so the picture can be refreshed later; without a texture for the sender it falls
		/// back to the SocialManager's invalid picture, and it does nothing without a picture
		/// widget.
		/// </summary>
		public void UpdateProfilePic()
		{
			bool isTextureValid = false;
			if (null != m_profilePic)
			{
				if (null != m_socialRequest && null != m_socialRequest.From)
				{
					var data = SingletonManager.Get<SocialManager>().GetProfilePicFor(m_socialRequest.From);
					if (null != data && null != data.ProfilePic)
					{
						m_profilePic.mainTexture = data.ProfilePic;
						isTextureValid = true;
					}
				}

				if (!isTextureValid)
				{
					m_profilePic.mainTexture = SingletonManager.Get<SocialManager>().InvalidProfilePic;
				}
			}
		}

		/// <summary>
		/// Resets to the invalid picture rather than to null.
		/// </summary>
		public void ClearProfilePic()
		{
			if (null != m_profilePic)
			{
				m_profilePic.mainTexture = SingletonManager.Get<SocialManager>().InvalidProfilePic;
			}
		}

		/// <summary>
		/// As in the map mediator, the event is dropped after an assert when the router is not
		/// ready.
		/// </summary>
		public void SendGameEvent(System.Enum eventType)
		{
			if (SingletonManager.IsReady<GameEventRouter>())
			{
				SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
			}
			else
			{
				DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
			}
		}

		/// <summary>
		/// Does nothing without a controller; otherwise it plays the button event and hands the
		/// stored request, possibly null, to the screen.
		/// </summary>
		public void AcceptRequest()
		{
			if (null != m_controller)
			{
				SendGameEvent(MapGameEvent.OtherGenericButtonPressed);
				m_controller.AcceptSocialRequestEntry(m_socialRequest);
			}
		}
	}

}
